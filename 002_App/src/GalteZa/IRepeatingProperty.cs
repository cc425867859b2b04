namespace GalteZa
{
    /// <summary>
    /// A property whose value is a set of rows.
    /// </summary>
    public interface IRepeatingProperty : IProperty
    {
        IRows Rows { get; }
    }
}
