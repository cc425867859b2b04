namespace GalteZa
{
    public interface IIntelligentObjectRuntimeData : IElementData
    {
        /// <summary>
        /// Typed as the same interface, so facilities can nest to any depth.
        /// </summary>
        IIntelligentObjectRuntimeData CurrentFacility { get; }
        string HierarchicalDisplayName { get; }
        FacilityLocation Location { get; set; }
    }
}
