using System;

namespace GalteZa.Extensions
{
    public interface IGridDataExportColumnInfo
    {
        string DefaultString { get; }
        string Name { get; }
        Type Type { get; }
        bool IsKey { get; }
        /// <summary>
        /// Tells whether the column maps to a table column or to a plain string.
        /// </summary>
        GridDataExportColumnType ColumnType { get; }
        object DefaultValue { get; }
        string DisplayName { get; }
    }
}
