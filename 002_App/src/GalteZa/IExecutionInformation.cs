using System;

namespace GalteZa
{
    public interface IExecutionInformation
    {
        DateTime ResultSetTimeStampUtc { get; }
        /// <summary>
        /// Pass the internal unit type; the value returned is in the units shown to the user.
        /// </summary>
        double ConvertToDisplayUnits(double internalValue, DorvetecUnitType internalTypeUnit);
        /// <summary>
        /// ResultSetId and ResultSetTimeStampUtc identify a result set; the time stamp is in UTC,
        /// not local time.
        /// </summary>
        Guid ResultSetId { get; }
        int ReplicationNumber { get; }
        string ExperimentName { get; }
        string GetDisplayUnitLabel(DorvetecUnitType internalTypeUnit);
        string ModelName { get; }
        string ProjectFolder { get; }
        string ProjectName { get; }
        string ScenarioName { get; }
        void NotifyTextFileWritten(string logicalFileLocation, string physicalFileLocation);
        void ReportError(IPropertyReader errantProperty, string description);
        void TraceInformation(string message);
    }
}
