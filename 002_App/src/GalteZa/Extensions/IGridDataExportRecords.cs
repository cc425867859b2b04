using System.Collections.Generic;

namespace GalteZa.Extensions
{
    public interface IGridDataExportRecords : IEnumerable<IGridDataExportRecord>
    {
        /// <summary>
        /// The column list is exposed apart from the enumerated records.
        /// </summary>
        IEnumerable<IGridDataExportColumnInfo> Columns { get; }
    }
}
