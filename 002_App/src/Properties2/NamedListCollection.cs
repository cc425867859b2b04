/*
 * Keeps an object definition's named lists as a data-bound collection and mirrors each insert,
 * removal and replacement into that definition. It finds lists by name ignoring case and supplies
 * their names to expression auto-complete. It writes the owned lists to a "Lists" XML element and
 * reads them back from one. The explicit interface members form a second API, in which adds and
 * removals go through the definition, which creates or destroys the list, instead of editing this
 * collection directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using GalteZa;
using GalteZa.Extensions;

namespace Properties2
{
    class NamedListCollection : BindingList<ModelElements.ObjectList>, INamedLists, Expressions2.IAutoCompleteProvider
    {
        public NamedListCollection(Storage.ObjectDefinition definition)
        {
            this._definition = definition;

        }

        Storage.ObjectDefinition GetDefinition() { return _definition; }

        /// <summary>
        /// Returns the first list whose name matches under IsSameIgnoreCaseAlt, or null if none
        /// does. FilterByName below returns every match, evaluated lazily.
        /// </summary>
        public ModelElements.ObjectList FindByName(string name)
        {
            foreach (ModelElements.ObjectList list in this)
            {
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, list.Name))
                {
                    return list;
                }

            }

            return null;
        }

        public System.Collections.Generic.IEnumerable<ModelElements.ObjectList> FilterByName(string name)
        {
            return ComponentExtensions.CollectionHelper.Wrap<ModelElements.ObjectList>(this).Where(list => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, list.Name));
        }


        /// <summary>
        /// With null returned here, AddNew on this binding list creates no item.
        /// </summary>
        protected override object AddNewCore()
        {
            return null;
        }

        /// <summary>
        /// Every insert, including those made by Insert and InsertWithState, is reported to the
        /// definition at the same index, so the two stay in step.
        /// </summary>
        protected override void InsertItem(int index, ModelElements.ObjectList item)
        {
            base.InsertItem(index, item);
            _definition.AddRestoredElement(item, index);
        }

        protected override void RemoveItem(int index)
        {
            // The item is captured and the row-changed event is raised before the base removal,
            // while the list is still at this index. The definition is told only after the list
            // has left the collection.
            ModelElements.ObjectList item = base[index];
            this.OnListChanged(new Buffers.RowChangedArgs(item, index));
            base.RemoveItem(index);
            _definition.RemoveOwnedElement(item);
        }

        /// <summary>
        /// Insert reaches InsertItem, which already calls AddRestoredElement. RestoreListItems then
        /// reapplies the state captured by Detach; any state that is not a Dictionary keyed by
        /// IListRestorer arrives as null.
        /// </summary>
        public void InsertWithState(int index, ModelElements.ObjectList item, object state)
        {
            base.Insert(index, item);
            _definition.RestoreListItems(item, index, state as Dictionary<PropertyGrid.IListRestorer, object>);
            return;
        }

        /// <summary>
        /// Captures the list's element handles into a new dictionary before removing it, so that
        /// InsertWithState can put it back. The removal runs through RemoveItem, so the
        /// definition's RemoveOwnedElement is also called.
        /// </summary>
        public object Detach(ModelElements.ObjectList item)
        {
            Dictionary<PropertyGrid.IListRestorer, object> state = new Dictionary<PropertyGrid.IListRestorer, object>();
            _definition.RestoreElementHandles(item, state);
            base.Remove(item);
            return state;
        }

        /// <summary>
        /// Putting the same instance back is a no-op. Otherwise the definition receives both the
        /// old and the new list for that index.
        /// </summary>
        internal void ReplaceItemAt(int index, ModelElements.ObjectList item)
        {
            ModelElements.ObjectList previous = base[index];
            if (previous != item)
            {
                base[index] = item;
                _definition.ReplaceElementAt(index, previous, item);
            }
            return;
        }

        public void GetAutoCompleteChoices(List<Expressions2.AutoCompleteChoice> choices, Expressions2.AutoCompleteOptions options, Storage.ObjectDefinition context)
        {
            // Choices are added only when tables are not requested. Each list contributes its name
            // as a marked choice, with its own choice type, icon index and description.
            if (!options.HasFlag(Expressions2.AutoCompleteOptions.IncludeTables))
            {
                foreach (ModelElements.ObjectList list in this)
                {
                    List<Expressions2.AutoCompleteChoice> target = choices;
                    Expressions2.AutoCompleteChoice choice = new Expressions2.AutoCompleteChoice(list.Name, list.AutoCompleteChoiceType, (int)list.AutoCompleteChoiceIconIndex, list.Description, null);
                    choice.SetMarked(true);
                    target.Add(choice);
                }

            }
        }

        public Expressions2.IAutoCompleteProvider GetAutoCompleteObject(string name, Expressions2.AutoCompleteOptions options, Storage.ObjectDefinition context)
        {
            return this.FindByName(name);
        }

        /// <summary>
        /// An empty collection writes nothing. Otherwise the "Lists" element holds only the lists
        /// owned by this definition, so it can be empty when every list is owned elsewhere.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (this.Count > 0)
            {
                writer.WriteStartElement(ListsElementName);
                foreach (ModelElements.ObjectList list in this)
                {
                    if (list.IsOwnedBy(_definition))
                    {
                        list.SaveToXml(writer);
                    }
                }
                writer.WriteEndElement();
            }
            return;
        }

        public bool ReadXml(XmlReader reader, Xml.XmlReadContext context)
        {
            // Each child element is handed to ReadList, which creates the list through the
            // definition. A child counts as read when a list comes back.
            return Xml.XmlFormatter.ReadSimpleElement(reader, ListsElementName, null, listReader => ModelElements.ListPropertyBase.ReadList(reader, context, _definition) != null);
        }

        public INamedList AddStringList(string name)
        {
            return GetDefinition().CreateStringList(name);
        }

        INamedList IMutableDorvetecCollection<INamedList>.Create()
        {
            throw new NotImplementedException("Create is not implemented for INamedLists collection. Use AddStringList, AddObjectList, AddNodeList, or AddTransporterList instead");
        }

        public INamedList AddObjectList(string name)
        {
            return GetDefinition().CreateObjectList(name);
        }

        public INamedList AddNodeList(string name)
        {
            return GetDefinition().CreateNodeList(name);
        }

        public INamedList AddTransporterList(string name)
        {
            return GetDefinition().CreateTransporterList(name);
        }

        /// <summary>
        /// Removal is delegated to DestroyElement and its result is returned. A null item, or an
        /// INamedList that is not an ObjectList, throws instead.
        /// </summary>
        bool IMutableDorvetecCollection<INamedList>.Remove(INamedList item)
        {
            if (item == null)
            {
                throw new ArgumentNullException();
            }

            ModelElements.ObjectList listItem = item as ModelElements.ObjectList;
            if (listItem == null)
            {
                throw new InvalidOperationException();
            }

            return GetDefinition().DestroyElement(listItem);
        }

        void IMutableDorvetecCollection<INamedList>.RemoveAt(int index)
        {
            // Both the bounds check and the item come from the definition's GetProcessHelper
            // collection, not from this binding list.
            if (index < 0 || index >= GetDefinition().GetProcessHelper().Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            ModelElements.ObjectList item = GetDefinition().GetProcessHelper()[index];

            GetDefinition().DestroyElement(item);
        }

        void IMutableDorvetecCollection<INamedList>.RemoveRange(int index, int count)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            if (index + count > GetDefinition().GetProcessHelper().Count)
            {
                throw new ArgumentException("index and count do not denote a valid range within the collection");
            }

            // Calls RemoveAt at the same index count times, which relies on each destroy shifting
            // later items down by one. For example, index 2 and count 3 target the items first at
            // 2, 3 and 4.
            for (int i = 0; i < count; i++)
            {
                ((IMutableDorvetecCollection<INamedList>)this).RemoveAt(index);
            }
        }

        /// <summary>
        /// Clearing is RemoveRange over the whole GetProcessHelper count, so the lists are
        /// destroyed one at a time from index 0.
        /// </summary>
        void IMutableDorvetecCollection<INamedList>.Clear()
        {
            ((IMutableDorvetecCollection<INamedList>)this).RemoveRange(0, GetDefinition().GetProcessHelper().Count);
        }

        INamedList INamedDorvetecCollection<INamedList>.this[string name]
        {
            get
            {
                // Unlike FindByName, a null or empty name throws here. An unmatched name still
                // returns null.
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }

                if (name.Length == 0)
                {
                    throw new ArgumentException(Xml.NameValidator.EmptyNameMessage, "name");
                }

                // We are going to directly loop the items.
                foreach (ModelElements.ObjectList item in Items)
                {
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, item.Name))
                    {
                        return item;
                    }
                }

                return null;
            }
        }

        INamedList IDorvetecCollection<INamedList>.this[int index]
        {
            get
            {
                return Items[index];
            }
        }

        System.Collections.Generic.IEnumerator<INamedList> System.Collections.Generic.IEnumerable<INamedList>.GetEnumerator()
        {
            return new Expressions2.CastingEnumerator<ModelElements.ObjectList, INamedList>(this.Items);
        }

        Storage.ObjectDefinition _definition;
        const string ListsElementName = "Lists";
    }
}
