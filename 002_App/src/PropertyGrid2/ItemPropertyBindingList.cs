/*
 * Lists one row for each element of a host definition that has binding info for a given importer,
 * so that per-table add-in settings can be edited in a grid. Elements without binding info for
 * that importer get no row, so a row's list position can be smaller than its element's position in
 * the host; InsertPropertyAt converts between the two. The remaining methods find the row bound to
 * a given property or table and pass a column or text change to it, doing nothing when no row
 * matches. Values resolve against one outer scope built from the importer's values, narrowed to
 * the owning configuration when there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;

namespace PropertyGrid2
{
    class ItemPropertyBindingList : Properties2.PropertyBindingList<ModelElements.TablePropertyItem>
    {
        /// <summary>
        /// Definition whose elements become rows and whose root instance selects the scenario
        /// values.
        /// </summary>
        readonly Storage.ObjectDefinition host;
        readonly Properties2.ImporterItem source;
        readonly App.Collections.ImporterConfiguration ownerItem;
        
        public Storage.ObjectDefinition GetHost()
        {
#line 44 "ItemPropertyBindingList.cs"
            return host;
        }

        public Properties2.ImporterItem GetSource()
        {
#line 48 "ItemPropertyBindingList.cs"
            return source;
        }

        public App.Collections.ImporterConfiguration GetOwnerItem()
        {
#line 52 "ItemPropertyBindingList.cs"
            return ownerItem;
        }

        /// <summary>
        /// host is dereferenced in the loop, so it must be supplied even though the base call
        /// accepts null.
        /// </summary>
        public ItemPropertyBindingList(Storage.ObjectDefinition host, Properties2.ImporterItem source, App.Collections.ImporterConfiguration ownerItem) : base(host, host?.Coordinator?.Project)
        {
#line 55 "ItemPropertyBindingList.cs"
            this.host = host;
#line 56 "ItemPropertyBindingList.cs"
            this.source = source;
#line 57 "ItemPropertyBindingList.cs"
            this.ownerItem = ownerItem;
#line 59 "ItemPropertyBindingList.cs"
            foreach (Properties2.ITableBindingManager property in host.EnumerateElements())
            {
#line 60 "ItemPropertyBindingList.cs"
                Descriptors.NamedDataBinding bindingInfo = property.GetBindingInfoFor(this.GetSource());
                
#line 62 "ItemPropertyBindingList.cs"
                // Elements with no binding info for this importer are skipped, which is why list
                // indexes and element indexes can differ.
                if (bindingInfo != null)
                {
#line 63 "ItemPropertyBindingList.cs"
                    this.Add(new ModelElements.TablePropertyItem(bindingInfo, property, this.GetOwnerItem()));
                }
            }
        }
        
        protected override ModelHelpers.AddInPropertyCollection GetPropertySchema()
        {
#line 71 "ItemPropertyBindingList.cs"
            return this.GetSource().Schema.GetPerTableProperties();
        }
        
        protected override INamedDorvetecCollection<IAddInPropertyValue>
            GetOtherProperties(ModelElements.TablePropertyItem item)
        {
#line 76 "ItemPropertyBindingList.cs"
            return item.GetUserAddInPropertyValuesWithDefaults();
        }
        
        protected override INamedDorvetecCollection<IAddInPropertyValue>[]
            GetHierachicalProperties(ModelElements.TablePropertyItem item)
        {
#line 80 "ItemPropertyBindingList.cs"
            // A single outer scope. With an owner configuration, it merges that configuration's
            // values with the importer's user values for the host's root instance; otherwise it is
            // the user values' scenario values for that instance.
            return new INamedDorvetecCollection<IAddInPropertyValue>[]
            {
#line 82 "ItemPropertyBindingList.cs"
                this.GetOwnerItem() != null ? new ModelHelpers.MergedPropertyValues(this.GetSource().GetConfigurationPropertyValues(this.GetOwnerItem()), this.GetSource().GetUserPropertyValues(),
                this.GetHost()?.RootInstance)
                : this.GetSource().GetUserPropertyValues().GetScenarioValues(this.GetHost()?.RootInstance)
            };
        }
        
        public void AddProperty(Properties2.ITableBindingManager property)
        {
#line 86 "ItemPropertyBindingList.cs"
            // Looks up the element's position in the host and lets InsertPropertyAt turn it into a
            // list position.
            this.InsertPropertyAt(this.GetHost().EnumerateElements().ToList().IndexOf(property), property);
        }
        
        internal void ApplyTag(Tables.BoundTable table)
        {
#line 90 "ItemPropertyBindingList.cs"
            // Matches the row whose binding is this table and asks it to raise its table-name
            // notification.
            this.FirstOrDefault(item => item.GetBinding() == table)?.RaiseTableNameChanged();
        }

        internal void RemoveProperty(Properties2.ITableBindingManager property)
        {
#line 94 "ItemPropertyBindingList.cs"
            ModelElements.TablePropertyItem found = this.FirstOrDefault(item => item.GetBinding() == property);
            
#line 96 "ItemPropertyBindingList.cs"
            if (found != null)
            {
#line 98 "ItemPropertyBindingList.cs"
                this.AllowRemove = true;
                
#line 99 "ItemPropertyBindingList.cs"
                this.Remove(found);
                
#line 101 "ItemPropertyBindingList.cs"
                this.AllowRemove = false;
            }
        }
        
        internal void InsertPropertyAt(int index, Properties2.ITableBindingManager property)
        {
#line 105 "ItemPropertyBindingList.cs"
            // Properties without binding info for this importer never get a row.
            Descriptors.NamedDataBinding bindingInfo = property.GetBindingInfoFor(this.GetSource());
            
#line 107 "ItemPropertyBindingList.cs"
            if (bindingInfo != null)
            {
#line 108 "ItemPropertyBindingList.cs"
                // Pairs each host element with its position, so bound elements can be filtered out
                // later without losing their positions.
                List<IndexedEntry<int, Properties2.ITableBindingManager>> entries
                    = this.GetHost().EnumerateElements()
                    .Select((entry, position) => new IndexedEntry<int, Properties2.ITableBindingManager>(position, entry)).ToList();
                
#line 111 "ItemPropertyBindingList.cs"
                // If the property is not yet among the host's elements, it is placed at index and
                // every entry is renumbered, which shifts each later position up by one.
                if (entries.FirstOrDefault(entry => entry.Host == property) == null)
                {
#line 113 "ItemPropertyBindingList.cs"
                    entries.Insert(index, new IndexedEntry<int, Properties2.ITableBindingManager>(index, property));
                    
#line 115 "ItemPropertyBindingList.cs"
                    for (int position = 0 ; position < entries.Count ; position++)
                    {
#line 116 "ItemPropertyBindingList.cs"
                        entries[position] = new IndexedEntry<int, Properties2.ITableBindingManager>(position, entries[position].Host);
                    }
                }
                
#line 120 "ItemPropertyBindingList.cs"
                // The list position is where index falls among the positions of bound elements.
                // For example, with P0 bound, P1 unbound, P2 bound and P3 bound, the bound
                // positions are 0, 2 and 3; inserting P2 at index 2 gives list index 1, right
                // after P0's row.
                int listIndex = Array.IndexOf(entries.Where(entry => entry.Host.GetBindingInfoFor
                (this.GetSource()) != null).Select(entry => entry.Index).ToArray(), index);
                
#line 123 "ItemPropertyBindingList.cs"
                // A result of -1 means index points at an element without binding info, and no row
                // is inserted.
                if (listIndex != -1)
                {
#line 125 "ItemPropertyBindingList.cs"
                    this.Insert(listIndex, new ModelElements.TablePropertyItem(bindingInfo, property, this.GetOwnerItem()));
                }
            }
        }
        
        internal void SetPropertyValueAt(Properties2.ITableBindingManager property, object value, int index)
        {
#line 130 "ItemPropertyBindingList.cs"
            // This and the following methods each pass the change to the row bound to the
            // property; without such a row the call does nothing.
            this.FirstOrDefault(item => item.GetBinding() == property)?.UpdateColumnValueAt(value, index);
        }
        
        internal void SetPropertyValue(Properties2.ITableBindingManager property, object value)
        {
#line 134 "ItemPropertyBindingList.cs"
            this.FirstOrDefault(item => item.GetBinding() == property)?.AddColumn(value);
        }
        
        internal void SetPropertyDefault(Properties2.ITableBindingManager property, object value)
        {
#line 138 "ItemPropertyBindingList.cs"
            this.FirstOrDefault(item => item.GetBinding() == property)?.RemoveColumn(value);
        }
        
        internal void ResetPropertyValue(Properties2.ITableBindingManager property, object value)
        {
#line 142 "ItemPropertyBindingList.cs"
            this.FirstOrDefault(item => item.GetBinding() == property)?.MoveColumn(value);
        }
        
        internal void SetPropertyText(Properties2.ITableBindingManager property, string text)
        {
#line 146 "ItemPropertyBindingList.cs"
            this.FirstOrDefault(item => item.GetBinding() == property)?.RaisePropertyChanged(text);
        }
        
        internal void SetPropertyValueText(Properties2.ITableBindingManager property, object value, string text)
        {
#line 150 "ItemPropertyBindingList.cs"
            this.FirstOrDefault(item => item.GetBinding() == property)?.UpdateColumnValueNamed(value, text);
        }
    }
}
