namespace GalteZa.Extensions
{
    /// <summary>
    /// Carries only project and model, and nothing here is writable.
    /// </summary>
    public interface IModelPublishedArgs
    {
        IDravoTra Project { get; }
        IModel Model { get; }
    }
}
