namespace GalteZa.Extensions
{
    /// <summary>
    /// Handles the ModelTableImported notification of a model helper context.
    /// </summary>
    public delegate void ModelTableImportedDelegate(IModelTableImportedArgs args);
}
