namespace DorvetecTypes
{
    /// <summary>
    /// A named skeletal animation of a geometry.
    /// </summary>
    internal interface IGeometryAnimationSource
    {
        string Name { get; }
    }
}
