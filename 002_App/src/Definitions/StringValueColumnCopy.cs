/*
 * Rebuilds a StringValueColumn on the same target and cache, still reading InteractiveStatus, with
 * its own property name as the header.
 */
namespace Definitions;

using System.ComponentModel;
using Tables;

internal class StringValueColumnCopy : StringValueColumn
{
    public StringValueColumnCopy(StringValueColumn column) : base(column.GetTarget(), column.GetContainer())
    {
    }

    public override string DisplayName
    {
        get
        {
            return this.GetTarget().Name + ComponentExtensions.ColumnSuffixes.StatusSuffix;
        }
    }
}
