namespace GalteZa
{
    /// <summary>
    /// Has no members, so a connector is opaque through this interface.
    /// </summary>
    public interface IExportDataConnector
    {
    }
}
