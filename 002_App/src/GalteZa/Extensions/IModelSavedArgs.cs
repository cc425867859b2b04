namespace GalteZa.Extensions
{
    public interface IModelSavedArgs
    {
        IDravoTra Project { get; }
        IModel Model { get; }
        /// <summary>
        /// ProjectFileName is the only member beyond project and model.
        /// </summary>
        string ProjectFileName { get; }
    }
}
