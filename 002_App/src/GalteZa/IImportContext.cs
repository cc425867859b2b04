namespace GalteZa
{
    /// <summary>
    /// Context of an import script.
    /// </summary>
    public interface IImportContext
    {
        string TableName { get; }
    }
}
