using System.Runtime.Serialization;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// How a data import or export on a node ended.
    /// </summary>
    [DataContract]
    public enum OperationResult
    {
        [EnumMember]
        Complete = 0,

        [EnumMember]
        Incomplete = 1,

        [EnumMember]
        Cancelled = 2,
    }
}
