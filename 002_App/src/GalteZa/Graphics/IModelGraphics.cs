namespace GalteZa.Graphics
{
    /// <summary>
    /// The graphics of a model, through which add-ins reach the symbol graphics of its objects.
    /// </summary>
    public interface IModelGraphics
    {
        IIntelligentObjectSymbolGraphics GetSymbolGraphicsFor(IIntelligentObject intelligentObject);
    }
}
