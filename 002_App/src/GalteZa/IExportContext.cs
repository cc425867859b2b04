namespace GalteZa
{
    /// <summary>
    /// Context of an export script.
    /// </summary>
    public interface IExportContext
    {
    }
}
