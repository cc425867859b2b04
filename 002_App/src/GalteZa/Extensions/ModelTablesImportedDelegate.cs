namespace GalteZa.Extensions
{
    /// <summary>
    /// Handles the ModelTablesImported notification of a model helper context.
    /// </summary>
    public delegate void ModelTablesImportedDelegate(IModelTablesImportedArgs args);
}
