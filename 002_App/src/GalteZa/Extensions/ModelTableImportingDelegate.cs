namespace GalteZa.Extensions
{
    /// <summary>
    /// Handles the ModelTableImporting notification of a model helper context.
    /// </summary>
    public delegate void ModelTableImportingDelegate(IModelTableImportingArgs args);
}
