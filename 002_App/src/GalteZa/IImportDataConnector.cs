namespace GalteZa
{
    /// <summary>
    /// Has no members, so an import connector is opaque here.
    /// </summary>
    public interface IImportDataConnector
    {
    }
}
