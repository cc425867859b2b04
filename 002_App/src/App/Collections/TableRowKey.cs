/*
 * Immutable pair of a row index and a label; TableIndexProperty reads only the index when
 * converting a value for display.
 */
using Dorvetec;

namespace App.Collections {
internal struct TableRowKey {
private readonly int index;
private readonly string label;
public TableRowKey(int index, string label) {
this.index = index;
this.label = label;
}
public readonly int GetIndex() {
return this.index;
}
public readonly string GetLabel() {
return this.label;
}
}
}
