namespace Bindings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using AllocationModel;
    using Properties2;
    using Tables;

    /// <summary>
    /// One row of property values: an instance for each definition of its group, owned by an
    /// object instance or by a row of a repeat group.
    /// </summary>
    internal class TableRow : GalteZa.IProperties, GalteZa.IRow, GalteZa.IPropertyReaders, PropertyGrid2.IGridObject
    {
        /// <summary>
        /// Visitor over the instances of a row; a struct visitor avoids a delegate per call.
        /// </summary>
        public interface IPropertyVisitor
        {
            void Visit(PropertyInstance property);
        }

        /// <summary>
        /// Why values are being applied to a row.
        /// </summary>
        public enum ContextReason
        {
            Default = 0,
            Dqb = 1,
        }

        private readonly ContextFlags definitions;
        private readonly ObjectInstance owner;
        private readonly RepeatGroup parentGroup;
        private readonly List<PropertyInstance> instances = new List<PropertyInstance>();
        private int rowIndex;
        private bool initialized;

        public TableRow(ContextFlags definitions, ObjectInstance owner, RepeatGroup parentGroup, int rowIndex)
        {
            this.definitions = definitions;
            this.owner = owner;
            this.parentGroup = parentGroup;
            this.rowIndex = rowIndex;
            EnsurePropertiesInitialized();
        }

        #region Shape
        /// <summary>
        /// The definitions the instances of this row were built from.
        /// </summary>
        public ContextFlags Accessor => definitions;

        /// <summary>
        /// The object or step that owns the row: the object instance whose values this row holds.
        /// </summary>
        public ObjectInstance Parent => owner;

        /// <summary>
        /// The repeat group the row belongs to; null for an object's own row.
        /// </summary>
        public RepeatGroup ParentGroup => parentGroup;

        /// <summary>
        /// Position of the row in its group; the group's list keeps it current.
        /// </summary>
        public int RowIndex
        {
            get { return rowIndex; }
            set { rowIndex = value; }
        }

        public object ViewModel => parentGroup?.ViewModel;

        /// <summary>
        /// The object that shows the row; for a table's rows, the table's view model.
        /// </summary>
        public object View => parentGroup?.ViewModel ?? owner;

        public int Count => instances.Count;

        public PropertyInstance this[int index] => instances[index];

        /// <summary>
        /// The unit type chosen in this row by <paramref name="unitTypeProperty"/> (the column
        /// whose value names a unit type) for <paramref name="property"/>; false when the row has
        /// no such value or it does not name a unit type (for example a reference to a parent
        /// property, known only at run time).
        /// </summary>
        public bool TryGetUnitType(ModelElements.NumericProperty property, Properties2.PropertyDefinition unitTypeProperty, out Dorvetec.DorvetecEnums.UnitType result)
        {
            result = default(Dorvetec.DorvetecEnums.UnitType);
            PropertyInstance value = unitTypeProperty == null ? null : FindProperty(unitTypeProperty.Name, true);
            string text = value?.StringValue?.Trim();
            if (string.IsNullOrEmpty(text))
                return false;
            const string prefix = "UnitType.";
            if (text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                text = text.Substring(prefix.Length);
            return Enum.TryParse(text, true, out result) && Enum.IsDefined(typeof(Dorvetec.DorvetecEnums.UnitType), result);
        }

        /// <summary>A copy of the row's values in column order (safe to enumerate while the row changes).</summary>
        public List<PropertyInstance> GetPropertyInstances() => new List<PropertyInstance>(instances);

        public IEnumerable<PropertyInstance> GetInstances() => instances;

        public IEnumerable<PropertyInstance> VisibleProperties() => instances.Where(instance => instance.GetDefinition().IsVisibleIn(definitions));

        /// <summary>
        /// Builds an instance for every definition that has none yet, keeping the order of the
        /// definitions.
        /// </summary>
        public void EnsurePropertiesInitialized()
        {
            if (definitions == null)
                return;
            for (int i = 0; i < definitions.Count; i++)
            {
                if (i < instances.Count && instances[i].GetDefinition() == definitions[i])
                    continue;
                var instance = definitions[i].CreateInstance(this);
                instances.Insert(i, instance);
                instance.CompileInitialValue();
            }
            if (instances.Count > definitions.Count)
                instances.RemoveRange(definitions.Count, instances.Count - definitions.Count);
            initialized = true;
        }

        public bool IsInitialized => initialized;

        private bool attached;

        /// <summary>
        /// True while the row is part of its group's list.
        /// </summary>
        public bool IsAttached => attached;

        /// <summary>
        /// The row was put into its group's list: its values are made complete.
        /// </summary>
        public void Attach()
        {
            EnsurePropertiesInitialized();
            attached = true;
        }

        /// <summary>
        /// The row was taken out of its group's list.
        /// </summary>
        public void Detach()
        {
            attached = false;
        }

        public void Add(PropertyInstance instance) => instances.Add(instance);

        public void Insert(int index, PropertyInstance instance) => instances.Insert(index, instance);

        public void RemoveAt(int index) => instances.RemoveAt(index);

        /// <summary>
        /// Hands an initial-value row to each value of this row; the value the (prefixed) name
        /// belongs to takes it.
        /// </summary>
        public void ApplyInitialPropertyValue(Properties2.PropertyRow row, string prefix, ContextReason reason)
        {
            EnsurePropertiesInitialized();
            foreach (var instance in instances)
                instance.ApplyInitialPropertyValue(row, prefix, reason);
        }

        /// <summary>
        /// Compiles every value again, after the row's owner joined or was renamed in its model.
        /// </summary>
        public void CompileAll()
        {
            foreach (var instance in instances)
                instance.CompileInitialValue();
        }

        /// <summary>
        /// True when some value refers to things only known during a run.
        /// </summary>
        public bool HasDynamicReferences() => instances.Exists(instance => instance.HasDynamicReferences);

        public void Refresh()
        {
            EnsurePropertiesInitialized();
            foreach (var instance in instances)
                instance.UpdateForNewPropertyDefinition();
        }
        #endregion

        #region API
        GalteZa.IProperties GalteZa.IRow.Properties => this;

        /// <summary>Add-in readers of this row's values: the property of that name (case-insensitive), or null.</summary>
        GalteZa.IPropertyReader GalteZa.IPropertyReaders.GetProperty(string name) => FindProperty(name, true);

        GalteZa.IProperty GalteZa.IDorvetecCollection<GalteZa.IProperty>.this[int index] => instances[index];

        GalteZa.IProperty GalteZa.INamedDorvetecCollection<GalteZa.IProperty>.this[string name] => FindProperty(name, true);

        IEnumerator<GalteZa.IProperty> IEnumerable<GalteZa.IProperty>.GetEnumerator() => instances.Cast<GalteZa.IProperty>().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => instances.GetEnumerator();
        #endregion

        #region Grid
        /// <summary>
        /// A row of a repeat group shows as the repeating property; an object's own row as the
        /// object.
        /// </summary>
        public string GetGridObjectClassName()
        {
            if (parentGroup != null)
                return parentGroup.DisplayName;
            return (owner as PropertyGrid2.IGridObject)?.GetGridObjectClassName() ?? string.Empty;
        }

        public string GetGridObjectDescription()
        {
            if (parentGroup != null)
                return parentGroup.Description;
            return (owner as PropertyGrid2.IGridObject)?.GetGridObjectDescription() ?? string.Empty;
        }

        public string GetGridObjectInstanceName()
        {
            if (parentGroup != null)
                return parentGroup.Name + "[" + (rowIndex + 1) + "]";
            return (owner as PropertyGrid2.IGridObject)?.GetGridObjectInstanceName() ?? string.Empty;
        }

        /// <summary>
        /// One grid row for each visible value of the row, under its category; a sub-property
        /// (which has no category) goes under its parent property's row.
        /// </summary>
        public PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList items, ObjectDefinition definition)
        {
            foreach (var instance in VisibleProperties())
            {
                var item = instance.GetGridItemProperties(definitions);
                if (item == null)
                    continue;
                var parentProperty = instance.GetDefinition().ParentProperty;
                item.SetParent(parentProperty != null ? items.Find(parent => parent.Name == parentProperty.Name) : items.FindOrAdd(item.SourceKey()));
                items.Add(item);
            }
            return items;
        }
        #endregion

        #region Finding
        public PropertyInstance Find(Predicate<PropertyInstance> match, FactoryFlag flag)
        {
            foreach (var instance in instances)
            {
                if (match(instance))
                    return instance;
            }
            if (flag == FactoryFlag.Flag1)
            {
                foreach (var group in instances.OfType<RepeatGroup>())
                {
                    foreach (var row in group.Rows)
                    {
                        var found = row.Find(match, flag);
                        if (found != null)
                            return found;
                    }
                }
            }
            return null;
        }

        public PropertyInstance FindProperty(string name, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return Find(instance => string.Equals(instance.Name, name, comparison), FactoryFlag.Flag0);
        }

        public PropertyInstance FindItem(string name, FactoryFlag flag, Func<PropertyInstance, bool> filter)
        {
            return Find(instance => string.Equals(instance.Name, name, StringComparison.OrdinalIgnoreCase) && (filter == null || filter(instance)), flag);
        }

        /// <summary>
        /// The text of the named property, or null when the row has no such property.
        /// </summary>
        public string GetStringValue(string name) => FindProperty(name, true)?.StringValue;

        /// <summary>
        /// Sets the text of the named property (case-insensitive); a name the row doesn't hold is
        /// ignored.
        /// </summary>
        public void Set(string name, string value)
        {
            var instance = FindProperty(name, true);
            if (instance != null)
                instance.StringValue = value;
        }

        public void VisitProperties<TVisitor>(TVisitor visitor) where TVisitor : IPropertyVisitor
        {
            foreach (var instance in instances)
                visitor.Visit(instance);
        }
        #endregion

        #region Copying
        /// <summary>
        /// Copies the values of another row built from the same definitions.
        /// </summary>
        public void CopyValuesFrom(TableRow source)
        {
            int count = Math.Min(instances.Count, source.instances.Count);
            for (int i = 0; i < count; i++)
                instances[i].CopyFrom(source.instances[i]);
        }

        /// <summary>
        /// Copies the values of this row into <paramref name="target"/>, a row of another
        /// definition taking this row's place (a copy of the object changed to another type). The
        /// first <paramref name="sharedCount"/> instances are those of the definitions' common
        /// ancestor and stand at the same positions in both rows (-1: the whole row, as for rows
        /// of one definition); with <paramref name="matchRestByName"/> the instances after them
        /// go to the target's instance of the same name. <paramref name="filter"/> (this row's
        /// instance, the target's instance), when given, decides for each pair whether the value
        /// is copied.
        /// </summary>
        public void CopyValuesTo(TableRow target, int sharedCount, bool matchRestByName, Func<PropertyInstance, PropertyInstance, bool> filter)
        {
            if (target == null || ReferenceEquals(target, this))
                return;
            int shared = sharedCount < 0 ? instances.Count : Math.Min(sharedCount, instances.Count);
            for (int i = 0; i < instances.Count; i++)
            {
                PropertyInstance source = instances[i];
                PropertyInstance destination = null;
                if (i < shared)
                {
                    if (i < target.instances.Count && string.Equals(target.instances[i].Name, source.Name, StringComparison.OrdinalIgnoreCase))
                        destination = target.instances[i];
                }
                else if (matchRestByName)
                {
                    destination = target.FindProperty(source.Name, true);
                }
                if (destination == null || (filter != null && !filter(source, destination)))
                    continue;
                destination.CopyFrom(source);
            }
        }
        #endregion

        #region Values and errors
        /// <summary>
        /// Raised after a value of the row changed: the instance, whether it has an error, and
        /// whether the change was made automatically.
        /// </summary>
        public event Action<PropertyInstance, bool, bool> ValueChanged;

        /// <summary>
        /// A value of the row changed; when notify is set, listeners are told. When the value has
        /// an error, or the row's group shows that its rows have one, the group's error is taken
        /// again from its rows and the group's own row is told (a table's group is left out, as
        /// its row list leaves it out).
        /// </summary>
        public void NotifyValueChanged(PropertyInstance instance, bool hasError, object state, PropertyInstance.PropertyKindHelper kind, bool notify)
        {
            if (parentGroup != null && parentGroup.Owner is not TableViewModel && (hasError || parentGroup.ErrorText == Localization.ResourceStrings.ErrorRepeatGroupContainsErrors()))
            {
                parentGroup.SetError(parentGroup.GetRowsError());
                parentGroup.OwningRow?.NotifyValueChanged(parentGroup, !string.IsNullOrEmpty(parentGroup.ErrorText), state, kind, notify);
            }
            if (notify)
                ValueChanged?.Invoke(instance, hasError, kind.IsAutomatic);
        }

        public string GetError(PropertyInstance instance) => string.IsNullOrEmpty(instance?.ErrorText) ? null : instance.ErrorText;

        /// <summary>
        /// True when a value of the row has an error.
        /// </summary>
        public bool HasErrors() => instances.Exists(instance => !string.IsNullOrEmpty(instance.ErrorText));

        public bool IsAReferenceProperty(string name) => FindProperty(name, true)?.GetCandidatePropertyReferences() != null;

        public string[] ReferencePropertyChoicesFor(string name) => FindProperty(name, true)?.GetListValues();

        public string GetReferenceStringValueFor(string name) => GetStringValue(name);

        public bool IsAMultilineProperty(string name) => (FindProperty(name, true)?.StringValue ?? string.Empty).Contains("\n");

        public string GetDefaultValueFor(string name) => FindProperty(name, true)?.DefaultString;
        #endregion

        #region Xml
        public void WriteXml(XmlWriter writer, Xml.ItemsDocumentWriter documentWriter)
        {
            writer.WriteStartElement("Properties");
            foreach (var instance in instances)
            {
                if (instance.ShouldWriteOutToXMLUnder(definitions, documentWriter))
                    instance.WriteToXml(writer, documentWriter, null);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the values written by WriteXml; returns false when the reader does not stand on a
        /// Properties element.
        /// </summary>
        public bool ReadXml(XmlReader reader, Xml.XmlReadContext readContext)
        {
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "Properties")
                return false;
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return true;
            }
            reader.Read();
            while (reader.NodeType != XmlNodeType.EndElement && !reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    var instance = FindProperty(reader.GetAttribute("Name") ?? string.Empty, true);
                    if (instance != null)
                        instance.ReadFromXml(reader, readContext);
                    else
                        reader.Skip();
                }
                else
                {
                    reader.Read();
                }
            }
            reader.ReadEndElement();
            return true;
        }
        #endregion
    }
}
