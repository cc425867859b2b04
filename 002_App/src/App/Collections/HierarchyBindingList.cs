/*
 * Keeps one editable row for each importer configuration of an object definition, plus a leading
 * row whose configuration is null, and relays binding and text changes from the owner to those
 * rows. The base list builds the grid columns from the importer's overall schema. This subclass
 * only decides which rows exist and where a row's values come from. Broadcast methods such as
 * SetProperty or SetPropertyValue pass one change to every row in list order, while AddItem,
 * RemoveItem and InsertItemAfter keep the rows in step with the configurations. Rows are matched
 * to configurations with ==, and a null configuration in the SetItem methods means the call
 * applies to every row.
 */
using System.Linq;
using GalteZa;
using GalteZa.Extensions;

namespace App.Collections
{
    class HierarchyBindingList : Properties2.PropertyBindingList<ModelElements.ConfigurationPropertyItem>
    {
        /// <summary>
        /// Definition given to every row created here and passed to the base as the owner of the
        /// property values.
        /// </summary>
        readonly Storage.ObjectDefinition definition;
        /// <summary>
        /// Importer whose configurations decide the rows and whose overall schema supplies the
        /// columns.
        /// </summary>
        readonly Properties2.ImporterItem importer;

        Storage.ObjectDefinition GetObjectDefinition()
        {
            return definition;
        }

        Properties2.ImporterItem GetImporterItem()
        {
            return importer;
        }

        /// <summary>
        /// The base gets its project info from definition.Coordinator.Project, which is null when
        /// definition or its coordinator is null. The importer is used without a null check, so it
        /// must be supplied.
        /// </summary>
        public HierarchyBindingList(Storage.ObjectDefinition definition, Properties2.ImporterItem importer) : base(definition, definition?.Coordinator?.Project)
        {
#line 43 "HierarchyBindingList.cs"
            this.definition = definition;
#line 44 "HierarchyBindingList.cs"
            this.importer = importer;
#line 46 "HierarchyBindingList.cs"
            // The first row always carries a null configuration, so the list holds one more row
            // than there are configurations; with two configurations it holds three rows, at
            // indexes 0, 1 and 2.
            this.Add(new ModelElements.ConfigurationPropertyItem(this.GetObjectDefinition(), this.GetImporterItem(), null));
#line 48 "HierarchyBindingList.cs"
            foreach (ImporterConfiguration configuration in this.GetImporterItem().GetConfigurations())
            {
#line 49 "HierarchyBindingList.cs"
                this.Add(new ModelElements.ConfigurationPropertyItem(this.GetObjectDefinition(), this.GetImporterItem(), configuration));
            }
        }

        protected override ModelHelpers.AddInPropertyCollection GetPropertySchema()
        {
#line 55 "HierarchyBindingList.cs"
            // Columns come from the importer's overall schema, so every row, whatever its
            // configuration, shows the same set of schema properties.
            return this.GetImporterItem().Schema.GetOverallProperties();
        }
        
        protected override INamedDorvetecCollection<IAddInPropertyValue>
            GetOtherProperties(ModelElements.ConfigurationPropertyItem item)
        {
#line 60 "HierarchyBindingList.cs"
            // The row's own values include schema defaults for properties the user has not set;
            // the base resolves lists, file names, folders and XML for this row against them.
            return item.GetUserAddInPropertyValuesWithDefaults();
        }
        
        protected override INamedDorvetecCollection<IAddInPropertyValue>[]
            GetHierachicalProperties(ModelElements.ConfigurationPropertyItem item)
        {
#line 64 "HierarchyBindingList.cs"
            // No hierarchical value collections are given for these rows; the base passes this
            // null straight on to the schema property's resolve calls.
            return null;
        }
        
        internal void AddItem(ImporterConfiguration configuration)
        {
#line 68 "HierarchyBindingList.cs"
            // Appends the new row at the end of the list, after every existing row.
            this.Add(new ModelElements.ConfigurationPropertyItem(this.GetObjectDefinition(), this.GetImporterItem(), configuration));
        }
        
        internal void CloseItem(ImporterConfiguration configuration)
        {
#line 72 "HierarchyBindingList.cs"
            // Finds the row for the configuration and asks it to raise its configuration-name
            // notification.
            this.First(item => item.GetConfiguration() == configuration)?.RaiseConfigurationNameChanged();
        }
        
        internal void RemoveItem(ImporterConfiguration configuration)
        {
#line 76 "HierarchyBindingList.cs"
            ModelElements.ConfigurationPropertyItem found = this.First(item => item.GetConfiguration() == configuration);
            
#line 78 "HierarchyBindingList.cs"
            if (found != null)
            {
#line 79 "HierarchyBindingList.cs"
                // BindingList raises a Reset notification whenever AllowRemove changes while
                // notifications are on. Switching them off first keeps that change silent, so
                // bound views see only the single ItemDeleted raised by Remove.
                this.RaiseListChangedEvents = false;
                
#line 81 "HierarchyBindingList.cs"
                // Remove throws NotSupportedException while AllowRemove is false, and the base
                // constructor sets it to false, so removal is opened only for this one call.
                this.AllowRemove = true;
                
#line 83 "HierarchyBindingList.cs"
                this.RaiseListChangedEvents = true;
                
#line 85 "HierarchyBindingList.cs"
                this.Remove(found);
                
#line 87 "HierarchyBindingList.cs"
                // Closing removal again follows the same silent pattern and restores the state the
                // base constructor set, so grid users still cannot delete rows.
                this.RaiseListChangedEvents = false;
                
#line 89 "HierarchyBindingList.cs"
                this.AllowRemove = false;
                
#line 91 "HierarchyBindingList.cs"
                this.RaiseListChangedEvents = true;
            }
        }
        
        internal void InsertItemAfter(ImporterConfiguration configuration, int index)
        {
#line 96 "HierarchyBindingList.cs"
            // index is the position of the row to follow; with index 0 the new row lands at
            // position 1, right after the leading row.
            this.Insert(index + 1, new ModelElements.ConfigurationPropertyItem(this.GetObjectDefinition(), this.GetImporterItem(), configuration));
        }
        
        internal void ApplyTag(Tables.BoundTable table)
        {
#line 100 "HierarchyBindingList.cs"
            // Every row receives the same table as an import binding, in list order.
            foreach (ModelElements.ConfigurationPropertyItem item in this)
            {
#line 101 "HierarchyBindingList.cs"
                item.AddImportBinding(table);
            }
        }
        
        internal void ApplyProperty(Properties2.ITableBindingManager property)
        {
#line 105 "HierarchyBindingList.cs"
            // Forwards the property to each row's RemoveBinding, in list order.
            foreach (ModelElements.ConfigurationPropertyItem item in this)
            {
#line 106 "HierarchyBindingList.cs"
                item.RemoveBinding(property);
            }
        }
        
        internal void SetPropertyAt(int index, Properties2.ITableBindingManager property)
        {
#line 110 "HierarchyBindingList.cs"
            // The same index is passed to every row, so all rows insert the binding at matching
            // positions.
            foreach (ModelElements.ConfigurationPropertyItem item in this)
            {
#line 111 "HierarchyBindingList.cs"
                item.InsertBinding(index, property);
            }
        }

        public void SetProperty(Properties2.ITableBindingManager property)
        {
#line 115 "HierarchyBindingList.cs"
            foreach (ModelElements.ConfigurationPropertyItem item in this)
            {
#line 116 "HierarchyBindingList.cs"
                // Every row receives AddBinding for the same property.
                item.AddBinding(property);
            }
        }
        
        internal void SetPropertyValueAt(Properties2.ITableBindingManager property, object value, int index)
        {
#line 120 "HierarchyBindingList.cs"
            foreach (ModelElements.ConfigurationPropertyItem item in this)
            {
#line 121 "HierarchyBindingList.cs"
                item.UpdateBindingValueAt(property, value, index);
            }
        }

        internal void SetPropertyValue(Properties2.ITableBindingManager property, object value)
        {
#line 125 "HierarchyBindingList.cs"
            foreach (ModelElements.ConfigurationPropertyItem item in this)
            {
#line 126 "HierarchyBindingList.cs"
                item.UpdateBindingValue(property, value);
            }
        }
        
        internal void SetPropertyRaw(Properties2.ITableBindingManager property, object value)
        {
#line 130 "HierarchyBindingList.cs"
            // Passes the property and value on to each row's ClearBindingValue.
            foreach (ModelElements.ConfigurationPropertyItem item in this)
            {
#line 131 "HierarchyBindingList.cs"
                item.ClearBindingValue(property, value);
            }
        }
        
        internal void ResetPropertyValue(Properties2.ITableBindingManager property, object value)
        {
#line 135 "HierarchyBindingList.cs"
            foreach (ModelElements.ConfigurationPropertyItem item in this)
            {
#line 136 "HierarchyBindingList.cs"
                item.ResetBindingValue(property, value);
            }
        }
        
        internal void SetItemText(ImporterConfiguration configuration, string text)
        {
#line 140 "HierarchyBindingList.cs"
            // A null configuration addresses every row, including the leading one whose own
            // configuration is null; any other configuration addresses only its matching row.
            if (configuration == null)
            {
#line 141 "HierarchyBindingList.cs"
                foreach (ModelElements.ConfigurationPropertyItem item in this)
                {
#line 142 "HierarchyBindingList.cs"
                    item.RaisePropertyChanged(text);
                }
            }
#line 144 "HierarchyBindingList.cs"
            else
            {
#line 145 "HierarchyBindingList.cs"
                // The row is matched by comparing its configuration with ==.
                ModelElements.ConfigurationPropertyItem found = this.First(item => item.GetConfiguration() == configuration);
                
#line 147 "HierarchyBindingList.cs"
                if (found != null)
                {
#line 148 "HierarchyBindingList.cs"
                    found.RaisePropertyChanged(text);
                }
            }
        }
        
        internal void SetItemPropertyText(ImporterConfiguration configuration, Properties2.ITableBindingManager property, string text)
        {
#line 152 "HierarchyBindingList.cs"
            // Follows the same targeting rule as SetItemText: null updates the binding name on
            // every row, otherwise only on the matching row.
            if (configuration == null)
            {
#line 153 "HierarchyBindingList.cs"
                foreach (ModelElements.ConfigurationPropertyItem item in this)
                {
#line 154 "HierarchyBindingList.cs"
                    item.UpdateBindingName(property, text);
                }
            }
#line 156 "HierarchyBindingList.cs"
            else
            {
#line 157 "HierarchyBindingList.cs"
                ModelElements.ConfigurationPropertyItem found = this.First(item => item.GetConfiguration() == configuration);
                
#line 159 "HierarchyBindingList.cs"
                if (found != null)
                {
#line 160 "HierarchyBindingList.cs"
                    found.UpdateBindingName(property, text);
                }
            }
        }
        
        internal void SetItemPropertyValue(ImporterConfiguration configuration, Properties2.ITableBindingManager property, object value, string text)
        {
#line 164 "HierarchyBindingList.cs"
            // Follows the same rule again, this time updating both the value and its display text
            // for the binding.
            if (configuration == null)
            {
#line 165 "HierarchyBindingList.cs"
                foreach (ModelElements.ConfigurationPropertyItem item in this)
                {
#line 166 "HierarchyBindingList.cs"
                    item.UpdateBindingValueNamed(property, value, text);
                }
            }
#line 168 "HierarchyBindingList.cs"
            else
            {
#line 169 "HierarchyBindingList.cs"
                ModelElements.ConfigurationPropertyItem found = this.First(item => item.GetConfiguration() == configuration);
                
#line 171 "HierarchyBindingList.cs"
                if (found != null)
                {
#line 172 "HierarchyBindingList.cs"
                    found.UpdateBindingValueNamed(property, value, text);
                }
            }
        }
    }
}
