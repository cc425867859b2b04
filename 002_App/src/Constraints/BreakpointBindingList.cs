/*
 * Binding list of breakpoint items that also implements ITypedList, so bound grids get the item
 * type's property descriptors, looked up once into a static field and returned for any list
 * accessors, with a null list name.
 */
using Dorvetec;
using System.ComponentModel;

namespace Constraints
{
    /// <summary>
    /// Debugger collection type for populating grids
    /// </summary>
    internal class BreakpointBindingList : BindingList<Properties2.BreakpointItem>, ITypedList
    {
        private static readonly PropertyDescriptorCollection BreakpointProperties = TypeDescriptor.GetProperties(typeof(Properties2.BreakpointItem));

        public BreakpointBindingList()
        {
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return BreakpointProperties;
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }
    }
}
