/*
 * Rebuilds a DoubleValueColumn that still reads InteractiveValue. Its header is the target name
 * plus ValueSuffix, which is the same string as its property name.
 */
namespace Definitions;

using System.ComponentModel;
using ModelHelpers;
using Tables;

internal class NamedDoubleColumn : DoubleValueColumn
{
    public NamedDoubleColumn(DoubleValueColumn column) : base(((ColumnDescriptorBase)column).GetTarget(), column.GetContainer())
    {
    }

    public override string DisplayName
    {
        get
        {
            return this.target.Name + ComponentExtensions.ColumnSuffixes.ValueSuffix;
        }
    }
}
