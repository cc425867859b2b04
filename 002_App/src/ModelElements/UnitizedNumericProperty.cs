/*
 * Implements a numeric model property that carries, besides its number, an integer unit id
 * interpreted against a UnitType the definition may resolve from the row. Text entered by the user
 * is compiled by CompileValue into StoredDouble, which ToBaseValue converts into base units for
 * evaluation. The unit id lives in integerValue and is changed through SetIntegerValue so the
 * definition and owning row are notified. That id comes from the parent group's Units setting, an
 * XML Units attribute, initial property value rows or the definition's default, and
 * isExplicitlySet stops a later parent change from overwriting an id already chosen. A lazily
 * built adapter from UnitAdapterFactory and a Units child row in the property grid both read and
 * write that same id.
 */
namespace ModelElements
{
    using System;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Xml;
    using AllocationModel;
    using Bindings;
    using Buffers;
    using ComponentExtensions;
    using Expressions2;
    using Localization;
    using LogExpressions;
    using Properties2;
    using PropertyGrid;
    using PropertyGrid2;
    using Storage;
    using Xml;
    using Dorvetec;
    using GalteZa;
    using Dorvetec.DorvetecEnums;

    internal class UnitizedNumericProperty : PropertyInstance, IGridItemPropertySource
    {
        #region Instance Fields
        /// <summary>
        /// Unit id within the resolved UnitType, or a packed pair for rate types; -1 is treated by
        /// ReadAttributesFromXML as not defined and replaced by the default.
        /// </summary>
        private int integerValue;
        /// <summary>
        /// Number produced by CompileValue from StoredText; PositiveInfinity stands for the
        /// Infinity text, and it is reset to 0 at the start of every compile.
        /// </summary>
        protected double StoredDouble = 0;
        /// <summary>
        /// Set once a unit id has come from configuration, initial property values or the first
        /// non-null parent, so NotifyObjectParentChanged recomputes the default at most once.
        /// </summary>
        private bool isExplicitlySet = false;

        /// <summary>
        /// Cached adapter created on the first read of Unit; it reads and writes integerValue
        /// through delegates back to this instance.
        /// </summary>
        private IUnitBase unit;
        #endregion

        #region Instance Properties
        [SpecialName]
        public int GetIntegerValue()
        {
            return this.integerValue;
        }
        #endregion

        #region Instance Methods
        [SpecialName]
        public void SetIntegerValue(int value)
        {
            this.integerValue = value;
            this.GetDefinition().NotifyDefaultsChanged();
            this.OwningRow.NotifyValueChanged(this, this.ErrorText != null, null, PropertyInstance.PropertyKindHelper.Automatic(), true);
        }
        #endregion

        #region GetStoredDouble
        [SpecialName]
        public double GetStoredDouble()
        {
            return this.StoredDouble;
        }
        #endregion

        #region ValueText
        /// <summary>
        /// Formats the last compiled number, not the raw text, in the current culture: raw text
        /// "1e3" shows as 1000 after compiling, and null raw text gives null.
        /// </summary>
        public override string ValueText => RawValue != null ? this.GetStoredDouble().ToString() : null;
        #endregion

        #region UnitsAttributeName
        public const string UnitsAttributeName = "Units";

        #endregion

        #region Constructor
        /// <summary>
        /// Prefers a unit configured on the parent group; otherwise the definition's default is
        /// used, which may be recomputed once the owning model is known.
        /// </summary>
        public UnitizedNumericProperty(NumericProperty definition, TableRow row)
            : base(definition, row)
        {
            var choice = GetConfiguredUnit();

            if (choice.HasValue)
            {
                this.integerValue = choice.Value;
                this.isExplicitlySet = true; // explicitly set once
            }
            else
            {
                integerValue = this.GetDefaultValue();
            }
        }
        #endregion

        #region GetNumericDataType
        [SpecialName]
        private Dorvetec.DorvetecEnums.NumericDataType GetNumericDataType()
        {
            return ((NumericProperty)this.GetDefinition()).GetDataType();
        }
        #endregion

        #region GetNativeObject
        /// <summary>
        /// A blank StoredText yields zero of the property's type even if StoredDouble holds
        /// something else.
        /// </summary>
        public override object GetNativeObject()
        {
            if (string.IsNullOrWhiteSpace(this.StoredText))
            {
                return ToNativeValue(0, this.GetNumericDataType());
            }
            return ToNativeValue(this.StoredDouble, this.GetNumericDataType());
        }

        /// <summary>
        /// Integer properties truncate toward zero, so 2.9 becomes 2 and -2.9 becomes -2, and
        /// positive infinity becomes int.MaxValue; every other type returns the double unchanged.
        /// </summary>
        private static object ToNativeValue(double value, NumericDataType type)
        {
            if (type == NumericDataType.Integer)
            {
                if (double.IsPositiveInfinity(value))
                {
                    return int.MaxValue;
                }

                return (int)value;
            }

            return value;
        }
        #endregion

        #region SetNativeObject
        public override bool SetNativeObject(object value)
        {
            // Inverse of ToNativeValue: int.MaxValue on an Integer property is read back as
            // infinity, not as the number 2147483647, so Infinity survives a round trip through
            // the native value.
            if (GetNumericDataType() == NumericDataType.Integer && value is int i && i == int.MaxValue)
            {
                // The base path is skipped, so the error state is cleared here and the row is
                // notified directly, with the change marked as made by the user.
                ClearError();
                this.SetError(null);
                this.StoredDouble = double.PositiveInfinity;
                this.StoredText = "Infinity"; // define it
                this.OwningRow.NotifyValueChanged(this, false, null, PropertyInstance.PropertyKindHelper.User(), true);
                return true;
            }

            return base.SetNativeObject(value);
        }
        #endregion

        #region GetUnitType
        [SpecialName]
        public UnitType GetUnitType()
        {
            return ((NumericProperty)this.GetDefinition()).ResolveUnitType(this.OwningRow);
        }
        #endregion

        #region SearchableUnitTypes
        /// <summary>
        /// Search order used when the unit type is None: FindUnitIndex stops at the first type
        /// whose lookup finds the name, so a name known to two types resolves to the earlier one in
        /// this list.
        /// </summary>
        static readonly UnitType[] SearchableUnitTypes = { UnitType.Length, UnitType.Time, UnitType.Travel_Rate, UnitType.Travel_Acceleration,
                                            UnitType.Volume, UnitType.Volume_Flow, UnitType.Mass, UnitType.Mass_Flow,
                                            UnitType.Currency, UnitType.Currency_Per_Time};

        #endregion

        #region GetConfiguredUnit
        /// <summary>
        /// Returns null when the row has no parent group, when the Units setting is blank, or, for
        /// an unresolved unit type, when no searchable type knows the name; for a resolved type the
        /// lookup result is returned as it is.
        /// </summary>
        private int? GetConfiguredUnit()
        {
            TableRow instanceData = this.OwningRow;

            if (instanceData.ParentGroup != null)
            {
                string value = instanceData.ParentGroup.GetDefaultRowSetting(this, instanceData, UnitizedNumericProperty.UnitsAttributeName);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (this.GetUnitType() == UnitType.None)
                    {
                        int? result = null;

                        // Check for each unit type
                        this.FindUnitIndex(value, u => result = u);

                        return result;
                    }
                    else
                    {
                        return UnitConversions.FindUnitId(this.GetUnitType(), value, false);
                    }
                }
            }
            return null;
        }
        #endregion

        #region GetDefaultValue
        [SpecialName]
        public int GetDefaultValue()
        {
            // OwningRow may be null here, in which case the definition receives a null accessor.
            int defaultUnit = ((NumericProperty)this.GetDefinition()).GetDefaultUnitSubTypeFor(this.OwningRow?.Accessor);

            Storage.ObjectDefinition parent = this.GetOwningModel();

            // Without an owning model, or with a blank default currency, the definition's default
            // stands.
            if (parent != null)
            {
                string defaultCurrency = parent.GetCurrencySettings().CurrencyFilter.DefaultCurrency;
                if (!string.IsNullOrWhiteSpace(defaultCurrency))
                {
                    // A Currency property takes the model's default currency only when the
                    // definition gives unit 0; a Currency_Per_Time property always combines the
                    // definition's default with the model currency through CombineCurrencyKey.
                    if ((UnitType)this.GetUnitType() == UnitType.Currency && defaultUnit == 0)
                    {
                        return UnitConversions.FindUnitId(UnitType.Currency, defaultCurrency, false);
                    }
                    else if ((UnitType)this.GetUnitType() == UnitType.Currency_Per_Time)
                    {
                        return CurrencyCatalog.CombineCurrencyKey(defaultUnit, defaultCurrency);
                    }
                }
            }

            return defaultUnit;
        }
        #endregion

        #region NotifyObjectParentChanged
        public override void NotifyObjectParentChanged(Storage.ObjectDefinition value)
        {
            // The default depends on the owning model's currency settings, which are only
            // reachable once a parent exists, so it is recomputed on the first non-null parent
            // unless a unit was already chosen; setting the flag keeps this to one time.
            if (value != null && !this.isExplicitlySet)
            {
                this.isExplicitlySet = true; // explicitly set once
                this.integerValue = GetDefaultValue();
            }

            base.NotifyObjectParentChanged(value);
        }
        #endregion

        #region CreateValueAccessor
        /// <summary>
        /// The accessor edits the raw value text, supplies no displayed-value list, and builds its
        /// child items through GetPropertyItems, which adds the Units row.
        /// </summary>
        protected virtual ValueAccessor<string> CreateValueAccessor()
        {
            return new ValueAccessor<string>(this,
                                    GetValueText,
                                    SetValueText,
                                    null,
                                    GetCandidatePropertyReferences,
                                    GetPropertyItems);
        }

        private string GetValueText()
        {
            return this.RawValue;
        }

        private void SetValueText(string value)
        {
            this.RawValue = value;
        }

        private TreeItemList GetPropertyItems(TreeItemList items, Bindings.ObjectDefinition definition)
        {
            this.AddPropertyItems(items);
            return items;
        }
        #endregion

        #region Feel
        protected virtual PropertyGridFeel Feel => PropertyGridFeel.editlist;
        #endregion

        #region CreateGridItem
        /// <summary>
        /// Builds a new grid item on each call, combining the definition's name, category, display
        /// name and description with this instance's raw and display values and a fresh accessor.
        /// </summary>
        private TreeItem CreateGridItem(ContextFlags instanceData)
        {
            return new TreeItem(this.GetDefinition().Name, this.GetDefinition().GetCategory(instanceData), this.RawValue, this.GetDisplayValue(instanceData), this.Feel,
                       this.GetDefinition().GetDisplayName(instanceData), this.GetDefinition().GetDescription(instanceData, false), this.CreateValueAccessor());
        }
        #endregion

        #region IPropertyInstance Implementation
        #region GetGridItemProperties
        public override TreeItem GetGridItemProperties(ContextFlags instanceData)
        {
            return CreateGridItem(instanceData);
        }
        #endregion

        #region AddPropertyItems
        /// <summary>
        /// The item's delegates capture unitType as resolved at this moment, and each get or set
        /// goes through GetIntegerValue or SetIntegerValue, so a choice made in the grid notifies
        /// the row like any other unit change.
        /// </summary>
        protected void AddPropertyItems(TreeItemList items)
        {
            UnitType unitType = ((NumericProperty)this.GetDefinition()).ResolveUnitType(this.OwningRow);
            // Only unitful properties get a Units row; its list of names calls
            // GetOwningModel().GetCurrencySettings(), so an owning model is needed when that list
            // is requested, and the last two predicates are both false for a property that is a
            // reference.
            if (unitType != UnitType.None)
            {
                items.Add(new TreeItem(ResourceStrings.Units(),
                                       null,
                                       UnitConversions.UnitName(unitType, this.GetIntegerValue()),
                                       UnitConversions.UnitName(unitType, this.GetDefaultValue()),
                                       PropertyGridFeel.list,
                                       ResourceStrings.UnitsDescription(),
                                       new DelegatedProperty<string>(
                                           delegate { return UnitConversions.UnitName(unitType, this.GetIntegerValue()); },
                                           v => { this.SetIntegerValue(UnitConversions.FindUnitId(unitType, v, false)); },
                                           null,
                                           delegate { return UnitConversions.UnitNames(unitType, this.GetOwningModel().GetCurrencySettings(), UnitConversions.UnitNameStyle.Default); },
                                           null,
                                           delegate { return !this.IsAReference() && this.IsVisible() && this.GetDefinition().IsVisibleIn(this.OwningRow.Accessor); },
                                           delegate { return !this.IsAReference(); }, // only for non references
                                           null,
                                           null)));
            }
        }
        #endregion

        #region NotifySiblingPropertySetToNewValueByUser
        /// <summary>
        /// When the unit type is taken from a sibling property and that sibling changes, the
        /// current id belonged to the old unit type, so a configured unit or else the default is
        /// picked again before the base handling runs.
        /// </summary>
        internal override object NotifySiblingPropertySetToNewValueByUser(PropertyInstance propertyX, object value)
        {
            NumericProperty specification = (NumericProperty)this.GetDefinition();

            if (specification.GetUnitType() == NumericProperty.NumericPropertyUnitType.PropertyReferenced && propertyX.GetDefinition() == specification.GetUnitTypeProperty())
            {
                int newIndex = GetConfiguredUnit() ?? this.GetDefaultValue();

                this.SetIntegerValue(newIndex);
            }

            return base.NotifySiblingPropertySetToNewValueByUser(propertyX, value);
        }
        #endregion

        #region GetCandidatePropertyReferences
        public override ReferenceValue[] GetCandidatePropertyReferences()
        {
            // With no numeric data type the base candidates are used; otherwise only numeric
            // properties whose data type passes IsCompatibleDataType are offered.
            if (GetNumericDataType() == NumericDataType.None)
            {
                return base.GetCandidatePropertyReferences();
            }

            return this.GetCandidatePropertyReferences(typeof(NumericProperty), this.IsCompatibleProperty);
        }

        private bool IsCompatibleProperty(PropertyDefinition definition)
        {
            return this.IsCompatibleDataType(((NumericProperty)definition).GetDataType());
        }
        #endregion

        #region IsCompatibleDataType
        private bool IsCompatibleDataType(NumericDataType value)
        {
            // Accepts the same type or a narrower one: a Real property may reference Integer or
            // Boolean, an Integer property may reference Boolean, and an Integer property, for
            // example, rejects a Real source.
            if (!(value == this.GetNumericDataType() || this.GetNumericDataType() == NumericDataType.Real && value == NumericDataType.Integer || this.GetNumericDataType() == NumericDataType.Real && value == NumericDataType.Boolean || this.GetNumericDataType() == NumericDataType.Integer && value == NumericDataType.Boolean))
            {
                return false;
            }

            return true;
        }
        #endregion

        #region CompileValue
        /// <summary>
        /// Returns null on success or an error message; StoredDouble is reset first, so empty,
        /// reference and unparseable text all leave 0, and only the integer check below keeps a
        /// truncated number alongside an error.
        /// </summary>
        public override string CompileValue()
        {
            this.ClearError();

            this.StoredDouble = 0;
            var specification = (NumericProperty)this.GetDefinition();

            string val = this.TrimEnumQualifier(this.StoredText);

            // Empty input is an error only for a required property; otherwise it compiles to 0.
            if (this.expectRequiredValueThatIsEmpty(null))
            {
                if (this.GetDefinition().RequiredValue)
                {
                    return ResourceStrings.ErrorPropertyValueIsRequired();
                }
                else
                {
                    this.StoredDouble = 0;
                    return null;
                }
            }

            // Matched ignoring case before any parsing, which pairs with the "Infinity" text that
            // SetNativeObject stores.
            if (StringExtensions.IsSameIgnoreCase(val, "INFINITY"))
            {
                this.StoredDouble = double.PositiveInfinity;
                return null;
            }

            // Exact zero spellings skip the parse; other forms such as "0.00" still reach TryParse
            // and also give 0.
            if (val == "0" || val == "0.0")
            {
                this.StoredDouble = 0;
                return null;
            }

            double value = 0;

            // Parsing uses the invariant culture with NumberStyles.Float, so "1.5" and "2e3" parse
            // but "1,5" and "1,000" do not, whatever the user's locale.
            if (double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                this.StoredDouble = value;

                if (specification.GetDataType() == NumericDataType.Integer)
                {
                    // For Integer properties 4.0 passes, but 4.7 leaves 4 in StoredDouble and the
                    // invalid-integer message is still returned.
                    int actualValue = (int)this.StoredDouble;

                    if (this.StoredDouble != actualValue)
                    {
                        this.StoredDouble = actualValue; // round to match it to the modeling logic edit
                        return ResourceStrings.CompileErrorInvalidIntegerValue;
                    }
                }

                return null;
            }
            else if (this.IsPropertyReference<NumericProperty>(val, PropertyInstance.LookupScope.DPG))
            {
                return null;
            }
            else
            {
                return ResourceStrings.CompileErrorInvalidNumericValue;
            }
        }
        #endregion

        #region PropertyInstanceBase Overrides
        #region TooltipText
        public override string TooltipText
        {
            get
            {
                // Unitless or reference properties use the base tooltip; otherwise the display
                // name is followed by the raw text and the current unit name in bold, in the form
                // Name: <b>5 unitname</b>.
                UnitType units = ((NumericProperty)this.GetDefinition()).ResolveUnitType(this.OwningRow);
                if (units == UnitType.None || this.IsAReference())
                {
                    return base.TooltipText;
                }
                return string.Format("{0}: <b>{1} {2}</b>", DisplayName, this.RawValue, UnitConversions.UnitName(units, this.GetIntegerValue()));
            }
        }
        #endregion

        #region Unit
        /// <summary>
        /// Built once and cached, with delegates that call back into this instance; when the
        /// factory returns null for an unhandled UnitType, nothing is cached and the factory is
        /// asked again on the next read.
        /// </summary>
        public override IUnitBase Unit
        {
            get
            {
                if (unit == null)
                {
                    UnitType units = ((NumericProperty)GetDefinition()).ResolveUnitType(OwningRow);

                    // Create a new unit
                    unit = UnitAdapterFactory<UnitizedNumericProperty>.CreateAdapter(units,
                                            this,
                                           m => m.GetIntegerValue(),
                                           (m, v) => m.SetIntegerValue(v));

                    return unit;
                }

                return unit;
            }
        }
        #endregion

        #region ToBaseValue
        /// <summary>
        /// Only Real properties with a unit are converted; Integer and unitless values return
        /// StoredDouble unchanged. The conversion table comes from the run space's run context when
        /// one is given, which must then be an ElementRunSpace; otherwise it comes from the owning
        /// model's coordinator, and it is null when neither exists.
        /// </summary>
        private double ToBaseValue(ObjectRunSpace runSpace)
        {
            NumericProperty instanceData = (NumericProperty)this.GetDefinition();

            if (instanceData.GetDataType() == NumericDataType.Real)
            {
                var units = instanceData.ResolveUnitType(this.OwningRow);

                if (units != UnitType.None)
                {
                    Calendars.UnitConversions unitConversions = null;

                    if (runSpace != null)
                    {
                        unitConversions = ((ElementRunSpace)runSpace).GetRunContext().UnitConversions();
                    }
                    else if (GetOwningModel() != null && GetOwningModel().Coordinator != null)
                    {
                        unitConversions = GetOwningModel().Coordinator.UnitConversions;
                    }

                    return UnitConversions.ToBaseUnits(units, this.GetIntegerValue(), unitConversions, this.StoredDouble);
                }
            }

            return this.StoredDouble;
        }
        #endregion

        #region GetValueCore
        /// <summary>
        /// Only the run space is used; the process context, element instances and flag are ignored,
        /// and the result is the converted stored number.
        /// </summary>
        protected override ExpressionValue GetValueCore(Calendars.ExecutionContext processDefinition,
                                             ObjectRunSpace runSpace,
                                             ElementRunSpace transporterInstance,
                                             ElementRunSpace entityInstance,
                                             bool flag)
        {
            return (ExpressionValue)ToBaseValue(runSpace);
        }
        #endregion

        #region HasDynamicReferencesCore
        protected override bool HasDynamicReferencesCore => false;
        #endregion
        #endregion

        #region GalteZa.IDoubleEvaluatable Implementation
        #region GetDoubleValue
        /// <summary>
        /// For an ExecutionContextBase the thread affinity check runs before any context data is
        /// read; any other context evaluates with null contexts and a scope depth of -1, and the
        /// Evaluate result is cast to double.
        /// </summary>
        public override double GetDoubleValue(GalteZa.IExecutionContext context)
        {
            Calendars.ExecutionContext processContext = null;
            ObjectRunSpace runSpace = null;
            ElementRunSpace elementRunSpace = null;
            int index = -1;
            ExecutionContextBase contextBase = context as ExecutionContextBase;
            if (contextBase != null)
            {
                contextBase.CheckThreadAffinity();
                processContext = contextBase.GetModelEntity();
                runSpace = contextBase.GetParentComponent();
                elementRunSpace = contextBase.GetForeignComponent();
                index = contextBase.GetScopeDepth();
            }

            return (double)this.Evaluate(processContext, runSpace, null, elementRunSpace, false, index);
        }
        #endregion
        #endregion
        #endregion

        #region ShouldWriteOutToXMLUnder
        [SpecialName]
        private bool HasNonDefaultUnits()
        {
            return this.GetIntegerValue() != this.GetDefaultValue()
                   || this.GetUnitType() == UnitType.Currency
                   || this.GetUnitType() == UnitType.Currency_Per_Time;
        }

        /// <summary>
        /// With PreserveExternal set, a currency property the base would not write is never
        /// written, even though HasNonDefaultUnits would force it; in every other case non-default
        /// units force writing, and otherwise the base decides.
        /// </summary>
        public override bool ShouldWriteOutToXMLUnder(ContextFlags instanceData, ItemsDocumentWriter context)
        {
            if (context.PreserveExternal)
            {
                if (this.GetUnitType() == UnitType.Currency
                    || this.GetUnitType() == UnitType.Currency_Per_Time)
                {
                    if (!base.ShouldWriteOutToXMLUnder(instanceData, context))
                    {
                        return false;
                    }
                }
            }

            if (this.HasNonDefaultUnits())
            {
                return true;
            }

            return base.ShouldWriteOutToXMLUnder(instanceData, context);
        }
        #endregion

        #region WriteAttributesToXML
        protected override void WriteAttributesToXML(XmlWriter writer)
        {
            // Base attributes are written first, then the Units attribute by name under the same
            // condition that forces writing in ShouldWriteOutToXMLUnder.
            base.WriteAttributesToXML(writer);

            UnitType units = ((NumericProperty)this.GetDefinition()).ResolveUnitType(this.OwningRow);

            if (this.HasNonDefaultUnits())
            {
                XmlFormatter.WriteAttribute(writer, UnitizedNumericProperty.UnitsAttributeName, UnitConversions.UnitName(units, this.GetIntegerValue()));
            }
        }
        #endregion

        #region FindUnitIndex
        /// <summary>
        /// Tries each searchable unit type in order with lookup mode true and calls writeAction
        /// once with the first id other than -1; when no type matches, writeAction is never called
        /// and the id stays as it was.
        /// </summary>
        private void FindUnitIndex(string value, Action<int> writeAction)
        {
            for (int i = 0; i < UnitizedNumericProperty.SearchableUnitTypes.Length; ++i)
            {
                var enumValue = UnitizedNumericProperty.SearchableUnitTypes[i];
                int index = UnitConversions.FindUnitId(enumValue, value, true);
                if (index != -1)
                {
                    writeAction(index);
                    return;
                }
            }
        }
        #endregion

        #region ReadAttributesFromXML
        protected override void ReadAttributesFromXML(XmlReader reader)
        {
            base.ReadAttributesFromXML(reader);

            UnitType units = ((NumericProperty)this.GetDefinition()).ResolveUnitType(OwningRow);

            string attributeValue = reader.GetAttribute(UnitizedNumericProperty.UnitsAttributeName);
            // A missing attribute leaves the current id alone; a present one is searched across
            // all searchable types when the unit type is None, otherwise looked up within the
            // resolved type.
            if (attributeValue != null)
            {
                if (units == UnitType.None)
                {
                    this.FindUnitIndex(attributeValue, v => this.SetUnitIndex(v));
                }
                else
                {
                    this.SetIntegerValue(UnitConversions.FindUnitId(units, attributeValue, false));
                }
            }

            // If it didn't get defined, give it the default value
            if (this.GetIntegerValue() == -1)
            {
                this.SetIntegerValue(this.GetDefaultValue());
            }
        }
        #endregion

        #region CopyFrom
        /// <summary>
        /// Base copying runs first; the unit id is copied only from another UnitizedNumericProperty
        /// and goes through SetIntegerValue, so the row is notified.
        /// </summary>
        internal override void CopyFrom(PropertyInstance instance)
        {
            base.CopyFrom(instance);

            UnitizedNumericProperty element = instance as UnitizedNumericProperty;

            if (element != null)
            {
                this.SetIntegerValue(element.GetIntegerValue());
            }
        }
        #endregion

        #region LoadInitialPropertyValue
        /// <summary>
        /// Adds a Name.Units entry, such as Speed.Units, after the base values when the unit
        /// differs from the default or the mode is DPL.
        /// </summary>
        public override void LoadInitialPropertyValue(PropertyRowCollection nameValues, string prefix, PropertyInstance.InstanceDefaults wantLegacySettingMatching)
        {
            base.LoadInitialPropertyValue(nameValues, prefix, wantLegacySettingMatching);

            if (this.GetIntegerValue() != this.GetDefaultValue()
                || wantLegacySettingMatching == PropertyInstance.InstanceDefaults.DPL)
            {
                PropertyInstance.SetPrefixedValue(nameValues, prefix, Name + "." + UnitizedNumericProperty.UnitsAttributeName, UnitConversions.UnitName(GetUnitType(), GetIntegerValue()));
            }
        }
        #endregion

        #region GetDefaultInitialPropertyValue
        public override void GetDefaultInitialPropertyValue(PropertyRowCollection defaultValue, string prefix)
        {
            base.GetDefaultInitialPropertyValue(defaultValue, prefix);

            // Unitless properties add no Units entry to the defaults.
            if (GetUnitType() != UnitType.None)
            {
                PropertyInstance.SetPrefixedValue(defaultValue, prefix, Name + "." + UnitizedNumericProperty.UnitsAttributeName, UnitConversions.UnitName(GetUnitType(), this.GetDefaultValue()));
            }
        }
        #endregion

        #region SetUnitIndex
        private void SetUnitIndex(int value)
        {
            this.SetIntegerValue(value);
        }
        #endregion

        #region ApplyInitialPropertyValue
        public override void ApplyInitialPropertyValue(PropertyRow advancedSetting, string prefix, TableRow.ContextReason wantLegacySettingMatching)
        {
            // Strips the prefix and one separator character; with a null prefix the start index is
            // (-1)+1 = 0, so the whole name is kept, and for prefix "Row" and name
            // "Row.Speed.Units" the suffix is "Speed.Units".
            string suffix = advancedSetting.GetName().Substring((prefix?.Length ?? -1) + 1);

            // A suffix equal to Name carries the value itself and goes to the base; Name followed
            // by a dot and exactly Units, with the name part compared ignoring case but Units
            // compared exactly, sets the unit; any other suffix is ignored.
            if (StringExtensions.IsSameIgnoreCaseAlt(suffix, Name))
            {
                base.ApplyInitialPropertyValue(advancedSetting, prefix, wantLegacySettingMatching);
            }
            else if (suffix.Length > Name.Length && StringExtensions.IsSameIgnoreCaseAlt(suffix.Substring(0, Name.Length), Name) && suffix[Name.Length] == '.' && suffix.Substring(Name.Length + 1) == UnitizedNumericProperty.UnitsAttributeName)
            {
                // The Dqb reason discards the stored unit name and uses the default instead.
                if (wantLegacySettingMatching == TableRow.ContextReason.Dqb)
                {
                    this.SetIntegerValue(this.GetDefaultValue());
                }
                else
                {
                    if (GetUnitType() == UnitType.None)
                    {
                        this.FindUnitIndex(advancedSetting.CellValue, u => SetUnitIndex(u));
                    }
                    else
                    {
                        this.SetIntegerValue(UnitConversions.FindUnitId(GetUnitType(), advancedSetting.CellValue, false));
                    }
                }

                // Both paths mark the unit as chosen, so a later parent change will not replace it
                // with the default, even when a None-type search found nothing.
                this.isExplicitlySet = true; // explicitly set once
            }
        }
        #endregion

        #region ValueAccessor
        /// <summary>
        /// Grid reference accessor that can also supply child grid items through its builder
        /// delegate, returning null when it has no builder.
        /// </summary>
        protected class ValueAccessor<T0> : ReferenceProperty<T0>, IGridPropertyItemProvider
        {
            private PropertyListBuilder childrenBuilder;

            public ValueAccessor(PropertyInstance owner,
                                 Func<T0> getter,
                                 Action<T0> setter,
                                 Func<string[]> displayedValuesNeeded,
                                 Func<ReferenceValue[]> candidateReferences,
                                 PropertyListBuilder getChildrenFunc)
                : base(owner, getter, setter, displayedValuesNeeded, candidateReferences)
            {
                this.childrenBuilder = getChildrenFunc;
            }

            public TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition definition)
            {
                if (this.childrenBuilder != null)
                {
                    return this.childrenBuilder(items, definition);
                }

                return null;
            }

            public delegate TreeItemList PropertyListBuilder(TreeItemList items, Bindings.ObjectDefinition definition);
        }
        #endregion
    }
}
