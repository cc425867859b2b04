namespace GalteZa.Graphics
{
    /// <summary>
    /// The symbol graphics of one intelligent object.
    /// </summary>
    public interface IIntelligentObjectSymbolGraphics
    {
    }
}
