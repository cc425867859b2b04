using System;

namespace GalteZa
{
    /// <summary>
    /// One period during which an owner used a resource.
    /// </summary>
    public interface IResourceUsageRecord
    {
        object GetCustomColumnValue(string columnName);
        DateTime EndTime { get; }
        string OwnerId { get; }
        string OwnerName { get; }
        string ResourceName { get; }
        DateTime StartTime { get; }
    }
}
