namespace GalteZa.Extensions
{
    /// <summary>
    /// Handles the ModelTablesImporting notification of a model helper context.
    /// </summary>
    public delegate void ModelTablesImportingDelegate(IModelTablesImportingArgs args);
}
