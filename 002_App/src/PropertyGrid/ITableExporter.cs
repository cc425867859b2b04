/*
 * Exports table data. Every call takes the export reason, and each cell is read either as text or
 * as a native object, given a column index, a row object and a row index.
 */
namespace PropertyGrid;

using System.Collections.Generic;
using ModelElements;

internal interface ITableExporter
{
    List<GridDataExporter.ExportColumnInfo> GetExportColumns(GalteZa.Extensions.TableExportReason reason);
    IEnumerable<object> GetRows(GalteZa.Extensions.TableExportReason reason);
    string GetString(int columnIndex, object row, int rowIndex, GalteZa.Extensions.TableExportReason reason);
    object GetNativeObject(int columnIndex, object row, int rowIndex, GalteZa.Extensions.TableExportReason reason);
}
