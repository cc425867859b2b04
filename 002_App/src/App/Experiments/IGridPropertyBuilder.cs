/*
 * Grid object that can also fill a property tree list from an object definition, with a flag for
 * report output.
 */
namespace App.Experiments
{
    internal interface IGridPropertyBuilder : PropertyGrid2.IGridObject
    {
        PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList pPropertyList, Bindings.ObjectDefinition propertyBagDefinition, bool pbForReport);
    }
}
