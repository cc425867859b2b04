using System;
using System.Collections.Generic;

namespace GalteZa.Extensions
{
    /// <summary>
    /// Records read from grid data, with the description of their columns.
    /// </summary>
    public interface IGridDataRecords : IEnumerable<IGridDataRecord>, IDisposable
    {
        IEnumerable<GridDataColumnInfo> Columns { get; }
    }
}
