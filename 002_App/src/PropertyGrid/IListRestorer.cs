/*
 * Each RestoreHandle method returns an object that the matching Restored call takes back; item
 * restore also receives a column index.
 */
namespace PropertyGrid;

using Bindings;
using ModelElements;

internal interface IListRestorer
{
    object RestoreHandleForListRemoving(ObjectList list);
    void ListRestored(ObjectList list, object restoreHandle);

    object RestoreHandleForListItemRemoving(ObjectList list, TableRow element);
    void ListItemRestored(ObjectList list, int columnIndex, TableRow element, object restoreHandle);
}
