using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Bindings;
using Definitions;
using ModelElements;
using Properties2;
using ValueProviders;
using Xml;

namespace Tables
{
    /// <summary>
    /// Names, keys, targets and descriptor notifications of a table's schema, as the table's
    /// users ask for them.
    /// </summary>
    internal partial class TableModel : global::Xml.INameValidator
    {
        #region Table
        /// <summary>
        /// The schema has been bound to its table definition.
        /// </summary>
        public bool IsInitialized() => definition != null;

        /// <summary>
        /// The model definition that owns the table.
        /// </summary>
        public Storage.ObjectDefinition GetObjectDefinition() => table?.Parent;

        /// <summary>
        /// The table's rows come from runs only (read from the file's OutputOnly mark); once set
        /// the mark stays.
        /// </summary>
        public void MarkOutputOnly()
        {
            isInputTable = false;
        }

        /// <summary>
        /// A name for a new column, state or target: valid, and used by no column, state or target
        /// of this table.
        /// </summary>
        public bool IsValidIdentifier(string name, ref string error)
        {
            return NameValidator.IsValidIdentifier(name, ref error, FindColumnOrStateOrTarget);
        }

        /// <summary>
        /// The base name when no column, state or target of the table has it, else the base name
        /// with the lowest free number.
        /// </summary>
        public string GetUniqueName(string baseName)
        {
            return NameValidator.GetUniqueName(baseName, name => FindColumnOrStateOrTarget(name) != null);
        }

        private object FindColumnOrStateOrTarget(string name)
        {
            return (object)FindProperty(name)
                ?? (object)FindState(name)
                ?? targets.FirstOrDefault(target => string.Equals(target.Name, name, StringComparison.OrdinalIgnoreCase));
        }
        #endregion

        #region Columns
        public bool Exists(Predicate<PropertyDefinition> match) => GetColumnDefinitions().GetPropertyList().Exists(match);

        /// <summary>
        /// The columns of the table that refer to a row of another table.
        /// </summary>
        public IEnumerable<TableKeyProperty> GetKeyColumns() => GetColumnDefinitions().GetPropertyList().OfType<TableKeyProperty>();

        /// <summary>
        /// The table refers to rows of other tables, through a key column or a foreign key state.
        /// </summary>
        public bool HasForeignKeys() => GetKeyColumns().Any() || GetStates().OfType<TableIndexProperty>().Any();

        /// <summary>
        /// The key table the rows of this table belong to: that of the first key column naming
        /// one, else of the first foreign key state; null for a table without foreign keys.
        /// </summary>
        public BoundTable GetRelatedTable()
        {
            return GetKeyColumns().Select(column => column.KeyTable).FirstOrDefault(table => table != null)
                ?? GetStates().OfType<TableIndexProperty>().Select(state => state.KeyTable).FirstOrDefault(table => table != null);
        }

        public void AddPropertyDescriptorChangedHandler(Action<PropertyDescriptor, bool, bool> handler)
        {
            visibilityChanged += handler;
            editableChanged += handler;
        }

        public void RemovePropertyDescriptorChangedHandler(Action<PropertyDescriptor, bool, bool> handler)
        {
            visibilityChanged -= handler;
            editableChanged -= handler;
        }
        #endregion

        #region States
        public StateVariableDefinition GetState(int index) => GetStates().ElementAt(index);

        public bool HasMultipleKeys() => GetStates().OfType<TableIndexProperty>().Skip(1).Any();

        public bool IsKeyState(StateVariableDefinition state) => state is TableIndexProperty && GetStates().Contains(state);
        #endregion

        #region Targets
        public TableTarget FindTarget(string name) => targets.FirstOrDefault(target => string.Equals(target.Name, name, StringComparison.OrdinalIgnoreCase));
        #endregion
    }
}
