namespace GalteZa.Extensions
{
    /// <summary>
    /// Handles the ModelSaved notification of a model helper context.
    /// </summary>
    public delegate void ModelSavedDelegate(IModelSavedArgs args);
}
