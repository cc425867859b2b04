namespace GalteZa
{
    public interface IFixedObject : IIntelligentObject
    {
        /// <summary>
        /// Location and Size are settable, while Nodes and TypeName are read-only.
        /// </summary>
        double Yaw { get; set; }
        FacilityLocation Location { get; set; }
        FacilitySize Size { get; set; }
        INodeObjects Nodes { get; }
        string TypeName { get; }
    }
}
