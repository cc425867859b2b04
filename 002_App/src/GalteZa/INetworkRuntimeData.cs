namespace GalteZa
{
    /// <summary>
    /// Adds no members to IElementData; states come through the base.
    /// </summary>
    public interface INetworkRuntimeData : IElementData
    {
    }
}
