namespace GalteZa.Extensions
{
    /// <summary>
    /// Declares no members. Code holding one cannot read settings through this type alone.
    /// </summary>
    public interface IGridDataColumnSettings
    {
    }
}
