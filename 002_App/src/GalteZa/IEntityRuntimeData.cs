namespace GalteZa
{
    public interface IEntityRuntimeData : IAgentRuntimeData
    {
        /// <summary>
        /// Read-only; adds the current network to the agent runtime data it extends.
        /// </summary>
        INetworkRuntimeData CurrentNetwork { get; }
    }
}
