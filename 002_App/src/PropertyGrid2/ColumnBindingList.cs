/*
 * Lists one row for each column of a table binding so that per-column add-in settings can be
 * edited in a grid. The constructor creates a row for each column the bound property reports, and
 * the insert, refresh, remove and replace methods keep the rows in step with later column changes.
 * When a column row resolves values, it sees two outer scopes: the importer's values and the
 * table's settings. Each scope is narrowed to the owning configuration when there is one.
 */
using System;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;

namespace PropertyGrid2
{
    class ColumnBindingList : Properties2.PropertyBindingList<ModelElements.ColumnPropertyItem>
    {
        /// <summary>
        /// Binding whose table settings form the second outer scope and which supplies the project
        /// info passed to the base.
        /// </summary>
        readonly Descriptors.NamedDataBinding bindingInfo;
        readonly Properties2.ITableBindingManager property;
        readonly Properties2.ImporterItem source;
        /// <summary>
        /// Configuration the rows belong to; when it is null, the importer values and table
        /// settings are used through their scenario values instead.
        /// </summary>
        readonly App.Collections.ImporterConfiguration ownerItem;
        
        public Descriptors.NamedDataBinding GetBindingInfo()
        {
#line 48 "ColumnBindingList.cs"
            return bindingInfo;
        }

        public Properties2.ITableBindingManager GetProperty()
        {
#line 52 "ColumnBindingList.cs"
            return property;
        }

        public Properties2.ImporterItem GetSource()
        {
#line 56 "ColumnBindingList.cs"
            return source;
        }

        public App.Collections.ImporterConfiguration GetOwnerItem()
        {
#line 60 "ColumnBindingList.cs"
            return ownerItem;
        }

        /// <summary>
        /// source and property are dereferenced here without checks, so both must be supplied.
        /// </summary>
        public ColumnBindingList(Descriptors.NamedDataBinding bindingInfo, Properties2.ITableBindingManager property, Properties2.ImporterItem source, App.Collections.ImporterConfiguration ownerItem) : base(source.GetContext(), bindingInfo?.GetProject())
        {
#line 63 "ColumnBindingList.cs"
            this.bindingInfo = bindingInfo;
#line 64 "ColumnBindingList.cs"
            this.property = property;
#line 65 "ColumnBindingList.cs"
            this.source = source;
#line 66 "ColumnBindingList.cs"
            this.ownerItem = ownerItem;
#line 68 "ColumnBindingList.cs"
            foreach (object column in property.GetColumns())
            {
#line 69 "ColumnBindingList.cs"
                this.AddColumn(column);
            }
        }
        
        protected override ModelHelpers.AddInPropertyCollection GetPropertySchema()
        {
#line 74 "ColumnBindingList.cs"
            return this.GetSource().Schema.GetPerColumnProperties();
        }
        
        protected override INamedDorvetecCollection<IAddInPropertyValue>
            GetOtherProperties(ModelElements.ColumnPropertyItem item)
        {
#line 79 "ColumnBindingList.cs"
            return item.GetUserAddInPropertyValuesWithDefaults();
        }
        
        protected override INamedDorvetecCollection<IAddInPropertyValue>[]
            GetHierachicalProperties(ModelElements.ColumnPropertyItem item)
        {
#line 84 "ColumnBindingList.cs"
            // Two outer scopes, in this order: importer values first, then table settings. With an
            // owner configuration, each scope merges that configuration's values with the general
            // ones for the root instance; without one, each is the general collection's scenario
            // values for that instance.
            return new INamedDorvetecCollection<IAddInPropertyValue>[]
            {
#line 86 "ColumnBindingList.cs"
                this.GetOwnerItem() != null ? new ModelHelpers.MergedPropertyValues(this.GetSource().GetConfigurationPropertyValues(this.GetOwnerItem()),
                this.GetSource().GetUserPropertyValues(), this.GetSource().GetContext()?.RootInstance)
                : this.GetSource().GetUserPropertyValues().GetScenarioValues(this.GetSource().GetContext()?.RootInstance),
#line 89 "ColumnBindingList.cs"
                this.GetOwnerItem() != null ? new ModelHelpers.MergedPropertyValues(this.GetBindingInfo().GetTableSettings().GetSettings(this.GetOwnerItem()), this.GetBindingInfo().GetTableSettings().TableSettings, this.GetSource().GetContext()?.RootInstance)
                : this.GetBindingInfo().GetTableSettings().TableSettings.GetScenarioValues(this.GetSource().GetContext()?.RootInstance)
            };
        }
        
        void AddColumn(object column)
        {
#line 92 "ColumnBindingList.cs"
            this.Add(new ModelElements.ColumnPropertyItem(this.GetBindingInfo(), column, this.GetOwnerItem(), this.GetSource().GetContext()));
        }
        
        internal void InsertColumnAt(object column, int index)
        {
#line 96 "ColumnBindingList.cs"
            // index is a list position given by the caller; nothing here ties it to the column's
            // place in the property.
            this.Insert(index, new ModelElements.ColumnPropertyItem(this.GetBindingInfo(), column, this.GetOwnerItem(), this.GetSource().GetContext()));
        }
        
        internal void RefreshColumn(object column)
        {
#line 100 "ColumnBindingList.cs"
            // The column is matched with Equals; if no row holds it, nothing happens.
            this.FirstOrDefault(item => item.GetColumn().Equals(column))?.RaiseColumnNameChanged();
        }
        
        internal void RemoveColumn(object column)
        {
#line 104 "ColumnBindingList.cs"
            ModelElements.ColumnPropertyItem found = this.FirstOrDefault(item => item.GetColumn().Equals(column));
            
#line 106 "ColumnBindingList.cs"
            if (found != null)
            {
#line 108 "ColumnBindingList.cs"
                // Remove throws while AllowRemove is false, so removal is opened around the call.
                // Because notifications stay on, each change of AllowRemove here also raises a
                // Reset notification.
                this.AllowRemove = true;
                
#line 109 "ColumnBindingList.cs"
                this.Remove(found);
                
#line 111 "ColumnBindingList.cs"
                this.AllowRemove = false;
            }
        }
        
        internal void ReplaceColumn(object column)
        {
#line 115 "ColumnBindingList.cs"
            ModelElements.ColumnPropertyItem found = this.FirstOrDefault(item => item.GetColumn().Equals(column));
            
#line 117 "ColumnBindingList.cs"
            if (found != null)
            {
#line 119 "ColumnBindingList.cs"
                this.AllowRemove = true;
                
#line 120 "ColumnBindingList.cs"
                this.Remove(found);
                
#line 122 "ColumnBindingList.cs"
                this.AllowRemove = false;
            }
            
#line 126 "ColumnBindingList.cs"
            // The row is put back where the column now sits among the property's columns. For
            // columns A, B and C, replacing B removes its row and reinserts it at 1. A column that
            // is no longer in the property is only removed.
            int index = Array.IndexOf(this.GetProperty().GetColumns(), column);
            
#line 128 "ColumnBindingList.cs"
            if (index != -1)
            {
#line 130 "ColumnBindingList.cs"
                this.Insert(index, new ModelElements.ColumnPropertyItem(this.GetBindingInfo(), column, this.GetOwnerItem(), this.GetSource().GetContext()));
            }
        }
        
        internal void SetColumnText(object column, string text)
        {
#line 134 "ColumnBindingList.cs"
            // Raises a property-changed notification with the given text on the column's row, if
            // there is one.
            this.FirstOrDefault(item => item.GetColumn() == column)?.RaisePropertyChanged(text);
        }
    }
}
