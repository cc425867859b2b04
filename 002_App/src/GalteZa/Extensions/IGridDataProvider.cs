using System;

namespace GalteZa.Extensions
{
    /// <summary>
    /// Add-in that provides grid data read from a named source.
    /// </summary>
    public interface IGridDataProvider
    {
        string Name { get; }
        Guid UniqueID { get; }
        byte[] GetDataSettings(byte[] existingSettings);
        string GetDataSummary(byte[] dataSettings);
        IGridDataRecords OpenData(string dataSourceName, IGridDataOpenContext context);
    }
}
