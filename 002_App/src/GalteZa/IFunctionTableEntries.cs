namespace GalteZa
{
    /// <summary>
    /// A plain, not named, collection of entries.
    /// </summary>
    public interface IFunctionTableEntries : IDorvetecCollection<IFunctionTableEntry>
    {
    }
}
