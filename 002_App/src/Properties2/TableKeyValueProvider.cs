/*
 * Lists the raw values of one key column across all rows of a table, in row order. With no table
 * or no column it returns an empty array, and the parent argument is not used.
 */
using System;
using System.Collections.Generic;
using Dorvetec;

namespace Properties2 {
internal class TableKeyValueProvider : global::AllocationModel.IValueLookup {
private global::Tables.BoundTable table;
private global::Properties2.PropertyDefinition keyColumn;
public TableKeyValueProvider(global::Tables.BoundTable table, global::Properties2.PropertyDefinition keyColumn) {
this.table = table;
this.keyColumn = keyColumn;
}
public String[] GetValuesUnder(global::Storage.ObjectDefinition parent) {
List<String> values = new List<String>();
if (this.table != null && this.keyColumn != null)
{
foreach (global::Bindings.TableRow row in this.table.GetTableInfo().Rows)
{
// The column is read in each row through the definition's PropertyIndex.
values.Add(row[this.keyColumn.PropertyIndex].RawValue);
}
}
return values.ToArray();
}
}
}
