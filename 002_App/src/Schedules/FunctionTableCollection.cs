/*
 * Keeps a model's user function tables as a bindable list and passes insertions, removals and
 * ReplaceItemAt replacements on to the owning ObjectDefinition. New tables come from AddNew, which
 * goes through AddNewCore and Add, so InsertItem registers them with the model. Create adds name
 * validation and a duplicate check on top of this. Name lookups compare names with
 * StringExtensions.IsSameIgnoreCaseAlt. WriteXml writes a UserFunctions element holding the tables
 * the model owns, and ReadXml reads that element back through LookupTable.ReadLookupTable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using GalteZa;
using Buffers;
using Calendars;
using ComponentExtensions;
using Localization;
using Storage;
using Xml;

namespace Schedules
{
    /// <summary>
    /// Contains the collection of user function tables associated with a model.
    /// </summary>
    internal class FunctionTableCollection : BindingList<LookupTable>, IFunctionTables, INamedMutableDorvetecCollection<IFunctionTable>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The parent element definition.</param>
        public FunctionTableCollection(ObjectDefinition model)
        {
            _model = model;
        }

        private ObjectDefinition Model
        {
            get { return _model; }
        }

        private ObjectDefinition _model;

        // xml constants
        private const string UserFunctions = "UserFunctions";

        #region INamedMutableDorvetecCollection

        /// <summary>
        /// Returns the first table whose name matches, or null when none does, so any duplicates
        /// after the first are never returned.
        /// </summary>
        public LookupTable FindByName(string name)
        {
            foreach (LookupTable table in this)
                if (StringExtensions.IsSameIgnoreCaseAlt(name, table.Name))
                    return table;
            return null;
        }

        /// <summary>
        /// Returns the collection of user function tables having a name equal to 'name'.
        /// </summary>
        public IEnumerable<LookupTable> FilterByName(string name)
        {
            // The filter is lazy: the match runs each time the result is enumerated, so it
            // reflects the list at that moment.
            return ((IEnumerable<LookupTable>)this).Where(t => StringExtensions.IsSameIgnoreCaseAlt(name, t.Name));
        }

        public IFunctionTable this[string name]
        {
            get
            {
                // Null and empty names throw here, before the same first-match scan over Items.
                if (name == null)
                    throw new ArgumentNullException("name");
                if (name.Length == 0)
                    throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
                foreach (LookupTable table in this.Items)
                    if (StringExtensions.IsSameIgnoreCaseAlt(name, table.Name))
                        return table;
                return null;
            }
        }

        public IFunctionTable Create(string name)
        {
            LookupTable table;
            // A null or empty name skips validation and the duplicate check, and no name is
            // assigned to the new table below.
            if (!string.IsNullOrEmpty(name))
            {
                string error = null;
                if (!NameValidator.IsValidName(name, ref error))
                    throw new ArgumentException(error);
                // The duplicate check runs before AddNew, so a rejected name leaves the collection
                // unchanged.
                if (this[name] != null)
                    throw new ArgumentException(string.Format(ResourceStrings.ErrorRenamingFunctionTableToExistingName(), name));
            }
            // AddNew goes through AddNewCore, which adds the table and so registers it with the
            // model before it is named.
            table = AddNew();
            if (!string.IsNullOrEmpty(name))
                table.Name = name;
            return table;
        }

        public IFunctionTable Create()
        {
            return AddNew();
        }

        public bool Remove(IFunctionTable table)
        {
            if (table == null)
                throw new ArgumentNullException();
            // Only LookupTable instances can be members, so any other IFunctionTable
            // implementation throws InvalidOperationException instead of returning false.
            LookupTable lookupTable = table as LookupTable;
            if (lookupTable == null)
                throw new InvalidOperationException();
            return base.Remove(lookupTable);
        }

        void IMutableDorvetecCollection<IFunctionTable>.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }

        void IMutableDorvetecCollection<IFunctionTable>.RemoveRange(int index, int count)
        {
            if (index < 0)
                throw new ArgumentOutOfRangeException("index");
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");
            if (index + count > this.Count)
                throw new ArgumentException("index and count do not denote a valid range within the collection");
            // Each removal shifts later items down, so removing at the same index count times
            // deletes the whole range; with index 2 and count 3, the items first at 2, 3 and 4 are
            // removed.
            for (int i = 0; i < count; i++)
                this.RemoveAt(index);
        }

        #region BindingList

        protected override object AddNewCore()
        {
            // The table is built against the same model, and Add routes it through InsertItem.
            LookupTable table = new LookupTable(_model);
            Add(table);
            return table;
        }

        protected override void InsertItem(int index, LookupTable item)
        {
            base.InsertItem(index, item);
            // The base insertion comes first, so the list already holds the item at the index
            // passed to the model.
            _model.InsertObjectAt(item, index);
        }

        protected override void RemoveItem(int index)
        {
            LookupTable oldTable = this[index];
            // The change is raised while the table is still in the list at this index, and the
            // model is told only after the base removal.
            OnListChanged(new RowChangedArgs(oldTable, index));
            base.RemoveItem(index);
            _model.NotifyObjectRemovedFromModel(oldTable);
        }

        public void ReplaceItemAt(int index, LookupTable newTable)
        {
            LookupTable currentTable = this[index];
            // Replacing a table with the same reference does nothing, so the model gets no
            // ReplaceObject call.
            if (currentTable != newTable)
            {
                this[index] = newTable;
                _model.ReplaceObject(index, currentTable, newTable);
            }
        }

        #endregion

        #region Private Implementation

        internal void WriteXml(XmlWriter writer)
        {
            // Nothing is written for an empty collection, but a non-empty one writes the element
            // even when the model owns none of the tables.
            if (this.Count > 0)
            {
                writer.WriteStartElement(UserFunctions);

                foreach (LookupTable table in this.Items)
                {
                    if (table.IsOwnedBy(_model))
                        table.WriteXml(writer);
                }

                writer.WriteEndElement();
            }
        }

        public bool ReadXml(XmlReader reader, XmlReadContext context)
        {
            // The callback calls LookupTable.ReadLookupTable with the reader, the context and the
            // model, and counts a non-null result as success.
            return XmlFormatter.ReadSimpleElement(reader, UserFunctions, null, (childReader) => LookupTable.ReadLookupTable(reader, context, _model) != null);
        }

        #endregion

        #endregion

        #region IMutableDorvetecCollection Members

        /// <summary>
        /// Typed access for the collection interfaces goes straight to Items, without the name
        /// checks of the string indexer.
        /// </summary>
        IFunctionTable IDorvetecCollection<IFunctionTable>.this[int index]
        {
            get { return this.Items[index]; }
        }

        IEnumerator<IFunctionTable> IEnumerable<IFunctionTable>.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        #endregion
    }
}
