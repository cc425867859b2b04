using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Bindings;
using Dorvetec;
using Expressions2;
using PropertyGrid;
using PropertyGrid2;
using Xml;
using AllocationModel;
using ComponentExtensions;

namespace Properties2
{
    /// <summary>
    /// Value of one property definition in one row: the typed text and what was compiled from it.
    /// </summary>
    internal class PropertyInstance : GalteZa.IProperty, GalteZa.IPropertyReader
    {
        /// <summary>
        /// Where a name given to IsPropertyReference is looked up.
        /// </summary>
        public enum LookupScope
        {
            Default = 0,
            Owner = 1,
            Tables = 2,
            All = 3,
            DPG = 4,
            DisallowSubScripts = 8,
        }

        /// <summary>
        /// How LoadInitialPropertyValue picks the value when none is given.
        /// </summary>
        public enum InstanceDefaults
        {
            Default = 0,
            DPk = 1,
            DPL = 2,
        }

        /// <summary>
        /// Where a value change comes from. DPC marks text written in another culture, which the
        /// definition converts before it is stored.
        /// </summary>
        public enum ValueChangeKind
        {
            User = 0,
            Automatic = 1,
            DPC = 2,
        }

        /// <summary>
        /// Says where a value change came from and, for text in another culture, which culture.
        /// </summary>
        public readonly struct PropertyKindHelper
        {
            public readonly ValueChangeKind Kind;
            public readonly CultureInfo Culture;

            private PropertyKindHelper(ValueChangeKind kind, CultureInfo culture)
            {
                Kind = kind;
                Culture = culture;
            }

            public bool IsAutomatic => Kind != ValueChangeKind.User;

            public static PropertyKindHelper Automatic() => new PropertyKindHelper(ValueChangeKind.Automatic, null);

            public static PropertyKindHelper User() => new PropertyKindHelper(ValueChangeKind.User, null);

            public static PropertyKindHelper FromCulture(CultureInfo culture) => new PropertyKindHelper(ValueChangeKind.DPC, culture);
        }

        private readonly PropertyDefinition definition;
        private readonly TableRow row;
        protected string stringValue;
        /// <summary>
        /// Error text of the value; null or empty when it has none.
        /// </summary>
        public string ErrorText;

        public PropertyInstance(PropertyDefinition definition, TableRow row)
        {
            this.definition = definition;
            this.row = row;
            stringValue = definition?.DefaultString;
        }

        #region Definition and row
        public PropertyDefinition GetDefinition() => definition;

        public PropertyDefinition PropertyDefinition => definition;

        public TableRow OwningRow => row;

        public string Name => definition.Name;

        public string GetName() => Name;

        public string DisplayName => definition.DisplayName;

        public string GetDisplayName() => definition.DisplayName;

        /// <summary>
        /// Name of the definition's kind, as saved models name it (for messages).
        /// </summary>
        public string PropertyDefinitionName => definition.XmlTypeName;

        /// <summary>
        /// The object instance that owns the row of this value; null for rows without one.
        /// </summary>
        public ObjectInstance Owner => row?.Parent as ObjectInstance;

        public string Description => definition.Description;

        public string CategoryName => definition.CategoryName;

        private string instanceDefault;

        /// <summary>
        /// The default text of this value: one set for this instance (see <see cref="DefaultValue"/>),
        /// else the definition's.
        /// </summary>
        public string DefaultString => instanceDefault ?? definition.DefaultString;

        /// <summary>
        /// The default text of this instance (for example the name of a parent property a nested
        /// element's value refers to by default, or a default changed for old files). Setting it
        /// while the value still equals the old default moves the value to the new default too.
        /// </summary>
        public string DefaultValue
        {
            get { return DefaultString; }
            set
            {
                bool atDefault = HasEquivalentStringValueToDefaultString();
                instanceDefault = value;
                if (atDefault)
                    SetStringValue(value, null, PropertyKindHelper.Automatic());
            }
        }

        /// <summary>
        /// The services of the model the definition belongs to (null before it joins a group).
        /// </summary>
        public Constraints.ServiceContainer Services => definition.Services;

        /// <summary>
        /// Name of this value for messages: the owner's instance name, the rows of enclosing repeat
        /// groups, then the property name (for example "Seize1.ResourceSeizes[2].ObjectName").
        /// </summary>
        public string GetHierarchicalName()
        {
            string name = Name;
            TableRow current = row;
            while (current?.ParentGroup != null)
            {
                var group = current.ParentGroup;
                name = group.Name + "[" + (current.RowIndex + 1).ToString(CultureInfo.InvariantCulture) + "]." + name;
                current = group.OwningRow;
            }
            string ownerName = current?.Parent?.InstanceName;
            return string.IsNullOrEmpty(ownerName) ? name : ownerName + "." + name;
        }

        public bool RequiredValue => definition.RequiredValue;

        public int PropertyIndex => definition.PropertyIndex;

        /// <summary>
        /// The model definition the owner of this value belongs to; null when the row has no
        /// owner placed in a model.
        /// </summary>
        public Storage.ObjectDefinition GetOwningModel()
        {
            var owner = row?.Parent as ObjectInstance;
            if (owner == null)
                return null;
            if (owner.Parent != null)
                return owner.Parent;
            return (owner as Tables.ModelStep)?.Container?.Parent;
        }

        /// <summary>
        /// True when the definition is of type T (and not null).
        /// </summary>
        public static bool IsOfType<T>(PropertyDefinition property) where T : PropertyDefinition => property is T;
        #endregion

        #region Value
        /// <summary>
        /// The raw text, set without compiling or notifying.
        /// </summary>
        protected string StoredText
        {
            get { return stringValue; }
            set { stringValue = value; }
        }

        public virtual string StringValue
        {
            get { return stringValue; }
            set { SetStringValue(value, null, PropertyKindHelper.User()); }
        }

        public virtual string ValueText => stringValue;

        /// <summary>
        /// The stored text, read past any display override of <see cref="StringValue"/>; setting
        /// it counts as a user edit.
        /// </summary>
        public string RawValue
        {
            get { return stringValue; }
            set { SetStringValue(value, null, PropertyKindHelper.User()); }
        }

        /// <summary>
        /// The value as an expression text; setting it counts as a user edit.
        /// </summary>
        public string Expression
        {
            get { return stringValue; }
            set { SetStringValue(value, null, PropertyKindHelper.User()); }
        }

        /// <summary>
        /// The text as stored: trimmed, and empty for null.
        /// </summary>
        public virtual string NormalizeValue(string value) => value?.Trim() ?? string.Empty;

        public string GetStringValue() => StringValue;

        /// <summary>
        /// The text of the instance in effect for <paramref name="runSpace"/> (following a
        /// reference to a parent property), for messages that quote the value in use; the
        /// reference's own text when it cannot be followed.
        /// </summary>
        public string GetStringValue(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace)
        {
            Storage.ObjectRunSpace scope = runSpace;
            return (ResolveInstance(context, runSpace, ref scope) ?? this).StringValue;
        }

        public void SetStringValue(string value) => StringValue = value;

        /// <summary>
        /// Stores the text and recompiles it; the row is told of the change. Returns the message
        /// of a compile error, or null.
        /// </summary>
        public virtual object SetStringValue(string value, object state, PropertyKindHelper kind)
        {
            if (stringValue == value)
                return null;
            stringValue = value;
            ClearError();
            var error = CompileValue();
            SetError(error);
            row?.NotifyValueChanged(this, !string.IsNullOrEmpty(ErrorText), state, kind, true);
            return error;
        }

        /// <summary>
        /// Replaces the error text without compiling; null clears it.
        /// </summary>
        public void SetErrorText(string error)
        {
            ErrorText = error;
        }

        /// <summary>
        /// Compiles the current text again (after something it refers to changed) and tells the row.
        /// </summary>
        protected void Recompile(PropertyKindHelper? kind, object state)
        {
            ClearError();
            var error = CompileValue();
            SetError(error);
            row?.NotifyValueChanged(this, !string.IsNullOrEmpty(ErrorText), state, kind ?? PropertyKindHelper.Automatic(), true);
        }

        /// <summary>
        /// Sets the error shown for this value; null or empty clears it.
        /// </summary>
        public void SetError(string error)
        {
            ErrorText = string.IsNullOrEmpty(error) ? null : error;
        }

        /// <summary>
        /// Compiles the text the instance was made with; the row calls it once the instance is
        /// fully built.
        /// </summary>
        internal void CompileInitialValue()
        {
            ClearError();
            SetError(CompileValue());
        }

        /// <summary>
        /// Drops the error before the text is compiled again.
        /// </summary>
        protected void ClearError()
        {
            ErrorText = null;
        }

        /// <summary>
        /// The text without blanks and without a leading qualifier naming the value's enum type
        /// (so "DelayType.ByDuration" gives "ByDuration", and "String.Empty" stays as it is).
        /// </summary>
        protected string TrimEnumQualifier(string text)
        {
            if (text == null)
                return string.Empty;
            text = text.Trim();
            var typeName = definition.NativeObjectType?.IsEnum == true ? definition.NativeObjectType.Name : null;
            if (!string.IsNullOrEmpty(typeName) && text.StartsWith(typeName + ".", StringComparison.OrdinalIgnoreCase))
                return text.Substring(typeName.Length + 1);
            return text;
        }

        public virtual void SetCultureInvariantStringValue(string value, PropertyKindHelper kind) => SetStringValue(value, null, kind);

        public bool HasEquivalentStringValueToDefaultString() => HasEquivalentStringValueToDefaultString(DefaultString);

        public virtual bool HasEquivalentStringValueToDefaultString(string value) => string.Equals(stringValue ?? string.Empty, value ?? string.Empty, StringComparison.Ordinal);

        public virtual string GetCultureInvariantStringValue() => stringValue;

        public virtual void SetImportValue(string value, bool useDefault = false) => SetStringValue(useDefault && string.IsNullOrEmpty(value) ? definition.DefaultString : value, null, PropertyKindHelper.Automatic());

        public virtual bool SetNativeObject(object value)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            SetStringValue(text, null, PropertyKindHelper.Automatic());
            return true;
        }

        public virtual string TooltipText => definition.Description;

        public virtual GalteZa.IUnitBase Unit => null;

        protected virtual bool HasDynamicReferencesCore => false;

        public bool HasDynamicReferences => HasDynamicReferencesCore;

        internal virtual bool IsEquivalentForCopyTo(PropertyInstance other) => other != null && other.GetType() == GetType() && other.stringValue == stringValue;

        /// <summary>
        /// The owner moved to another model: names are resolved again against it.
        /// </summary>
        public virtual void NotifyObjectParentChanged(Storage.ObjectDefinition parent)
        {
            ClearError();
            SetError(CompileValue());
        }

        /// <summary>
        /// The rows of <paramref name="table"/>, a detail table related to this value's table,
        /// changed; called only where the definition asks for it
        /// (PropertyDefinition.InstanceTakesNotifyCousinDetailTableRowsChanged). The text is
        /// compiled again against the new rows and the row is told.
        /// </summary>
        public virtual void NotifyCousinDetailTableRowsChanged(Tables.BoundTable table)
        {
            Recompile(null, null);
        }

        /// <summary>
        /// A sibling in the row was set by the user; returns what is needed to undo this
        /// instance's reaction, or null.
        /// </summary>
        internal virtual object NotifySiblingPropertySetToNewValueByUser(PropertyInstance sibling, object value) => null;

        public bool IsBlank() => string.IsNullOrWhiteSpace(stringValue);

        /// <summary>
        /// True when the text of the instance in effect for <paramref name="runSpace"/> (following
        /// a reference to a parent property) is empty or white space.
        /// </summary>
        public bool IsBlank(Storage.ObjectRunSpace runSpace) => string.IsNullOrWhiteSpace((ResolveReference(runSpace) ?? this).stringValue);

        /// <summary>
        /// Called when the object instance holding this value is destroyed; values that hold
        /// other values (repeat groups) pass it on. Nothing to release for a plain value.
        /// </summary>
        public virtual void DestroyInstance()
        {
        }

        /// <summary>
        /// True when the value is shown: its definition is visible and, when it has a switch
        /// property, the switch's value in the same row (or the owning row) meets the condition.
        /// A hidden switch hides what it switches.
        /// </summary>
        public bool IsVisible() => IsVisible(0);

        private bool IsVisible(int depth)
        {
            if (!definition.IsVisibleIn(row?.Accessor))
                return false;
            var switchProperty = definition.SwitchProperty;
            if (switchProperty == null || row == null || depth > 16)
                return true;
            var switchInstance = row.Find(instance => instance.GetDefinition() == switchProperty, AllocationModel.FactoryFlag.Flag0)
                ?? row.ParentGroup?.OwningRow?.Find(instance => instance.GetDefinition() == switchProperty, AllocationModel.FactoryFlag.Flag0);
            if (switchInstance == null)
                return true;
            if (!switchInstance.IsVisible(depth + 1))
                return false;
            if (!string.IsNullOrEmpty(definition.SwitchValues))
                return definition.IsSwitchSatisfied(switchInstance.TrimEnumQualifier(switchInstance.StringValue));
            double number;
            var native = switchInstance.GetNativeObject();
            if (native is IConvertible convertible && !(native is string))
                number = convertible.ToDouble(CultureInfo.InvariantCulture);
            else if (!double.TryParse(switchInstance.StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return true;
            return definition.IsSwitchSatisfied(number);
        }

        /// <summary>
        /// 1 when a value is given for <paramref name="runSpace"/>: the text of the instance in
        /// effect (following a reference to a parent property) is not blank, so what it names must
        /// resolve; 0 when it is left blank.
        /// </summary>
        public double GetDefinitionMode(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace) => IsBlank(runSpace) ? 0.0 : 1.0;

        /// <summary>
        /// As <see cref="GetDefinitionMode(Calendars.ExecutionContext, Storage.ObjectRunSpace)"/>
        /// for a candidate row of a list or table column; the row and <paramref name="rowIndex"/>
        /// are the caller's scope and do not change whether a value is given.
        /// </summary>
        public double GetDefinitionMode(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, ColumnValue row, int rowIndex) => GetDefinitionMode(context, runSpace);

        /// <summary>
        /// The text as typed, for messages about it.
        /// </summary>
        public string GetExpressionText(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace) => (ResolveReference(runSpace) ?? this).stringValue ?? string.Empty;

        /// <summary>
        /// The value object (<see cref="GetObjectValue"/>) of the instance in effect for
        /// <paramref name="runSpace"/>, following a reference to a parent property; null when the
        /// reference cannot be followed. <paramref name="rowIndex"/> is the row of an enclosing
        /// table, set up by the caller's row scope.
        /// </summary>
        public object ResolveObjectValue(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, int rowIndex)
        {
            return ResolveReference(runSpace)?.GetObjectValue;
        }

        /// <summary>
        /// The instance whose value applies when this one is read for <paramref name="runSpace"/>
        /// (the object whose property values are read): this instance unless its text names a
        /// property; then that property in the object's values, followed up the object hierarchy
        /// while the target is itself a reference. Null when a reference cannot be followed.
        /// </summary>
        public PropertyInstance ResolveReference(Storage.ObjectRunSpace runSpace)
        {
            Storage.ObjectRunSpace scope = runSpace;
            return ResolveInstance(null, runSpace, ref scope);
        }

        /// <summary>
        /// As <see cref="ResolveReference"/>; <paramref name="scope"/> is set to the object run
        /// space whose values hold the returned instance (the object whose properties its own
        /// expressions read). The context is not needed to follow references.
        /// </summary>
        public PropertyInstance ResolveInstance(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, ref Storage.ObjectRunSpace scope)
        {
            PropertyInstance current = this;
            Storage.ObjectRunSpace values = runSpace;
            // A chain longer than the object nesting can only be a cycle.
            for (int depth = 0; current.IsAReference(); depth++)
            {
                if (values == null || depth > 64)
                    return null;
                PropertyInstance target = values.ElementDefinition?.propertyGroup?.FindProperty(current.TrimEnumQualifier(current.stringValue), true);
                if (target == null || ReferenceEquals(target, current))
                    return null;
                current = target;
                values = values.ParentRunSpace;
                scope = values;
            }
            return current;
        }

        /// <summary>
        /// Compiles the text; returns an error message, or null when it compiled.
        /// </summary>
        public virtual string CompileValue()
        {
            return null;
        }

        public virtual object GetNativeObject() => stringValue;

        public virtual object GetObjectValue => GetNativeObject();

        public virtual double GetDoubleValue(GalteZa.IExecutionContext context)
        {
            return double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0.0;
        }

        public virtual bool CanChangeValueDueToDefaultChange => HasEquivalentStringValueToDefaultString();

        public virtual bool ShouldRecompileWhenGivenNewDefinition => false;

        public virtual void UpdateForNewPropertyDefinition()
        {
            if (ShouldRecompileWhenGivenNewDefinition)
                CompileValue();
        }

        internal virtual void CopyFrom(PropertyInstance instance)
        {
            stringValue = instance.stringValue;
            ClearError();
            SetError(CompileValue());
        }

        /// <summary>
        /// Sets the value a new instance starts with: the given text, else the value the
        /// collection holds for this name, else the definition's default. The value taken is
        /// recorded in the collection.
        /// </summary>
        public virtual void LoadInitialPropertyValue(PropertyRowCollection values, string initialValue, InstanceDefaults defaults)
        {
            string value = initialValue;
            if (value == null && values != null)
                value = values.GetValueByName(Name);
            if (value == null || (defaults == InstanceDefaults.DPL && value.Length == 0))
                value = definition.DefaultString;
            stringValue = value;
            ClearError();
            SetError(CompileValue());
            values?.SetValueByName(Name, value);
        }

        /// <summary>
        /// Gives the instance the value <paramref name="values"/> records for it (as
        /// LoadInitialPropertyValue records it; the default when none is recorded), as an
        /// automatic change, and returns the text it held before, which a later call can put back.
        /// <paramref name="state"/> (what such an earlier call returned, or null) goes to the row
        /// with the change.
        /// </summary>
        public virtual object ApplyInitialPropertyValues(PropertyRowCollection values, object state)
        {
            string previous = stringValue;
            SetStringValue(values?.GetValueByName(Name) ?? DefaultString, state, PropertyKindHelper.Automatic());
            return previous;
        }

        /// <summary>
        /// Records a value under the prefixed name (such as "Speed.Units") in the collection.
        /// </summary>
        public static void SetPrefixedValue(PropertyRowCollection values, string prefix, string name, string value)
        {
            values?.SetValueByName((prefix ?? string.Empty) + name, value);
        }

        /// <summary>
        /// Records this instance's default value in the collection under the prefixed name.
        /// </summary>
        public virtual void GetDefaultInitialPropertyValue(PropertyRowCollection values, string prefix)
        {
            values.SetValueByName(prefix + Name, definition.DefaultString);
        }

        /// <summary>
        /// Takes the value of an initial-value row meant for this instance.
        /// </summary>
        public virtual void ApplyInitialPropertyValue(PropertyRow row, string prefix, TableRow.ContextReason reason)
        {
            if (row.GetName() == prefix + Name)
                SetStringValue(row.CellValue, null, PropertyKindHelper.Automatic());
        }

        /// <summary>
        /// Evaluates the value for a run. The base returns the text.
        /// </summary>
        protected virtual ExpressionValue GetValueCore(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace elementRunSpace, LogExpressions.ElementRunSpace callerRunSpace, bool evaluateExpression)
        {
            return new ExpressionValue(stringValue);
        }

        public ExpressionValue GetValue(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace elementRunSpace)
        {
            return GetValueCore(context, runSpace, elementRunSpace, elementRunSpace, true);
        }

        /// <summary>Evaluates the value for the run space (the context may be null outside a run).</summary>
        public ExpressionValue Evaluate(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace)
        {
            return GetValueCore(context, runSpace, null, null, true);
        }

        public ExpressionValue Evaluate(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace elementRunSpace)
        {
            return GetValueCore(context, runSpace, elementRunSpace, elementRunSpace, true);
        }

        /// <summary>
        /// Evaluates with an explicit caller element (the run space the value is read for, e.g. a
        /// candidate transporter), the expression checked as it is evaluated.
        /// </summary>
        public ExpressionValue Evaluate(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace elementRunSpace, LogExpressions.ElementRunSpace callerRunSpace)
        {
            return GetValueCore(context, runSpace, elementRunSpace, callerRunSpace, true);
        }

        /// <summary>
        /// Evaluates with an explicit caller element; with evaluateExpression false the expression

        /// is not checked while evaluated. rowIndex is the row of an enclosing table (-1: none) and
        /// is carried by the caller's row scope, not used here.
        /// </summary>
        public ExpressionValue Evaluate(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace elementRunSpace, LogExpressions.ElementRunSpace callerRunSpace, bool evaluateExpression, int rowIndex)
        {
            return GetValueCore(context, runSpace, elementRunSpace, callerRunSpace, evaluateExpression);
        }

        /// <summary>
        /// Evaluates for a candidate element and its row of a list or table column (see
        /// <see cref="Evaluate(Calendars.ExecutionContext, Storage.ObjectRunSpace, LogExpressions.ElementRunSpace, ColumnValue, bool, int)"/>).
        /// </summary>
        public ExpressionValue Evaluate(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace elementRunSpace, ColumnValue row)
        {
            return Evaluate(context, runSpace, elementRunSpace, row, true, -1);
        }

        /// <summary>
        /// Evaluates with <paramref name="elementRunSpace"/> as the candidate element; when the
        /// candidate came from a table column (<paramref name="row"/> has column info) its table
        /// row is made the current row of that table while the value is evaluated, as a process
        /// run for the candidate sees it. rowIndex is carried by the caller's row scope.
        /// </summary>
        public ExpressionValue Evaluate(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace elementRunSpace, ColumnValue row, bool evaluateExpression, int rowIndex)
        {
            TableColumnInfo column = row.GetColumnInfo();
            LogExpressions.ElementRunSpace owner = runSpace as LogExpressions.ElementRunSpace;
            if (column == null || column.GetTable() == null || context == null || owner == null)
                return GetValueCore(context, runSpace, elementRunSpace, elementRunSpace, evaluateExpression);
            using (Descriptors.RowSetFence fence = owner.GetRunContext().GetFencePool().RentRowSet(context, column.GetTable(), column.GetValue(), null, Descriptors.FenceToken.CreateWithMarker(row.GetIndex())))
            {
                if (fence.FenceLabel != null)
                    ReportError(fence.FenceLabel, context, runSpace, elementRunSpace);
                return GetValueCore(context, runSpace, elementRunSpace, elementRunSpace, evaluateExpression);
            }
        }

        /// <summary>
        /// Reports an error met while evaluating the value in a run.
        /// </summary>
        public void ReportError(string message, Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace elementRunSpace)
        {
            global::Properties.ErrorReporter.ReportPropertyError(context, this, message);
        }

        /// <summary>
        /// True when the name stands for a property of type T: with Owner scope a property of
        /// this value's own group, otherwise first a property of the model that owns the value.
        /// </summary>
        protected bool IsPropertyReference<T>(string name, LookupScope scope) where T : PropertyDefinition
        {
            if (string.IsNullOrEmpty(name))
                return false;
            PropertyDefinition found = null;
            if (scope != LookupScope.Owner)
                found = GetOwningModel()?.GetRootPropertyGroup().FindProperty(name, AllocationModel.FactoryFlag.Flag0);
            if (found == null && row?.Accessor != null)
                found = row.Accessor.FindProperty(name, scope == LookupScope.DisallowSubScripts || scope == LookupScope.Owner ? AllocationModel.FactoryFlag.Flag0 : AllocationModel.FactoryFlag.Flag1);
            return found is T && found != definition;
        }

        /// <summary>
        /// True when the text names another property instead of giving a value.
        /// </summary>
        public bool IsAReference() => !IsBlank() && IsPropertyReference<PropertyDefinition>(TrimEnumQualifier(stringValue), LookupScope.Default);

        /// <summary>The name of the property this value refers to, or null when it is not a reference.</summary>
        public string ReferenceName => IsAReference() ? TrimEnumQualifier(stringValue) : null;

        /// <summary>
        /// True when the value can't be edited: its definition is locked (the grid shows the
        /// value locked, see ObjectInstance.GetGridPropertyItemList).
        /// </summary>
        public bool IsReadOnly() => definition != null && definition.IsLocked();

        /// <summary>
        /// Whether the value may name a property of an associated object's type
        /// ("Type.Property"): values of process steps are read for a token, whose associated
        /// object supplies the property during the run.
        /// </summary>
        public bool SupportsDynamicObjectPropertyReferences => Owner is Tables.ModelStep;

        /// <summary>
        /// <paramref name="property"/>, the definition of this value, was renamed: the value is
        /// compiled again (a name it refers to may be the one that changed) and the row is told,
        /// so views show the value under its new name.
        /// </summary>
        public void RefreshProperty(PropertyDefinition property)
        {
            if (property != null && property != definition)
                return;
            Recompile(null, null);
        }

        /// <summary>
        /// The value text; the API reads and writes it through IProperty.Value.
        /// </summary>
        public string Value
        {
            get { return StringValue; }
            set { StringValue = value; }
        }

        /// <summary>
        /// True when the value has text.
        /// </summary>
        public bool HasValue() => !IsBlank();

        public override string ToString() => Name + " = " + stringValue;
        #endregion

        #region Grid
        protected virtual PropertyGridFeel DefaultFeelName => PropertyGridFeel.none;

        public virtual string GetDisplayValue(ContextFlags context) => stringValue;

        public virtual TreeItem GetGridItemProperties(ContextFlags context)
        {
            return new TreeItem(Name, definition.GetCategory(context), DefaultString, GetDisplayValue(context), DefaultFeelName, definition.GetDisplayName(context), definition.GetDescription(context, false),
                new ReferenceProperty<string>(this, GetStringValue, SetStringValue));
        }

        public virtual void AlternateGetGridItemProperties(ContextFlags context, TreeItemList items) { }

        public virtual ReferenceValue[] GetCandidatePropertyReferences() => null;

        /// <summary>
        /// The properties of the model that owns this value which it may refer to: those whose
        /// definition is of <paramref name="propertyType"/> (or derives from it) and that
        /// <paramref name="match"/> accepts; this value's own definition is left out.
        /// </summary>
        protected ReferenceValue[] GetCandidatePropertyReferences(Type propertyType, Predicate<PropertyDefinition> match)
        {
            return GetCandidatePropertyReferences(GetOwningModel(), propertyType, property => property != definition && (match == null || match(property)), null, true);
        }

        /// <summary>
        /// The properties of <paramref name="model"/> a value may refer to: the fields of
        /// <paramref name="repeatGroup"/> (when given) and, with
        /// <paramref name="includeModelProperties"/>, those of the model's root group, whose
        /// definition is of <paramref name="propertyType"/> (or derives from it) and that
        /// <paramref name="match"/> accepts.
        /// </summary>
        public static ReferenceValue[] GetCandidatePropertyReferences(Storage.ObjectDefinition model, Type propertyType, Predicate<PropertyDefinition> match, ModelElements.RepeatingPropertyDefinition repeatGroup, bool includeModelProperties)
        {
            var candidates = new List<ReferenceValue>();
            if (repeatGroup != null)
                AddCandidatePropertyReferences(candidates, repeatGroup.Definitions, propertyType, match);
            if (includeModelProperties)
                AddCandidatePropertyReferences(candidates, model?.GetRootPropertyGroup(), propertyType, match);
            return candidates.ToArray();
        }

        private static void AddCandidatePropertyReferences(List<ReferenceValue> candidates, ContextFlags group, Type propertyType, Predicate<PropertyDefinition> match)
        {
            if (group == null)
                return;
            foreach (var property in group.GetProperties())
            {
                if (property == null || !propertyType.IsInstanceOfType(property))
                    continue;
                if (match != null && !match(property))
                    continue;
                candidates.Add(new ReferenceValue { ReferenceName = property.Name });
            }
        }

        /// <summary>
        /// True when the value text (<paramref name="text"/>, or this value's own text when null)
        /// is empty once trimmed; the caller then reports it when the definition requires a value.
        /// </summary>
        protected bool expectRequiredValueThatIsEmpty(string text)
        {
            return TrimEnumQualifier(text ?? StoredText).Length == 0;
        }

        public virtual string[] GetListValues() => null;

        public virtual void CollectReferencedObjects(IReferenceCollector collector) { }

        public virtual void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition definition, ChangeScope scope) { }

        public virtual void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope scope) { }

        public virtual void UpdateForParentObjectTableChange(Tables.BoundTable table, ChangeScope scope) { }

        public virtual void UpdateForParentObjectTableColumnChange(Tables.BoundTable table, PropertyDefinition column, ChangeScope scope) { }

        public virtual void UpdateForParentObjectTableKeyChange(Tables.BoundTable table, TableRow row, PropertyInstance keyProperty, ChangeScope scope) { }

        public virtual void UpdateForParentObjectTokenDefinitionChange(Definitions.TokenDefinition tokenDefinition, ChangeScope scope) { }

        public virtual void UpdateForParentObjectTransferPointChange(ModelElements.ExternalNodeElement node, ChangeScope scope) { }

        public virtual void UpdateForParentObjectWorkScheduleChange(Calendars.CalendarDefinition schedule, ChangeScope scope) { }

        public virtual void UpdateForParentObjectChangeoverMatrixChange(Recording.ChangeoverMatrix matrix, ChangeScope scope) { }

        public virtual void UpdateForParentObjectNeuralNetworkModelChange(Recording.NeuralNetworkModel model, ChangeScope scope) { }

        public virtual void UpdateForParentObjectRateTableChange(Calendars.RateTable rateTable, ChangeScope scope) { }

        public virtual void UpdateForParentObjectDayPatternChange(Calendars.DayPattern2 dayPattern, ChangeScope scope) { }
        #endregion

        #region Xml
        /// <summary>
        /// An instance is written only when its text differs from the default.
        /// </summary>
        public virtual bool ShouldWriteOutToXMLUnder(ContextFlags context, ItemsDocumentWriter documentWriter) => !HasEquivalentStringValueToDefaultString();

        public void WriteToXml(XmlWriter writer, ItemsDocumentWriter documentWriter) => WriteToXml(writer, documentWriter, null);

        public virtual void WriteToXml(XmlWriter writer, ItemsDocumentWriter documentWriter, HashSet<string> elementsWithoutXmlns)
        {
            writer.WriteStartElement("Property");
            writer.WriteAttributeString("Name", Name);
            WriteAttributesToXML(writer);
            writer.WriteString(stringValue ?? string.Empty);
            writer.WriteEndElement();
        }

        protected virtual void WriteAttributesToXML(XmlWriter writer) { }

        protected virtual void ReadAttributesFromXML(XmlReader reader) { }

        public virtual void ReadFromXml(XmlReader reader, XmlReadContext readContext)
        {
            ReadAttributesFromXML(reader);
            var value = reader.IsEmptyElement ? string.Empty : null;
            if (value == null)
                value = reader.ReadElementContentAsString();
            else
                reader.Read();
            value = definition.GetPropertyValueFixup(readContext, value);
            // Through the setter, so a kind that keeps its compiled text (RealExpression) compiles
            // the text read.
            SetStringValue(value, null, PropertyKindHelper.Automatic());
            // A value that names something read later (a model's objects come after its
            // processes, its schedules after its objects) is compiled again once the whole
            // document is read, and its row is told.
            if (!string.IsNullOrEmpty(ErrorText))
                readContext.AddPostReadAction(() => Recompile(null, null));
        }
        #endregion
    }
}
