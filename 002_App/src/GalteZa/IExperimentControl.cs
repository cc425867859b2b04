using System;

namespace GalteZa
{
    public interface IExperimentControl
    {
        string Name { get; }
        IExperimentParameters Parameters { get; }
        /// <summary>
        /// Possible values are given as strings, whatever the control Type reports.
        /// </summary>
        string[] PossibleValues { get; }
        ExperimentControlType Type { get; }
    }
}
