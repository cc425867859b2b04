using System;
using Bindings;
using Calendars;
using Descriptors;
using Properties2;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;
using ObjectDefinition = Storage.ObjectDefinition;

namespace Tables
{
    /// <summary>
    /// Value of a table reference property: the name of a table of the model, or of a repeat
    /// group of the owning object, resolved for a run into an item reference.
    /// </summary>
    internal class ChoiceArgument : PropertyInstance
    {
        public ChoiceArgument(PropertyDefinition definition, TableRow row) : base(definition, row)
        {
        }

        /// <summary>
        /// Resolves the name: first a table reachable from the run space's definition, then a
        /// repeat group of the owning object. An unresolved name gives a reference to nothing.
        /// </summary>
        public ItemReference ResolveItem(ExecutionContext context, ObjectRunSpace runSpace)
        {
            var name = StringValue?.Trim();
            if (string.IsNullOrEmpty(name) || name == GetDefinition().NullString)
                return new ItemReference(null, null, runSpace, null, name);
            for (var space = runSpace; space != null; space = space.ParentRunSpace)
            {
                if (space.ElementDefinition?.definition is ObjectDefinition definition)
                {
                    foreach (BoundTable table in definition.GetScheduleHelper())
                    {
                        if (string.Equals(table.Name, name, StringComparison.OrdinalIgnoreCase))
                            return new ItemReference(table, null, space, null, name);
                    }
                }
            }
            var group = OwningRow?.Find(instance => instance is RepeatGroup && string.Equals(instance.Name, name, StringComparison.OrdinalIgnoreCase), AllocationModel.FactoryFlag.Flag0) as RepeatGroup;
            return new ItemReference(null, group, runSpace, null, name);
        }
    }
}
