using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using AllocationModel;
using Bindings;
using DataTable2;
using Dorvetec;
using Expressions2;
using PropertyGrid;
using PropertyGrid2;
using Xml;
using BoundTable = Tables.BoundTable;

namespace Properties2
{
    /// <summary>
    /// Definition of one property of an object definition: its name, texts, default value, switch
    /// (conditional visibility) and the factory for the instances that hold the values per row.
    /// </summary>
    internal class PropertyDefinition : IGridObject, IOwnedByBag, IAutoCompleteProvider, GalteZa.IPropertyDefinition, GalteZa.ITableColumn
    {
        /// <summary>
        /// Describes a replacement of a definition in its group: the value each row held for the
        /// old definition, so the new one can take it over. A null map means values start anew.
        /// </summary>
        public sealed class PropertyChangeKind
        {
            public PropertyChangeKind(Dictionary<TableRow, PropertyGrid.IStringValueSource> instancesAndRows)
            {
                InstancesAndRows = instancesAndRows;
            }

            public Dictionary<TableRow, PropertyGrid.IStringValueSource> InstancesAndRows { get; }

            public bool KeepsValues => InstancesAndRows != null && InstancesAndRows.Count > 0;
        }

        private string name;
        private string displayName;
        private string description = string.Empty;
        private string categoryName;
        protected string defaultString = string.Empty;
        protected Dorvetec.DataFormat dataFormat;
        private bool requiredValue = true;
        private bool? localVisible;
        private PropertyDefinition switchProperty;
        private readonly List<double> switchValues = new List<double>();
        private PropertyDefinition parentProperty;
        private ContextFlags group;
        private int index = -1;

        /// <summary>
        /// A plain text property; derived definitions give other kinds of values.
        /// </summary>
        public PropertyDefinition(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Builds the instance that holds this property's value in the given row; a plain
        /// property holds its text.
        /// </summary>
        public virtual PropertyInstance CreateInstance(TableRow row)
        {
            return new PropertyInstance(this, row);
        }

        #region Naming and texts
        public virtual string Name
        {
            get { return name; }
            set
            {
                if (name == value)
                    return;
                var oldName = name;
                name = value;
                Changed("Name", oldName);
                ChangeNotifier?.NotifyPropertyDefinitionRenamed(this, oldName);
            }
        }

        /// <summary>
        /// Display name; when none was given the name itself is shown.
        /// </summary>
        public string DisplayName
        {
            get { return string.IsNullOrEmpty(displayName) ? name : displayName; }
            set
            {
                if (displayName == value)
                    return;
                displayName = value;
                Changed("DisplayName", null);
                ChangeNotifier?.NotifyPropertyDefinitionDisplayNameChanged(this);
            }
        }

        public virtual string FormattedDisplayName => DisplayName;

        public string Description
        {
            get { return description; }
            set
            {
                description = value ?? string.Empty;
                Changed("Description", null);
            }
        }

        /// <summary>
        /// Display category; null until one is given.
        /// </summary>
        public string CategoryName
        {
            get { return categoryName; }
            set
            {
                categoryName = value;
                Changed("CategoryName", null);
            }
        }

        public virtual string GetDisplayName(ContextFlags context) => FormattedDisplayName;

        public virtual string GetDescription(ContextFlags context, bool forToolTip) => Description;

        public virtual string GetCategory(ContextFlags context) => CategoryName ?? string.Empty;

        public virtual string XmlTypeName => ((Dorvetec.Containers.PropertyDefinitionNameAttribute)Attribute.GetCustomAttribute(GetType(), typeof(Dorvetec.Containers.PropertyDefinitionNameAttribute), false))?.Name ?? GetType().Name;

        public override string ToString() => Name;
        #endregion

        #region Default value
        public string DefaultString
        {
            get { return defaultString; }
            set
            {
                if (defaultString == value)
                    return;
                var oldDefault = defaultString;
                defaultString = value;
                Changed("DefaultString", oldDefault);
                if (group != null)
                    ChangeNotifier?.NotifyPropertyDefaultChanged(group, this, oldDefault, value);
            }
        }

        public string GetDefaultString() => DefaultString;

        /// <summary>
        /// The default text shown for the property in a group's context (like GetCategory and
        /// GetDisplayName): the definition's own default unless a subclass gives one per context.
        /// </summary>
        public virtual string GetDefaultString(ContextFlags context) => DefaultString;


        public Dorvetec.DataFormat GetDataFormat() => dataFormat;

        /// <summary>
        /// How the value is shown and edited (for example as a list of choices).
        /// </summary>
        public Dorvetec.DataFormat DataFormat
        {
            get { return dataFormat; }
            set
            {
                dataFormat = value;
                Changed("DataFormat", null);
            }
        }

        /// <summary>
        /// Text that stands for "no value" in the list of choices (such as "None"); null when the
        /// property offers no such choice.
        /// </summary>
        public string NullString { get; set; }

        public virtual string TransformDefaultValueForSave(string defaultValue) => defaultValue;

        public virtual string TransformLoadedDefaultValue(string loaded, XmlReadContext readContext) => loaded;

        internal virtual string ToKeyValue(string value) => value;

        internal virtual string GetPropertyValueFixup(XmlReadContext context, string value) => value;

        /// <summary>
        /// Puts the default of the given context into the instance and returns what is needed to
        /// undo it with RestoreDefaultValue.
        /// </summary>
        public virtual object LoadDefaultValueFrom(PropertyInstance instance, ContextFlags context)
        {
            var previous = instance.StringValue;
            instance.StringValue = DefaultString;
            return Tuple.Create(instance, previous);
        }

        public virtual object RestoreDefaultValue(object restoreHandle)
        {
            if (restoreHandle is Tuple<PropertyInstance, string> saved)
            {
                var current = saved.Item1.StringValue;
                saved.Item1.StringValue = saved.Item2;
                return Tuple.Create(saved.Item1, current);
            }
            return null;
        }

        /// <summary>
        /// The defaults of this property changed (for example its default rows); the owner is told.
        /// </summary>
        public void NotifyDefaultsChanged()
        {
            Changed("DefaultValues", null);
            if (group != null)
                ChangeNotifier?.NotifyPropertyDefaultChanged(group, this, defaultString, defaultString);
        }

        private bool locked;

        /// <summary>
        /// A locked property is shown but can't be edited in the grid.
        /// </summary>
        public bool IsLocked() => locked;

        public void SetLocked(bool value)
        {
            locked = value;
            Changed("Locked", null);
        }

        private bool iconVisible;

        /// <summary>
        /// Whether the grid shows the property's icon beside its value (step properties whose
        /// value is commonly an expression or a switch turn it on).
        /// </summary>
        public bool IsIconVisible() => iconVisible;

        public void SetIconVisible(bool value)
        {
            iconVisible = value;
            Changed("IconVisible", null);
        }

        private bool supportsExpansion = true;

        /// <summary>
        /// Whether the value of this property may be expanded (shown as an expandable node with
        /// sub-values) in the grid; process argument/return value rows turn it off.
        /// </summary>
        public bool SupportsExpansion() => supportsExpansion;

        public void SetSupportsExpansion(bool value)
        {
            supportsExpansion = value;
            Changed("SupportsExpansion", null);
        }

        public bool RequiredValue
        {
            get { return requiredValue; }
            set { requiredValue = value; }
        }
        #endregion

        #region API
        bool GalteZa.IPropertyDefinition.Required
        {
            get { return RequiredValue; }
            set { RequiredValue = value; }
        }

        /// <summary>
        /// The switch property by name; a name not found in this property's group clears it.
        /// </summary>
        string GalteZa.IPropertyDefinition.SwitchPropertyName
        {
            get { return switchProperty?.Name; }
            set { SwitchProperty = string.IsNullOrEmpty(value) ? null : group?.FindProperty(value, AllocationModel.FactoryFlag.Flag0); }
        }

        void GalteZa.IPropertyDefinition.SetDefaultString(GalteZa.IPropertyDefinitions propertyDefinitions, string value)
        {
            DefaultString = value;
        }
        #endregion

        #region Switch and visibility
        /// <summary>
        /// Property whose value decides whether this one is shown; see SetSwitchValue.
        /// </summary>
        public PropertyDefinition SwitchProperty
        {
            get { return switchProperty; }
            set
            {
                switchProperty = value;
                Changed("SwitchProperty", null);
            }
        }

        public virtual bool CanBeReferencedAsSwitchProperty => false;

        /// <summary>
        /// How the switch property's value is compared with the switch values.
        /// </summary>
        public Dorvetec.DorvetecEnums.SwitchNumericConditions SwitchNumericCondition { get; set; }

        /// <summary>
        /// Adds a value of the switch property for which this property is shown.
        /// </summary>
        public void SetSwitchValue(double value)
        {
            if (!switchValues.Contains(value))
                switchValues.Add(value);
        }

        public void SetSwitchValue(bool value) => SetSwitchValue(value ? 1.0 : 0.0);

        public IList<double> GetSwitchValues() => switchValues.AsReadOnly();

        private readonly List<string> switchNames = new List<string>();

        /// <summary>
        /// Text of the switch property's value for which this property is shown, for switches
        /// whose value is a name (such as an enum member) rather than a number.
        /// </summary>
        public string SwitchValue
        {
            get { return switchNames.Count > 0 ? switchNames[0] : null; }
            set
            {
                switchNames.Clear();
                if (value != null)
                    switchNames.Add(value);
            }
        }

        /// <summary>
        /// Several switch value names separated by commas.
        /// </summary>
        public string SwitchValues
        {
            get { return string.Join(",", switchNames); }
            set
            {
                switchNames.Clear();
                if (!string.IsNullOrEmpty(value))
                {
                    foreach (var name in value.Split(','))
                    {
                        if (name.Trim().Length > 0)
                            switchNames.Add(name.Trim());
                    }
                }
            }
        }

        /// <summary>
        /// True when there is no switch, or the switch property's current value meets the
        /// condition against the switch values.
        /// </summary>
        public bool IsSwitchSatisfied(double switchValue)
        {
            if (switchProperty == null)
                return true;
            var first = switchValues.Count > 0 ? switchValues[0] : 0.0;
            switch (SwitchNumericCondition)
            {
                case Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal:
                    return switchValues.Count == 0 || switchValues.Contains(switchValue);
                case Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual:
                    return !switchValues.Contains(switchValue);
                case Dorvetec.DorvetecEnums.SwitchNumericConditions.LessThan:
                    return switchValue < first;
                case Dorvetec.DorvetecEnums.SwitchNumericConditions.GreaterThan:
                    return switchValue > first;
                case Dorvetec.DorvetecEnums.SwitchNumericConditions.NumericValueIsInList:
                    return switchValues.Contains(switchValue);
                case Dorvetec.DorvetecEnums.SwitchNumericConditions.NumericValueIsNotInList:
                    return !switchValues.Contains(switchValue);
                case Dorvetec.DorvetecEnums.SwitchNumericConditions.AnyNonZero:
                    return switchValue != 0.0;
                case Dorvetec.DorvetecEnums.SwitchNumericConditions.False:
                    return switchValue == 0.0;
                default:
                    return true;
            }
        }

        /// <summary>
        /// For a switch compared by name: true when the switch property's text is one of the
        /// switch value names.
        /// </summary>
        public bool IsSwitchSatisfied(string switchText)
        {
            if (switchProperty == null || switchNames.Count == 0)
                return true;
            bool equal = switchNames.Exists(name => string.Equals(switchText, name, StringComparison.OrdinalIgnoreCase));
            return SwitchNumericCondition == Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual ? !equal : equal;
        }

        public void SetLocalVisible(bool? visible, ContextFlags context)
        {
            localVisible = visible;
            Changed("Visible", null);
        }

        public bool? GetVisiblitySetting(ContextFlags context) => localVisible;

        public bool IsVisibleIn(ContextFlags context) => localVisible ?? true;

        public bool Visible => localVisible ?? true;

        /// <summary>
        /// Property whose value decides whether this one needs a value.
        /// </summary>
        public PropertyDefinition RequiredProperty { get; set; }

        private readonly List<double> requiredPropertyValues = new List<double>();

        /// <summary>
        /// Value of <see cref="RequiredProperty"/> for which this property needs a value (compared
        /// with the switch's numeric condition); replaces any earlier value.
        /// </summary>
        public void SetRequiredPropertyValue(double value)
        {
            requiredPropertyValues.Clear();
            requiredPropertyValues.Add(value);
            Changed("RequiredPropertyValue", null);
        }

        public IList<double> GetRequiredPropertyValues() => requiredPropertyValues.AsReadOnly();

        /// <summary>
        /// Property whose changes make this one's choices or value change.
        /// </summary>
        public PropertyDefinition DependsOnProperty { get; set; }

        public virtual bool CanDisplayInPropertyGrid => true;

        private string parentName;

        /// <summary>
        /// Name of the repeating property this definition is a field of (null at top level); the
        /// repeating property pushes its new name to its fields when it is renamed.
        /// </summary>
        public string ParentName => parentName;

        public void SetParentName(string value)
        {
            parentName = value;
            Changed("ParentName", null);
        }

        /// <summary>
        /// Adds (or sets) the exported value of one field of a repeating property row:
        /// the row is named "<paramref name="prefix"/>.<paramref name="fieldName"/>", e.g.
        /// "Orders[1].Quantity".
        /// </summary>
        public static void ExportValue(PropertyRowCollection rows, string prefix, string fieldName, string value)
        {
            rows?.SetValueByName(string.IsNullOrEmpty(fieldName) ? prefix : prefix + "." + fieldName, value);
        }

        public PropertyDefinition ParentProperty
        {
            get { return parentProperty; }
            set { parentProperty = value; }
        }
        #endregion

        #region Group membership
        public ContextFlags Group => group;

        internal void SetGroup(ContextFlags owner, int position)
        {
            group = owner;
            index = position;
        }

        internal void SetIndex(int position) => index = position;

        /// <summary>
        /// Position of this definition in its group; it is also the index of its instance in each
        /// row built from the group.
        /// </summary>
        public int PropertyIndex => index;

        /// <summary>
        /// The group this definition belongs to, where its own defaults apply.
        /// </summary>
        public ContextFlags ParentGroup => group;

        public ContextFlags OwnerDefinitions => group;

        /// <summary>
        /// A field of a repeating property: its group belongs to the repeating property, so its
        /// values live in the rows of the repeat group, it is not registered by name with the
        /// owning definition and it is no column of the owner's own property lists.
        /// </summary>
        public bool IsRepeatGroupField() => group?.ParentProperty != null;

        protected ContextFlags DefaultContext => group;

        /// <summary>
        /// The model definition whose group holds this property, or whose table has it as a
        /// column; null for step and element definitions.
        /// </summary>
        protected Storage.ObjectDefinition OwningModel => group?.Owner as Storage.ObjectDefinition ?? Table?.Parent;

        /// <summary>
        /// Services of the definition that holds this property; null before it joins a group.
        /// </summary>
        public Constraints.ServiceContainer Services => group?.Owner?.Context;

        /// <summary>
        /// Key of this property's nodes in the groups of derived definitions.
        /// </summary>
        protected PropertyDefinition propertyKey => this;

        /// <summary>
        /// The node of the property in the group, or null when the group has no settings for it.
        /// </summary>
        protected ModelElements.PropertyBagNode FindPropertyNode(PropertyDefinition key, ContextFlags context) => context?.FindNode(key);

        /// <summary>
        /// The node of the group's property at index, made on first use; null without a group or
        /// for an index outside it.
        /// </summary>
        protected ModelElements.PropertyBagNode GetPropertyNode(int propertyIndex, ContextFlags context)
        {
            if (context == null || propertyIndex < 0 || propertyIndex >= context.Count)
                return null;
            return context.GetOrCreateNode(context[propertyIndex]);
        }

        protected ModelElements.PropertyBagNode FindPropertyBagNode(int propertyIndex, ContextFlags context)
        {
            if (context == null || propertyIndex < 0 || propertyIndex >= context.Count)
                return null;
            return context.FindNode(context[propertyIndex]);
        }

        /// <summary>
        /// The definition that gets told of changes to this property.
        /// </summary>
        protected ObjectDefinition ChangeNotifier => group?.Owner;

        public bool IsOwnedBy(ObjectDefinition definition) => group != null && group.Owner == definition;

        /// <summary>
        /// Declared by the user's own work (a model of the project or a table) rather than by a
        /// built-in library object class; global definitions have no declaring owner.
        /// </summary>
        public bool IsLocallyDefined()
        {
            ObjectDefinition owner = group?.Owner;
            if (owner == null)
                return false;
            return owner is Storage.ObjectDefinition || !(owner is Hosting.ElementDefinition);
        }

        /// <summary>
        /// A property of a table's columns rather than of an object.
        /// </summary>
        public bool IsTableColumn() => Table != null;

        public Tables.TableDefinition Table => group?.Owner as Tables.TableDefinition;

        /// <summary>
        /// The bound table whose column this is; null for a property of an object.
        /// </summary>
        public Tables.BoundTable OwnerTable => Table?.DataSource?.GetOutputTable();

        /// <summary>
        /// A key column of its table: rows are looked up by its value (BoundTable.GetRowByKey),
        /// so its values are written in a culture-independent form.
        /// </summary>
        public bool IsKeyColumn() => OwnerTable?.GetModel().IsKeyProperty(this) == true;

        public int ColumnIndex => index;

        public bool IsGlobal() => group == null || group.Owner == null;

        protected void Changed(string propertyName, object oldValue)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Types and values
        public virtual Type NativeObjectType => typeof(string);

        public virtual TypeConverter NativeObjectTypeConverter => null;

        public virtual Type PropertyType => GetType();

        internal virtual IValueLookup ValueProvider => null;

        /// <summary>
        /// The values the property's list offers in <paramref name="definition"/> (the model whose
        /// elements, tables or lists may be named); empty when the property has no value list.
        /// </summary>
        public string[] GetValues(Storage.ObjectDefinition definition) => ValueProvider?.GetValuesUnder(definition) ?? new string[0];

        public virtual Operand? ExpressionScope => null;

        private bool canReferenceInputParameter = true;

        /// <summary>
        /// Whether the value may name a property of the parent object (an input parameter)
        /// instead of giving a value; on unless turned off with
        /// <see cref="SetCanReferenceInputParameter"/>.
        /// </summary>
        public virtual bool CanReferenceInputParameter => canReferenceInputParameter;

        public void SetCanReferenceInputParameter(bool value)
        {
            canReferenceInputParameter = value;
            Changed("CanReferenceInputParameter", null);
        }

        public virtual bool DataFormatListSearchIsCaseSensitive => false;

        public virtual ListType? TableColumnListType => null;

        public virtual bool FormatDisplayNameWithUnits => false;

        public virtual int IconIndex => -1;

        public virtual Hosting.ElementDefinition ElementReferenceValueType => null;

        /// <summary>
        /// Which processes a process-name value list offers: None lists every public process,
        /// Default only the user-executable ones, PassAway none of them.
        /// </summary>
        public Dorvetec.DorvetecEnums.PropertyValueListFilterType ValueListFilterType { get; set; }

        public virtual bool ElementReferenceValueIsIndexed => false;

        public virtual bool ElementReferenceValueIsAnyElement => false;

        public virtual bool IsSamePropertyType(PropertyDefinition other) => other != null && other.GetType() == GetType();

        public virtual bool QualifyAsValidReference(PropertyDefinition other) => IsSamePropertyType(other);

        /// <summary>
        /// Takes the value of an instance as this definition's default.
        /// </summary>
        public virtual void CopyFrom(PropertyInstance other)
        {
            if (other != null)
                DefaultString = other.StringValue;
        }

        public virtual void CopyFrom(PropertyDefinition other)
        {
            displayName = other.displayName;
            description = other.description;
            categoryName = other.categoryName;
            defaultString = other.defaultString;
            requiredValue = other.requiredValue;
            localVisible = other.localVisible;
        }
        #endregion

        #region Notifications
        public virtual void NotifyPropertyInserted() { }

        public virtual void NotifyPropertyRemoved() { }

        public virtual void NotifyPropertyLoaded() { }

        public virtual void Refresh(RefreshReason reason) { }

        public virtual void UpdateForParentObjectPropertyChange(PropertyDefinition changedProperty, ChangeScope scope) { }

        public virtual void UpdateForParentObjectTableChange(BoundTable table, ChangeScope scope) { }

        public virtual void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition column, ChangeScope scope) { }

        public virtual void UpdateForParentObjectListChange(ModelElements.ObjectList list, ChangeScope scope) { }

        public virtual void UpdateForParentObjectListTupleChange(ModelElements.ObjectList list, TableRow tuple, ChangeScope scope) { }

        public virtual void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition definition, ChangeScope scope) { }

        public virtual void UpdateForParentObjectNeuralNetworkModelChange(Recording.NeuralNetworkModel model, ChangeScope scope) { }

        public virtual bool InstanceTakesNotifyCousinDetailTablePropertySetToNewValueByUser(PropertyInstance instance) => false;

        public virtual bool InstanceTakesNotifyCousinDetailTableRowsChanged(BoundTable table) => false;

        public virtual void CollectReferencedObjects(IReferenceCollector collector) { }
        #endregion

        #region Grid
        public virtual string GetGridObjectClassName() => GetType().Name;

        public virtual string GetGridObjectDescription() => Description;

        public string GetGridObjectInstanceName() => Name;

        /// <summary>
        /// The row of this property's value in the grid of an instance.
        /// </summary>
        public virtual TreeItem GetGridItemProperties(ContextFlags context)
        {
            return new TreeItem(Name, GetCategory(context), DefaultString, null, PropertyGridFeel.none, GetDisplayName(context), Description,
                new DelegatedProperty<string>(() => DefaultString, value => DefaultString = value));
        }

        public virtual TreeItemList GetGridPropertyItemList(TreeItemList items, ObjectDefinition definition) => BuildGridPropertyItemList(items, definition);

        /// <summary>
        /// Rows that edit the definition itself: name, display name, description, category and
        /// default value.
        /// </summary>
        protected TreeItemList BuildGridPropertyItemList(TreeItemList items, ObjectDefinition definition)
        {
            TreeItem category = items.FindOrAdd(Localization.ResourceStrings.CategoryName_Value);
            AddDefinitionRow(items, category, "Name", "Name", () => Name, value => Name = value);
            AddDefinitionRow(items, category, "DisplayName", "Display Name", () => DisplayName, value => DisplayName = value);
            AddDefinitionRow(items, category, "Description", "Description", () => Description, value => Description = value);
            AddDefinitionRow(items, category, "CategoryName", "Category", () => CategoryName ?? string.Empty, value => CategoryName = value);
            AddDefinitionRow(items, category, "DefaultString", Localization.ResourceStrings.PropertyDefaultValueName(), () => DefaultString, value => DefaultString = value);
            return items;
        }

        private static void AddDefinitionRow(TreeItemList items, TreeItem category, string rowName, string rowDisplayName, Func<string> getter, Action<string> setter)
        {
            var value = getter();
            var item = new TreeItem(rowName, null, value, value, PropertyGridFeel.none, rowDisplayName, string.Empty, new DelegatedProperty<string>(getter, setter));
            item.SetParent(category);
            items.Add(item);
        }

        public virtual void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, Storage.ObjectDefinition context) { }

        public virtual IAutoCompleteProvider GetAutoCompleteObject(string text, AutoCompleteOptions options, Storage.ObjectDefinition context) => null;
        #endregion

        #region Xml
        /// <summary>
        /// Writes the definition as an element named by XmlTypeName with its attributes and body.
        /// </summary>
        public virtual void WriteToXml(XmlWriter writer, ItemsDocumentWriter documentWriter, ContextFlags context)
        {
            writer.WriteStartElement(XmlTypeName);
            writer.WriteAttributeString("Name", Name);
            if (!string.IsNullOrEmpty(displayName))
                writer.WriteAttributeString("DisplayName", displayName);
            if (!string.IsNullOrEmpty(description))
                writer.WriteAttributeString("Description", description);
            if (!string.IsNullOrEmpty(categoryName))
                writer.WriteAttributeString("Category", categoryName);
            writer.WriteAttributeString("DefaultValue", TransformDefaultValueForSave(defaultString));
            if (!requiredValue)
                writer.WriteAttributeString("Required", "False");
            if (switchProperty != null)
                writer.WriteAttributeString("SwitchProperty", switchProperty.Name);
            WriteXmlAttributes(writer, documentWriter, context);
            WriteXmlBody(writer, documentWriter);
            writer.WriteEndElement();
        }

        protected virtual void WriteXmlAttributes(XmlWriter writer, ItemsDocumentWriter documentWriter, ContextFlags context) { }

        protected virtual void WriteXmlBody(XmlWriter writer, ItemsDocumentWriter documentWriter) { }

        /// <summary>
        /// Reads what WriteToXml wrote; the reader stands on the definition's element.
        /// </summary>
        public void ReadXml(XmlReader reader, XmlReadContext readContext, ContextFlags context, INameValidator nameValidator) => ReadFromXml(reader, readContext, context, nameValidator);

        /// <summary>
        /// Reads the definition's attributes (name, texts, default, required flag and those of the
        /// derived kind) from the element the reader stands on, without moving the reader.
        /// </summary>
        protected void ReadDefinitionFromXml(XmlReader reader, XmlReadContext readContext, ContextFlags context, INameValidator nameValidator)
        {
            name = reader.GetAttribute("Name") ?? name;
            displayName = reader.GetAttribute("DisplayName");
            description = reader.GetAttribute("Description") ?? string.Empty;
            categoryName = reader.GetAttribute("Category");
            var loadedDefault = reader.GetAttribute("DefaultValue");
            if (loadedDefault != null)
                defaultString = TransformLoadedDefaultValue(loadedDefault, readContext);
            requiredValue = reader.GetAttribute("Required") != "False";
            ReadXmlAttributes(reader, readContext, context);
        }

        protected virtual void ReadFromXml(XmlReader reader, XmlReadContext readContext, ContextFlags context, INameValidator nameValidator)
        {
            ReadDefinitionFromXml(reader, readContext, context, nameValidator);
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();
            while (reader.NodeType != XmlNodeType.EndElement && !reader.EOF)
            {
                if (reader.NodeType != XmlNodeType.Element || !ReadXmlBody(reader, readContext, nameValidator))
                    reader.Skip();
            }
            reader.ReadEndElement();
        }

        protected virtual void ReadXmlAttributes(XmlReader reader, XmlReadContext readContext, ContextFlags context) { }

        /// <summary>
        /// Returns true when it consumed the element the reader stands on.
        /// </summary>
        protected virtual bool ReadXmlBody(XmlReader reader, XmlReadContext readContext, INameValidator nameValidator) => false;
        #endregion
    }
}
