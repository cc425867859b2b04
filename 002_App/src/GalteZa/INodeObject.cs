namespace GalteZa
{
    public interface INodeObject : IIntelligentObject
    {
        IFixedObject Fixed { get; }
        /// <summary>
        /// Links are split by direction into two separate collections.
        /// </summary>
        ILinkObjects InboundLinks { get; }
        ILinkObjects OutboundLinks { get; }
        string InstanceName { get; set; }
    }
}
