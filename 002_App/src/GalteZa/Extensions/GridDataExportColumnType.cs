namespace GalteZa.Extensions
{
    public enum GridDataExportColumnType
    {
        /// <summary>
        /// A column comes either from a table column or from a plain string.
        /// </summary>
        TableColumn = 0,
        String = 1,
    }
}
