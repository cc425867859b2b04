namespace GalteZa.Extensions
{
    public interface IGridDataSettings
    {
        INamedDorvetecCollection<IAddInPropertyValue> Properties { get; }
        INamedDorvetecCollection<IGridDataColumnSettings> ColumnSettings { get; }
        /// <summary>
        /// Names the grid data these settings belong to.
        /// </summary>
        string GridDataName { get; }
    }
}
