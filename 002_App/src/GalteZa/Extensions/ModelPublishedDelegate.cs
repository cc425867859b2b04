namespace GalteZa.Extensions
{
    /// <summary>
    /// Handles the ModelPublished notification of a model helper context.
    /// </summary>
    public delegate void ModelPublishedDelegate(IModelPublishedArgs args);
}
