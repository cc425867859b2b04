/*
 * Common base for lists of property rows shown in a grid whose columns come partly from the row
 * type and partly from an add-in schema. Subclasses fill the list and supply three hooks: the
 * schema, a row's own values, and the outer value collections that row inherits from.
 * GetItemProperties turns the schema into SchemaPropertyDescriptor columns. The lookup methods for
 * values, folders, file filters, collections and extra strings each find a schema property by name
 * and resolve it against the row's own values, the outer collections, the add-in data cache and
 * the project. Rows cannot be added or removed through the binding interface, so subclasses open
 * AllowRemove only around their own removals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;

namespace Properties2
{
    abstract class PropertyBindingList<TItem> : BindingList<TItem>, ITypedList,
        Buffers.IBindingSource, ComponentExtensions.IFileDialogSettings, ComponentExtensions.ICollectionProvider, ComponentExtensions.IAdditionalStrings where TItem : PropertyValueProvider
    {
        /// <summary>
        /// Taken from the project info at construction; null when no project info was given.
        /// </summary>
        readonly IAddInDataCache dataCache;
        readonly App.Experiments.ProjectInfo projectInfo;
        /// <summary>
        /// Object definition given to FileServices when list values are resolved.
        /// </summary>
        readonly Storage.ObjectDefinition definition;

        /// <summary>
        /// Schema whose properties become the extra columns and are searched by name in every
        /// lookup below; it is fetched again on each call.
        /// </summary>
        protected abstract ModelHelpers.AddInPropertyCollection GetPropertySchema();

        /// <summary>
        /// Values that belong to the row itself, used as the innermost scope when a schema property
        /// resolves lists, files, folders or XML.
        /// </summary>
        protected abstract INamedDorvetecCollection<IAddInPropertyValue>
            GetOtherProperties(TItem item);

        /// <summary>
        /// Outer scopes the row inherits from, passed alongside the row's own values; a subclass
        /// may return null here.
        /// </summary>
        protected abstract INamedDorvetecCollection<IAddInPropertyValue>[]
            GetHierachicalProperties(TItem item);

        IAddInDataCache GetDataCache()
        {
            return dataCache;
        }

        App.Experiments.ProjectInfo GetProjectInfo()
        {
            return projectInfo;
        }

        Storage.ObjectDefinition GetDefinition()
        {
            return definition;
        }

        public PropertyBindingList(Storage.ObjectDefinition definition, App.Experiments.ProjectInfo projectInfo)
        {
#line 50 "PropertyBindingList.cs"
            this.definition = definition;
#line 51 "PropertyBindingList.cs"
            dataCache = projectInfo?.GetAddInDataCache();
#line 52 "PropertyBindingList.cs"
            this.projectInfo = projectInfo;
#line 53 "PropertyBindingList.cs"
            // With AllowNew off, the binding cannot create rows through AddNew, although Add and
            // Insert from subclasses still work. With AllowRemove off, Remove throws until a
            // subclass opens it.
            AllowNew = false;
#line 54 "PropertyBindingList.cs"
            AllowRemove = false;
        }
        
        public string GetListName(PropertyDescriptor[] listAccessors)
        {
#line 59 "PropertyBindingList.cs"
            return string.Empty;
        }
        
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
#line 61 "PropertyBindingList.cs"
            // Columns are built fresh on each call: first the row type's browsable properties,
            // then one column per schema property, in schema order.
            List<PropertyDescriptor> descriptors = new List<PropertyDescriptor>();
#line 63 "PropertyBindingList.cs"
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(typeof(TItem)).OfType<PropertyDescriptor>())
            {
#line 64 "PropertyBindingList.cs"
                // Matches checks that the Browsable attribute equals true, so properties marked
                // Browsable(false) are left out.
                if (descriptor.Attributes.Matches(new BrowsableAttribute(true)))
                {
#line 65 "PropertyBindingList.cs"
                    descriptors.Add(descriptor);
                }
            }
#line 68 "PropertyBindingList.cs"
            foreach (ModelHelpers.AddInPropertyBase schemaProperty in GetPropertySchema().GetProperties())
            {
#line 69 "PropertyBindingList.cs"
                // Every schema column is read-only when the license manager reports that the model
                // cannot be edited; the check runs once for each property while the list is built.
                descriptors.Add(new PropertyGrid2.SchemaPropertyDescriptor(schemaProperty, !this.GetProjectInfo().GetLicenseManager().CanEditModel()));
            }
#line 71 "PropertyBindingList.cs"
            return new PropertyDescriptorCollection(descriptors.ToArray());
        }
        
        public IList GetValuesFor(string propertyName, object component)
        {
#line 76 "PropertyBindingList.cs"
            // The search goes on past a name match that is neither a list nor a file property, and
            // the method returns null if nothing resolves.
            foreach (ModelHelpers.AddInPropertyBase property in GetPropertySchema().GetProperties())
            {
#line 77 "PropertyBindingList.cs"
                if (property.Name == propertyName)
                {
#line 78 "PropertyBindingList.cs"
                    if (property is ValueProviders.ListAddInProperty listProperty)
                    {
#line 79 "PropertyBindingList.cs"
                        // List values depend on the row's own values and its outer scopes, so the
                        // same property can offer different choices on different rows; the results
                        // are copied into a new list of strings.
                        return new List<string>(listProperty.ResolveValues(GetOtherProperties(component as TItem), GetHierachicalProperties(component as TItem), this.GetDataCache(), new Constraints.FileServices(this.GetDefinition(), null, null, null)));
                    }
#line 81 "PropertyBindingList.cs"
                    else if (property is ValueProviders.FileAddInProperty fileProperty)
                    {
#line 83 "PropertyBindingList.cs"
                        // File names resolve against the same scopes, but with the project info in
                        // place of file services.
                        return new List<String>(fileProperty.ResolveFileNames(GetOtherProperties(component as TItem), GetHierachicalProperties(component as TItem), this.GetDataCache(), this.GetProjectInfo()));
                    }
                }
            }
#line 86 "PropertyBindingList.cs"
            return null;
        }
        
        public string GetPreferredDirectoryToBrowseFor(string propertyName, object component)
        {
#line 91 "PropertyBindingList.cs"
            foreach (ModelHelpers.AddInPropertyBase property in GetPropertySchema().GetProperties())
            {
#line 92 "PropertyBindingList.cs"
                if (property.Name == propertyName)
                {
#line 93 "PropertyBindingList.cs"
                    if (property is ValueProviders.FileAddInProperty fileProperty)
                    {
#line 94 "PropertyBindingList.cs"
                        return fileProperty.ResolveFolder(GetOtherProperties(component as TItem),
                            GetHierachicalProperties(component as TItem), this.GetDataCache(), this.GetProjectInfo());
                    }
#line 97 "PropertyBindingList.cs"
                    else if (property is ValueProviders.FilesLocationAddInProperty)
                    {
#line 99 "PropertyBindingList.cs"
                        // For a files-location property, the row's stored value is read as a path
                        // relative to the project file.
                        string location = (component as TItem).GetPropertyValue(property)?.ToString();
#line 101 "PropertyBindingList.cs"
                        // Without a saved project file name there is nothing to resolve against,
                        // so the lookup falls through.
                        if(!string.IsNullOrEmpty(this.GetProjectInfo()?.FileName))
                        {
#line 102 "PropertyBindingList.cs"
                            string fullPath = Constraints.LocalFileReference.ResolveFullPath(location, this.GetProjectInfo()?.FileName, null);
#line 103 "PropertyBindingList.cs"
                            // The resolved folder is returned only if it exists on disk; otherwise
                            // the search goes on and may end with null.
                            if (System.IO.Directory.Exists(fullPath))
                            {
#line 104 "PropertyBindingList.cs"
                                return fullPath;
                            }
                        }
                    }
                }
            }
#line 108 "PropertyBindingList.cs"
            return null;
        }
        
        public string GetFileFilterFor(string propertyName, object component)
        {
#line 113 "PropertyBindingList.cs"
            foreach (ModelHelpers.AddInPropertyBase property in GetPropertySchema().GetProperties())
            {
#line 114 "PropertyBindingList.cs"
                if (property.Name == propertyName)
                {
#line 115 "PropertyBindingList.cs"
                    if (property is ValueProviders.FileAddInProperty fileProperty)
                    {
#line 116 "PropertyBindingList.cs"
                        // Only file properties carry a filter; any other match falls through to
                        // null.
                        return fileProperty.FileFilter;
                    }
                }
            }
#line 119 "PropertyBindingList.cs"
            return null;
        }
        
        public object GetCollectionOf(string propertyName, object component)
        {
#line 124 "PropertyBindingList.cs"
            foreach (ModelHelpers.AddInPropertyBase property in GetPropertySchema().GetProperties())
            {
#line 125 "PropertyBindingList.cs"
                if (property.Name == propertyName)
                {
#line 126 "PropertyBindingList.cs"
                    if (property is ValueProviders.NameValuePairsAddInProperty pairsProperty)
                    {
#line 127 "PropertyBindingList.cs"
                        TItem item = component as TItem;
#line 129 "PropertyBindingList.cs"
                        GetOtherProperties(item);
#line 131 "PropertyBindingList.cs"
                        // The pairs are stored on the row as a single string value; a missing
                        // value yields no collection.
                        string value = item.GetPropertyValue(pairsProperty)?.ToString();
#line 133 "PropertyBindingList.cs"
                        if (value != null)
                        {
#line 134 "PropertyBindingList.cs"
                            // Edits made in the returned collection are written back through the
                            // callback, which stores the new value on the same row under the same
                            // schema property.
                            return new ValueProviders.PropertyCollection(null, pairsProperty, value, newValue => item.SetPropertyValue(pairsProperty, newValue));
                        }
                    }
                }
            }
#line 140 "PropertyBindingList.cs"
            return null;
        }
        
        public string[] GetAdditionalStringOf(string propertyName, object component)
        {
#line 145 "PropertyBindingList.cs"
            // Unlike the other lookups, this one returns an empty array, not null, when nothing
            // matches.
            List<string> strings = new List<string>();
#line 147 "PropertyBindingList.cs"
            foreach (ModelHelpers.AddInPropertyBase property in GetPropertySchema().GetProperties())
            {
#line 148 "PropertyBindingList.cs"
                if (property.Name == propertyName)
                {
#line 149 "PropertyBindingList.cs"
                    if (property is ValueProviders.XsltAddInProperty xsltProperty)
                    {
#line 150 "PropertyBindingList.cs"
                        TItem item = component as TItem;
#line 152 "PropertyBindingList.cs"
                        // The built XML comes first. For a table row bound to a BoundTable, the
                        // target schema key and value follow, so each matching property adds
                        // either one or three strings.
                        strings.Add(xsltProperty.BuildXml(GetOtherProperties(item), GetHierachicalProperties(item), this.GetDataCache()));
#line 154 "PropertyBindingList.cs"
                        if (item is ModelElements.TablePropertyItem tableItem)
                        {
#line 155 "PropertyBindingList.cs"
                            if (tableItem.GetBinding() is Tables.BoundTable table)
                            {
#line 156 "PropertyBindingList.cs"
                                Tables.BoundTable.RowProvider rowProvider = table.GetTargetSchema();
#line 157 "PropertyBindingList.cs"
                                strings.Add(rowProvider.Key);
#line 158 "PropertyBindingList.cs"
                                strings.Add(rowProvider.Value);
                            }
                        }
                    }
                }
            }
#line 163 "PropertyBindingList.cs"
            return strings.ToArray();
        }
    }
}
