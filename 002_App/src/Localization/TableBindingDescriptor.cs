/*
 * Exposes one bound table's binding as an editable string property of a ScenarioInstance, shown
 * with a special editor under the "Table Bindings" category. Reads and writes go through the
 * scenario's table binding values. Components that are not a ScenarioInstance read as null, and
 * writes to them are ignored.
 */
using System;
using System.ComponentModel;

using Dorvetec.Containers;
using AllocationModel;
using Experimentation;
using Scheduling;
using Tables;

namespace Localization
{
    class TableBindingDescriptor : DescriptorBase<ScenarioInstance, string>
    {
        private readonly BoundTable _tableDefinition;

        /// <summary>
        /// A table named "Jobs" gives the property name "Jobs_ExperimentTableBinding" and the
        /// display name "Jobs", unless a name is passed in.
        /// </summary>
        public TableBindingDescriptor(BoundTable tableDefinition, string name = null) : 
            base((name ?? tableDefinition.Name) + "_ExperimentTableBinding", 
                new Attribute[] { 
                    new SpecialEditorAttribute(FactoryCode.Code0), 
                    new DisplayNameAttribute(name ?? tableDefinition.Name),
                    new CategoryAttribute("Table Bindings")
                }
            )
        {
            _tableDefinition = tableDefinition;
        }

        public override bool IsReadOnly => false;

        public override object GetValue(object component)
        {
            return (component as ScenarioInstance)?.GetTableBindingValue(_tableDefinition);
        }

        /// <summary>
        /// Null stays null. Other values are stored as their ToString text in overwrite mode,
        /// replacing any existing binding.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            (component as ScenarioInstance)?.SetTableBindingValue(_tableDefinition, value?.ToString(), ScenarioInstance.ValueWriteMode.Overwrite);
        }
    }
}
