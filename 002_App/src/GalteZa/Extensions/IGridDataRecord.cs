namespace GalteZa.Extensions
{
    public interface IGridDataRecord
    {
        /// <summary>
        /// Cells are read by column index and come back as strings.
        /// </summary>
        string this[int columnIndex] { get; }
    }
}
