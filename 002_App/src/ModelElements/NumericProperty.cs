/*
 * Defines a real or integer property: its default expression, data type, display format, whether
 * infinity is allowed, and its measurement units. The units can be a fixed unit kind, or the unit
 * kind can come from another property that is linked by name. A default unit sub-type applies
 * everywhere, and property nodes of a given context can override it. The class builds property
 * grid items whose getters and setters call back into its own methods. It reads and writes these
 * settings as XML attributes and creates UnitizedNumericProperty instances for table rows.
 * unitType, unitTypeProperty, unitTypePropertyName and defaultUnitSubType are linked: SetUnitType
 * resets the sub-type to 0, and resolving a name can switch unitType to PropertyReferenced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using AllocationModel;
using Bindings;
using DataTable2;
using Expressions2;
using Hosting;
using Localization;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Resources2;
using Scheduling;
using Storage;
using Support;
using Xml;
using UnitConversions = ComponentExtensions.UnitConversions;

namespace ModelElements {
    using TM = ModelElements.NumericProperty.NumericPropertyUnitType;
    using EnumProperty = Storage.EnumProperty;

    /// <summary>
    /// Defines an integer or real valued property.
    /// </summary>
    [PropertyDefinitionFactory(typeof(NumericPropertyDefinitions))]
    internal class NumericProperty : PropertyDefinition, IRealPropertyDefinition, IUnitizedPropertyDefinition {
        /// <summary>
        /// Selected unit kind. For PropertyReferenced, the concrete UnitType comes from the row
        /// through unitTypeProperty, and GetBaseUnitType maps the value itself to
        /// UnitType.Unspecified.
        /// </summary>
        TM unitType;
        /// <summary>
        /// Real or Integer. It picks the default string, the data format, the XML element name, the
        /// native type and converter, and whether display-format and unit items are added to the
        /// grid.
        /// </summary>
        NumericDataType dataType;

        /// <summary>
        /// Specify whether infinite values are valid for this real property. The default is true.
        /// </summary>
        public bool AllowsInfinity;

        /// <summary>
        /// Initializes a new instance of the NumericProperty class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        public NumericProperty(string name, NumericDataType type) : base(name) {
            // dataType is assigned before the switch because the switch reads it back through
            // GetDataType. Any NumericDataType other than Real or Integer leaves defaultString and
            // dataFormat untouched here.
            dataType = type;
            AllowsInfinity = true;
            switch (GetDataType()) {
                case NumericDataType.Real:
                    defaultString = "0.0";
                    dataFormat = DataFormat.Real;
                    break;
                case NumericDataType.Integer:
                    defaultString = "0";
                    dataFormat = DataFormat.Integer;
                    break;
            }
        }

        /// <summary>
        /// Initializes a new instance of the NumericProperty class with an initial expression value.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="initialExpression"></param>
        public NumericProperty(string name, NumericDataType type, string initialExpression) : this(name, type) {
            // Runs after the chained constructor, so the given expression replaces the "0.0" or
            // "0" chosen there.
            defaultString = initialExpression;
        }

        /// <summary>
        /// Create a new property instance from this definition.
        /// </summary>
        /// <param name="workspace"></param>
        /// <returns></returns>
        public override PropertyInstance CreateInstance(TableRow workspace) {
            // Instances are UnitizedNumericProperty objects bound to this definition and the row.
            // CopyFrom(PropertyInstance) and LoadDefaultValueFrom cast back to that type.
            return new UnitizedNumericProperty(this, workspace);
        }

        /// <inheritdoc />
        public override string GetGridObjectClassName() {
            // Real and Integer have their own class names; any other data type falls back to the
            // generic numeric name.
            switch (GetDataType()) {
                case NumericDataType.Real:
                    return ResourceStrings.RealPropertyClassName();
                case NumericDataType.Integer:
                    return ResourceStrings.IntegerPropertyClassName();
                default:
                    return ResourceStrings.NumericPropertyClassName();
            }
        }

        /// <inheritdoc />
        public override string GetGridObjectDescription() {
            switch (GetDataType()) {
                case NumericDataType.Real:
                    return ResourceStrings.RealPropertyLongDescription();
                case NumericDataType.Integer:
                    return ResourceStrings.IntegerPropertyLongDescription();
                default:
                    return ResourceStrings.NumericPropertyLongDescription();
            }
        }

        /// <inheritdoc />
        public override TreeItem GetGridItemProperties(ContextFlags workspace) {
            // When infinity is allowed, the default value editor is an editable list whose only
            // choice is "Infinity". Otherwise it uses the plain feel, and the choices callback
            // below returns null.
            var infinityInList = AllowsInfinity ? PropertyGridFeel.editlist : PropertyGridFeel.none;
            return new TreeItem(Name, CategoryName, DefaultString, null,
                infinityInList, GetDisplayName(workspace), Description,
                new DelegatedProperty<string>(() => {
                    return DefaultString;
                }, value => {
                    DefaultString = value;
                }, () => {
                    if (!AllowsInfinity) {
                        return null;
                    }
                    return new string[] { "Infinity" };
                }));
        }

        /// <summary>
        /// A new provider is built on every read, so it always carries the current AllowsInfinity
        /// value.
        /// </summary>
        internal override IValueLookup ValueProvider => new InfinityValueProvider(AllowsInfinity);

        /// <inheritdoc />
        public override bool CanBeReferencedAsSwitchProperty => true;

        /// <summary>
        /// Numeric data type of the property
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public NumericDataType GetDataType() {
            return dataType;
        }

        /// <summary>
        /// Numeric data type of the property
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public void SetDataType(NumericDataType value) {
            dataType = value;
            // Raises the change even when the value is the same. The NumericDataFormat setter
            // relies on this call and then raises its own change on top.
            Changed("DataType", null);
        }

        /// <summary>
        /// Empty means no display format. The grid validates edits with ValidateDisplayFormat, and
        /// XML writes the value only for real data.
        /// </summary>
        string displayFormat = string.Empty;

        /// <summary>
        /// Display format for the property
        /// </summary>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public string DisplayFormat {
            get {
                return displayFormat;
            }
            set {
                // Only an actual change stores the value. It then fires the generic change and the
                // display-format notification; ChangeNotifier may be null, and then only Changed
                // runs.
                if (displayFormat != value) {
                    displayFormat = value;
                    Changed("DisplayFormat", null);
                    ChangeNotifier?.NotifyPropertyDefinitionDisplayFormatChanged(this);
                }
            }
        }

        /// <summary>
        /// Type of units (if any)
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public NumericPropertyUnitType GetUnitType() {
            return unitType;
        }

        /// <summary>
        /// Type of units (if any)
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public void SetUnitType(NumericPropertyUnitType value) {
            // For any kind other than PropertyReferenced, the stored name is cleared and the link
            // is re-resolved. The assignment below runs afterwards, so any unitType change made
            // inside that call is overwritten by value.
            if (value != NumericPropertyUnitType.PropertyReferenced) {
                SetUnitTypePropertyName(null);
            }
            unitType = value;
            // Every call resets the default sub-type to 0, because a sub-type index belongs to one
            // unit kind. That setter also notifies the owner definitions.
            SetDefaultUnitSubType(0);
            Changed("UnitType", null);
        }

        /// <summary>
        /// Property that supplies the unit type
        /// </summary>
        private PropertyDefinition unitTypeProperty;

        /// <summary>
        /// Property that supplies the unit type
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public PropertyDefinition GetUnitTypeProperty() {
            return unitTypeProperty;
        }

        /// <summary>
        /// Property that supplies the unit type
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public void SetUnitTypeProperty(PropertyDefinition value) {
            // The old link is kept to decide whether to raise a change. A non-null value forces
            // unitType to PropertyReferenced directly, without SetUnitType, so the sub-type is not
            // reset. A null value leaves unitType as it was.
            PropertyDefinition oldValue = unitTypeProperty;
            unitTypeProperty = value;
            if (value != null) {
                unitType = NumericPropertyUnitType.PropertyReferenced;
            }

            if (unitTypeProperty != oldValue) {
                Changed("UnitTypeProperty", null);
            }
        }

        /// <summary>
        /// Name of the property that supplies the unit type
        /// </summary>
        private string unitTypePropertyName;

        /// <summary>
        /// Name of the property that supplies the unit type
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public string GetUnitTypePropertyName() {
            // A resolved property takes priority over the stored text, so the name reported is the
            // linked property's current name. The stored name is only returned while nothing is
            // resolved.
            if (GetUnitTypeProperty() != null) {
                return GetUnitTypeProperty().Name;
            }
            return unitTypePropertyName;
        }

        /// <summary>
        /// Name of the property that supplies the unit type
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public void SetUnitTypePropertyName(string value) {
            // Stores the name first, then resolves it among the owner's properties. Without owner
            // definitions the link becomes null and only the name remains, so a non-empty name
            // then counts as invalid until Refresh resolves it again.
            unitTypePropertyName = value;
            PropertyDefinition property = null;
            if (OwnerDefinitions != null) {
                property = OwnerDefinitions.FindProperty(unitTypePropertyName, FactoryFlag.Flag0);
            }

            SetUnitTypeProperty(property);
        }

        /// <summary>
        /// Default unit sub-type for the property
        /// </summary>
        private int defaultUnitSubType;

        /// <summary>
        /// Whether a unit type property name is set but no longer resolves to a property
        /// </summary>
        /// <returns></returns>
        [global::System.Runtime.CompilerServices.SpecialName]
        bool IsUnitTypePropertyInvalid() {
            // Example: the name "Rate" with no resolved property gives true. A null or empty name,
            // or any resolved property, gives false.
            if (GetUnitTypeProperty() != null || string.IsNullOrEmpty(unitTypePropertyName)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Build a list of properties that can supply the unit type.
        /// </summary>
        /// <returns></returns>
        [global::System.Runtime.CompilerServices.SpecialName]
        string[] GetUnitTypePropertyChoices() {
            // Offers state reference properties, enum properties whose enum type is UnitType, and
            // element reference properties whose element class carries HasUnitsAttribute. No other
            // property kind is listed. The loop reads OwnerDefinitions directly, so it needs an
            // owner.
            List<string> choices = new List<string>();
            foreach (PropertyDefinition o in OwnerDefinitions.GetProperties()) {
                // Find properties with access to UnitType
                if (o is Definitions.StateReferenceProperty) {
                    choices.Add(o.Name);
                }
                else if (o is EnumProperty) {
                    EnumProperty ep = o as EnumProperty;
                    if (ep.GetEnumType() == typeof(UnitType)) {
                        choices.Add(o.Name);
                    }
                }
                else if (o is LogExpressions.ElementReferenceProperty) {
                    LogExpressions.ElementReferenceProperty pp = o as LogExpressions.ElementReferenceProperty;
                    Type t = pp.ElementClassType;
                    if (t != null) {
                        // GetCustomAttributes(false) ignores inherited attributes, so only a
                        // HasUnitsAttribute declared on the class itself counts. The break adds
                        // each property name at most once.
                        object[] attributes = t.GetCustomAttributes(false);
                        foreach (object attribute in attributes) {
                            if (attribute is HasUnitsAttribute) {
                                choices.Add(o.Name);
                                break;
                            }
                        }
                    }
                }
            }

            return choices.ToArray();
        }

        /// <summary>
        /// Determines the current unit type specified by this property (if unit type is property-referenced, 
        /// determines the current type bound to the element).
        /// </summary>
        /// <param name="ws"></param>
        /// <returns></returns>
        public UnitType ResolveUnitType(TableRow ws) {
            // For PropertyReferenced, the row is asked for the unit kind bound through
            // unitTypeProperty, and the out parameter replaces the initial value of result. If the
            // row cannot supply one, or the kind is fixed, the mapped base kind is returned; for
            // PropertyReferenced that is Unspecified.
            if (unitType == NumericPropertyUnitType.PropertyReferenced) {
                UnitType result = GetBaseUnitType();
                if (ws.TryGetUnitType(this, unitTypeProperty, out result)) {
                    return result;
                }
            }

            return GetBaseUnitType();
        }

        /// <summary>
        /// Type of units (if any)
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public UnitType GetBaseUnitType() {
            // Maps each fixed kind to its UnitType one to one; TravelAcceleration maps to
            // UnitType.TravelAccel. PropertyReferenced and any unlisted value fall to Unspecified.
            switch (unitType) {
                case NumericPropertyUnitType.Unspecified:
                    return UnitType.Unspecified;
                case NumericPropertyUnitType.Time:
                    return UnitType.Time;
                case NumericPropertyUnitType.TravelRate:
                    return UnitType.TravelRate;
                case NumericPropertyUnitType.TravelAcceleration:
                    return UnitType.TravelAccel;
                case NumericPropertyUnitType.Length:
                    return UnitType.Length;
                case NumericPropertyUnitType.Currency:
                    return UnitType.Currency;
                case NumericPropertyUnitType.CurrencyPerTimeUnit:
                    return UnitType.CurrencyPerTimeUnit;
                case NumericPropertyUnitType.Area:
                    return UnitType.Area;
                case NumericPropertyUnitType.AreaRate:
                    return UnitType.AreaRate;
                case NumericPropertyUnitType.Volume:
                    return UnitType.Volume;
                case NumericPropertyUnitType.VolumeFlowRate:
                    return UnitType.VolumeFlowRate;
                case NumericPropertyUnitType.Weight:
                    return UnitType.Weight;
                case NumericPropertyUnitType.WeightFlowRate:
                    return UnitType.WeightFlowRate;
                default:
                    return UnitType.Unspecified;
            }
        }

        /// <summary>
        /// Default unit sub-type for the property
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public int GetDefaultUnitSubType() {
            return defaultUnitSubType;
        }

        /// <summary>
        /// Default unit sub-type for the property
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public void SetDefaultUnitSubType(int value) {
            // Notifies even when the value is unchanged. The owner callback receives the owner
            // definitions both as the context and as the definitions, together with the old and
            // new sub-type.
            int oldValue = defaultUnitSubType;
            defaultUnitSubType = value;
            Changed("DefaultUnitSubType", null);
            OwnerDefinitions?.OnDefaultUnitSubTypeChanged(this, OwnerDefinitions, oldValue, defaultUnitSubType);
        }

        /// <summary>
        /// Set the sub-type associated with the property
        /// </summary>
        /// <param name="value"></param>
        /// <param name="defs"></param>
        public void SetDefaultUnitSubTypeIn(int value, ContextFlags defs) {
            // The effective sub-type is read first so the notification can report it. When defs is
            // the owner, the value becomes the definition-wide default. Any other context gets an
            // override on its own node, and the owner default stays as it was.
            int oldSubType = GetDefaultUnitSubTypeFor(defs);
            if (defs == OwnerDefinitions) {
                // Just set the default sub-type, so it applies everywhere
                SetDefaultUnitSubType(value);
                // The owner's node value is cleared to null because GetDefaultUnitSubTypeFor
                // returns the first node value it finds, and a leftover value would shadow the new
                // default.
                defs.PropertyNodes[propertyKey].SetUnitSubType((int?)null);
                return;
            }
            // Example: with an owner default of 0, setting 2 for a derived context stores 2 on
            // that context's node. Other contexts still resolve to 0.
            defs.PropertyNodes[propertyKey].SetUnitSubType(value);
            defs?.OnDefaultUnitSubTypeChanged(this, defs, oldSubType, value);
        }

        /// <summary>
        /// Gets the unit sub-type that applies for the given definitions
        /// </summary>
        /// <returns></returns>
        public int GetDefaultUnitSubTypeFor(ContextFlags defs) {
            // Walks from this property's node in defs up through its parent nodes and takes the
            // first explicit sub-type. If no node has one, or no node is found, the definition
            // default is used. Example: node without a value, parent with 3, gives 3.
            for (PropertyBagNode pu = FindPropertyNode(propertyKey, defs); pu != null; pu = pu.GetParentNode()) {
                if (pu.GetUnitSubType().HasValue) {
                    return pu.GetUnitSubType().Value;
                }
            }
            return GetDefaultUnitSubType();
        }

        /// <summary>
        /// Check to see if this property is a Units property
        /// </summary>
        /// <returns></returns>
        public static bool IsUnitsPropertyName(string name) {
            // Checks only the suffix: "Speed.Units" gives true and "Speed" gives false. A null
            // name throws.
            return name.EndsWith(".Units");
        }

        /// <summary>
        /// Convert the given property name to the corresponding .Units as needed
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string ToUnitsPropertyName(string name) {
            // Inverse of FromUnitsPropertyName: "Speed" becomes "Speed.Units".
            return name + ".Units";
        }

        /// <summary>
        /// Convert a valid Units property name back to the name of the property it belongs to
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string FromUnitsPropertyName(string name) {
            if (IsUnitsPropertyName(name)) {
                // Cuts off the six-character suffix, so "Speed.Units" gives "Speed". A name
                // without the suffix gives null, not the input.
                return name.Substring(0, name.Length - ".Units".Length);
            }
            return null;
        }

        /// <summary>
        /// Check to see if infinity is allowed for this property
        /// Can only be set if data type is real
        /// </summary>
        /// <returns></returns>
        [global::System.Runtime.CompilerServices.SpecialName]
        public bool IsInfinityAllowed() {
            return AllowsInfinity;
        }

        /// <summary>
        /// Check to see if infinity is allowed for this property
        /// Can only be set if data type is real
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public void SetInfinityAllowed(bool value) {
            // Stores the flag and notifies under the name "InfinityInList". GetGridItemProperties
            // and ValueProvider read the field on their next call.
            AllowsInfinity = value;
            Changed("InfinityInList", null);
        }

        /// <inheritdoc/>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public NumericFormat NumericDataFormat {
            get {
                // Only Integer reads as NumericFormat.Integer; Real and any other data type read
                // as Real.
                if (GetDataType() == NumericDataType.Integer) {
                    return NumericFormat.Integer;
                }
                return NumericFormat.Real;
            }
            set {
                // Any format other than Integer sets Real. SetDataType has already raised
                // DataType, and NumericDataFormat is raised in addition.
                if (value == NumericFormat.Integer) {
                    SetDataType(NumericDataType.Integer);
                }
                else {
                    SetDataType(NumericDataType.Real);
                }
                Changed("NumericDataFormat", null);
            }
        }

        /// <summary>
        /// Whether the property should have the concrete units appended to the display name.
        /// Defaults to <c>true</c> when NumericDataFormat is real and the property has associated measurement units.
        /// <br/>This can be overridden in a derived property definition if additional conditions need to be made.
        /// </summary>
        public virtual bool FormatDisplayNameWithUnits {
            get {
                // True for real data whether or not units are set; FormattedDisplayName adds the
                // unit check.
                return NumericDataFormat == NumericFormat.Real;
            }
        }

        /// <inheritdoc/>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public override string FormattedDisplayName {
            get {
                string result = base.FormattedDisplayName;
                // With real data and a unit kind set, the base name passes through SplitCamelCase,
                // and the unit name for the owner's effective sub-type is added in parentheses.
                // PropertyReferenced also passes this check, and its unit name is then looked up
                // for UnitType.Unspecified.
                if (FormatDisplayNameWithUnits && GetUnitType() != TM.Unspecified) {
                    result = string.Format("{0} ({1})", StringExtensions.SplitCamelCase(result), UnitConversions.UnitName(GetBaseUnitType(), GetDefaultUnitSubTypeFor(OwnerDefinitions)));
                }
                return result;
            }
        }

        /// <summary>
        /// Add to the item list but make sure we don't add if no units are specified
        /// </summary>
        /// <param name="list"></param>
        /// <param name="workspace"></param>
        protected void AddUnitPropertyItems(TreeItemList list, Bindings.ObjectDefinition workspace) {
            // Units
            TreeItem mainCategory = list.FindOrAdd(ResourceStrings.MainCategoryName());
            // The unit kind item. Its callback comparing NumericDataFormat with Real ties it to
            // real data, and setting it goes through SetUnitType, which resets the default
            // sub-type to 0.
            list.Add(new TreeItem(ResourceStrings.ExpressionUnitTypeItemName(), mainCategory, GetUnitType(), NumericPropertyUnitType.Unspecified, PropertyGridFeel.none, ResourceStrings.ExpressionUnitTypeItemDescription(),
                new DelegatedProperty<NumericPropertyUnitType>(
                    () => {
                        return GetUnitType();
                    },
                    value => {
                        SetUnitType(value);
                    },
                    null, null, null,
                    () => {
                        return NumericDataFormat == NumericFormat.Real;
                    },
                    null, null, null)));

            // Default units
            ContextFlags propertyDefinitions = null;
            // The context for the effective sub-type starts as the workspace's group for this
            // property's group key. It is replaced by the owner definitions whenever they have an
            // Owner object, and stays null if neither applies.
            if (workspace != null) {
                propertyDefinitions = workspace.GetPropertyGroupDefinition(OwnerDefinitions.GroupKey);
            }
            if (OwnerDefinitions.Owner != null) {
                propertyDefinitions = OwnerDefinitions;
            }

            // We don't want the default to be editable if this unit type is inherited from another object
            TreeItem defaultUnitType = new TreeItem(ResourceStrings.ExpressionUnitSubTypeName(), mainCategory, UnitConversions.UnitName(GetBaseUnitType(), GetDefaultUnitSubTypeFor(propertyDefinitions)),
                UnitConversions.UnitName(GetBaseUnitType(), 0), PropertyGridFeel.list, ResourceStrings.ExpressionUnitSubTypeDescription(), new DelegatedProperty<string>(() => {
                    // With no workspace, a workspace that owns this definition, or a local
                    // definition, the item reads and writes the definition-wide default. Otherwise
                    // it shows the effective value for that context and writes an override only
                    // there.
                    if (workspace == null || IsOwnedBy(workspace) || IsLocallyDefined()) {
                        return UnitConversions.UnitName(GetBaseUnitType(), GetDefaultUnitSubType());
                    }
                    return UnitConversions.UnitName(GetBaseUnitType(), GetDefaultUnitSubTypeFor(propertyDefinitions));
                }, value => {
                    if (workspace == null || IsOwnedBy(workspace) || IsLocallyDefined()) {
                        // A negative id from FindUnitId is clamped to 0 before it is stored.
                        SetDefaultUnitSubType(Math.Max(0, UnitConversions.FindUnitId(GetBaseUnitType(), value, false)));
                        return;
                    }
                    SetDefaultUnitSubTypeIn(Math.Max(0, UnitConversions.FindUnitId(GetBaseUnitType(), value, false)), propertyDefinitions);
                }, null, () => {
                    // The unit name list is filtered by the currency settings of the owning
                    // object. For a table owner, that object is the parent of its data source's
                    // output table. If neither case applies, a null source is passed.
                    Calendars.CallbackSource source = null;
                    Bindings.ObjectDefinition owner = OwnerDefinitions.Owner;
                    Storage.ObjectDefinition objectDefinition = owner as Storage.ObjectDefinition;
                    if (objectDefinition != null) {
                        source = objectDefinition.GetCurrencySettings();
                    }
                    else {
                        Tables.TableDefinition table = owner as Tables.TableDefinition;
                        if (table != null) {
                            objectDefinition = table.DataSource.GetOutputTable().Parent;
                            if (objectDefinition != null) {
                                source = objectDefinition.GetCurrencySettings();
                            }
                        }
                    }
                    return UnitConversions.UnitNames(GetBaseUnitType(), (ComponentExtensions.ICurrencyFilterProvider)source, UnitConversions.UnitNameStyle.Abbreviated);
                }, null, () => {
                    // Tied to real data with a fixed unit kind, because both Unspecified and
                    // PropertyReferenced map to UnitType.Unspecified in GetBaseUnitType.
                    return NumericDataFormat == NumericFormat.Real && GetUnitType() != TM.Unspecified && GetUnitType() != TM.PropertyReferenced;
                }, () => {
                    return true;
                }, null, null));
            // When the definition is not local, the item is marked read-only, regardless of the
            // workspace branches in its setter.
            if (!IsLocallyDefined()) {
                defaultUnitType.SetReadOnly(true);
            }
            list.Add(defaultUnitType);

            // Type
            list.Add(new TreeItem(ResourceStrings.UnitTypePropertyName(), mainCategory, GetUnitTypePropertyName(), string.Empty,
                PropertyGridFeel.editlist,
                ResourceStrings.UnitTypePropertyDesc(), new DelegatedProperty<string>(
                    () => {
                        return GetUnitTypePropertyName();
                    },
                    value => {
                        // Entering a name stores it and tries to resolve it at once. An unknown
                        // name is still stored, and the validation callback below then returns
                        // "Invalid property".
                        SetUnitTypePropertyName(value);
                    },
                    null,
                    () => {
                        return GetUnitTypePropertyChoices();
                    },
                    () => {
                        // Returns null, meaning no message, unless a name is set that does not
                        // resolve.
                        if (!IsUnitTypePropertyInvalid()) {
                            return null;
                        }
                        return "Invalid property";
                    },
                    () => {
                        // This item is tied to real data whose unit kind is PropertyReferenced.
                        return NumericDataFormat == NumericFormat.Real && GetUnitType() == TM.PropertyReferenced;
                    },
                    null, null, null)));
        }

        /// <inheritdoc/>
        public override TreeItemList GetGridPropertyItemList(TreeItemList list, Bindings.ObjectDefinition workspace) {
            // Base items come first, then the format item, display format for real table columns,
            // and unit items for real data. The main category is found or added once, and every
            // item shares it.
            base.BuildGridPropertyItemList(list, workspace);
            TreeItem mainCategory = list.FindOrAdd(ResourceStrings.MainCategoryName());

            // Internal numeric format
            list.Add(new TreeItem(ResourceStrings.NumericDataFormatName(), mainCategory, NumericDataFormat, NumericFormat.Real, PropertyGridFeel.none,
                ResourceStrings.NumericDataFormatDescription(),
                new DelegatedProperty<NumericFormat>(() => {
                    return NumericDataFormat;
                }, value => {
                    // Switching the format changes dataType, which decides whether display-format
                    // and unit items are built the next time the list is produced.
                    NumericDataFormat = value;
                }, null, null, null, null, null, null, null)));


            // Display format
            if (GetDataType() == NumericDataType.Real && IsTableColumn()) {
                // Only real properties that are table columns get a display format item.
                list.Add(new TreeItem(ResourceStrings.PropertyDisplayFormatName(), mainCategory, DisplayFormat, string.Empty, PropertyGridFeel.edit, ResourceStrings.PropertyDisplayFormatDescription(),
                    new DelegatedProperty<string>(() => {
                        return DisplayFormat;
                    }, value => {
                        DisplayFormat = value;
                    }, (string input, ref string message) => {
                        return ValidateDisplayFormat(input, ref message);
                    }, null, null, null, null, null, null)));
            }

            // Units
            if (GetDataType() == NumericDataType.Real) {
                AddUnitPropertyItems(list, workspace);
            }

            return list;
        }

        bool ValidateDisplayFormat(string input, ref string message) {
            // Accepts blank input, "N" or "F", or N or F followed only by digits, case-insensitive
            // after trimming. Example: " f3 " becomes "F3" and passes; "N2.5" and "X1" fail and
            // fill in the message.
            if (string.IsNullOrWhiteSpace(input)) {
                return true;
            }
            string up = input.Trim().ToUpperInvariant();
            if (up == "N" || up == "F") {
                return true;
            }
            if (up.StartsWith("N") || up.StartsWith("F")) {
                if (up.Length > 1) {
                    if (up.Substring(1).All(char.IsDigit)) {
                        return true;
                    }
                }
            }
            message = "Invalid display format. Must be N or F, optionally followed by a number (e.g., N2, F3).";
            return false;
        }

        /// <inheritdoc />
        public override void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions filter, Storage.ObjectDefinition element) {
            // When tables are not among the requested choices and this property is a table column,
            // RandomRow and Sum are added as preferred functions before the base class adds its
            // choices.
            if (!filter.HasFlag(AutoCompleteOptions.IncludeTables) && IsTableColumn()) {
                AutoCompleteChoice randomRow = new AutoCompleteChoice(ReferenceNames.RandomRowKeyword, AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForTablePropertyFunctionRandomRow, "RandomRow[( stream )]");
                randomRow.SetPreferred(true);
                choices.Add(randomRow);
                AutoCompleteChoice sum = new AutoCompleteChoice("Sum( startingRow , endingRow )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForTablePropertyFunctionSum, "Sum( startingRow , endingRow [, condition] )");
                sum.SetPreferred(true);
                choices.Add(sum);
            }

            base.GetAutoCompleteChoices(choices, filter, element);
        }

        /// <inheritdoc />
        public override string XmlTypeName {
            get {
                // Only an object of exactly this type is written as "RealProperty" or
                // "IntegerProperty". Subclasses, and data types other than Real or Integer, keep
                // the base element name.
                if (GetType() == typeof(NumericProperty)) {
                    switch (GetDataType()) {
                        case NumericDataType.Real:
                            return "RealProperty";
                        case NumericDataType.Integer:
                            return "IntegerProperty";
                    }
                }
                return base.XmlTypeName;
            }
        }

        /// <inheritdoc />
        protected override void WriteXmlAttributes(XmlWriter xmlWriter, ItemsDocumentWriter save, ContextFlags workspace) {
            base.WriteXmlAttributes(xmlWriter, save, workspace);
            // PropertyReferenced is not written as UnitType; the link is written as
            // UnitTypeProperty, and only when it is resolved. DefaultUnits is written as a unit
            // name, not an index, and only when it is nonzero.
            if (GetUnitType() != TM.Unspecified && GetUnitType() != NumericPropertyUnitType.PropertyReferenced) {
                XmlFormatter.WriteAttribute(xmlWriter, "UnitType", GetUnitType().ToString());
            }
            if (GetUnitTypeProperty() != null) {
                XmlFormatter.WriteAttribute(xmlWriter, "UnitTypeProperty", GetUnitTypeProperty().Name);
            }
            if (GetDefaultUnitSubType() != 0) {
                XmlFormatter.WriteAttribute(xmlWriter, "DefaultUnits", UnitConversions.UnitName(GetBaseUnitType(), GetDefaultUnitSubType()));
            }
            // The display format is written only for real data with a non-empty format.
            if (NumericDataFormat == NumericFormat.Real && !string.IsNullOrEmpty(DisplayFormat)) {
                XmlFormatter.WriteAttributeIfNotEmpty(xmlWriter, "DisplayFormat", DisplayFormat.ToString());
            }
        }

        /// <inheritdoc />
        protected override void ReadXmlAttributes(XmlReader xmlReader, XmlReadContext load, ContextFlags workspace) {
            base.ReadXmlAttributes(xmlReader, load, workspace);
            // Order matters. SetUnitType resets the sub-type to 0, and DefaultUnits is looked up
            // under the current base unit kind, so UnitType is read first. A resolved
            // UnitTypeProperty then switches unitType to PropertyReferenced.
            XmlFormatter.ReadBoolAttribute<NumericPropertyUnitType>(xmlReader, "UnitType", value => {
                SetUnitType(value);
            });
            string unitTypePropertyValue = xmlReader.GetAttribute("UnitTypeProperty");
            if (!string.IsNullOrEmpty(unitTypePropertyValue)) {
                SetUnitTypePropertyName(unitTypePropertyValue);
            }
            string defaultUnits = xmlReader.GetAttribute("DefaultUnits");
            if (!string.IsNullOrEmpty(defaultUnits)) {
                // The stored unit name is turned back into an index for the base unit kind in
                // effect at this point.
                SetDefaultUnitSubType(UnitConversions.FindUnitId(GetBaseUnitType(), defaultUnits, false));
            }
            string displayFormatValue = xmlReader.GetAttribute("DisplayFormat");
            if (!string.IsNullOrEmpty(displayFormatValue)) {
                // Goes through the property setter, so the change notifications fire.
                DisplayFormat = displayFormatValue;
            }
        }

        /// <inheritdoc />
        public override void Refresh(RefreshReason context) {
            // See if we need to regenerate the UnitTypeProperty link
            if (context == RefreshReason.Partial || IsUnitTypePropertyInvalid()) {
                // On a partial refresh, or when the name no longer resolves, resolution runs again
                // with the current name against the owner's current properties.
                SetUnitTypePropertyName(GetUnitTypePropertyName());
            }

            base.Refresh(context);
        }

        /// <inheritdoc />
        public override void UpdateForParentObjectPropertyChange(PropertyDefinition changedProp, ChangeScope action) {
            // See if the UnitTypeProperty has been removed
            if (action == ChangeScope.Scope0 && changedProp == unitTypeProperty) {
                // When the linked property itself changes with Scope0, its name is resolved again
                // against the owner's current properties.
                SetUnitTypePropertyName(GetUnitTypePropertyName());
            }
            base.UpdateForParentObjectPropertyChange(changedProp, action);
        }

        /// <summary>
        /// Shared by all definitions; NativeObjectTypeConverter returns them for integer and real
        /// data.
        /// </summary>
        private static readonly IntegerTextConverter integerConverter = new IntegerTextConverter();
        private static readonly DoubleTextConverter realConverter = new DoubleTextConverter();

        /// <inheritdoc />
        public override bool IsSamePropertyType(PropertyDefinition other) {
            // Two objects of exactly NumericProperty type are compared only by data format, so
            // real and integer count as different. Subclasses and other property kinds use the
            // base comparison.
            if (GetType() == typeof(NumericProperty) && other.GetType() == typeof(NumericProperty)) {
                if (other is NumericProperty prop) {
                    return dataFormat == prop.dataFormat;
                }
            }
            return base.IsSamePropertyType(other);
        }

        /// <inheritdoc/>
        public override System.Type NativeObjectType {
            // Real maps to double and Integer to int; any other data type uses the base type.
            get {
                switch (GetDataType()) {
                    case NumericDataType.Real: return typeof(double);
                    case NumericDataType.Integer: return typeof(int);
                }
                return base.NativeObjectType;
            }
        }

        /// <inheritdoc />
        public override TypeConverter NativeObjectTypeConverter {
            get {
                if (GetDataType() == NumericDataType.Integer) {
                    return integerConverter;
                }
                if (GetDataType() == NumericDataType.Real) {
                    return realConverter;
                }
                return base.NativeObjectTypeConverter;
            }
        }

        /// <inheritdoc />
        public override void CopyFrom(PropertyDefinition other) {
            // The unit kind is copied before the sub-type because SetUnitType resets the sub-type
            // to 0.
            NumericProperty op = other as NumericProperty;
            if (op != null) {
                SetUnitType(op.GetUnitType());
                SetDefaultUnitSubType(op.GetDefaultUnitSubType());
            }

            base.CopyFrom(other);
        }

        /// <inheritdoc />
        public override void CopyFrom(PropertyInstance other) {
            UnitizedNumericProperty op = other as UnitizedNumericProperty;
            if (op != null) {
                // The instance's Value becomes this definition's default expression before the
                // base copy runs.
                DefaultString = op.Value;
            }

            base.CopyFrom(other);
        }

        /// <inheritdoc />
        public override object LoadDefaultValueFrom(PropertyInstance value, ContextFlags workspace) {
            // If the instance's integer value equals its default, the sub-type is left alone and
            // the tuple holds -1 markers and a null context. Otherwise the effective sub-type for
            // the workspace is saved, the value becomes that context's override, and the tuple
            // records the old sub-type, the new value and the context.
            object defValue = base.LoadDefaultValueFrom(value, workspace);
            UnitizedNumericProperty mPValue = value as UnitizedNumericProperty;
            if (mPValue.GetIntegerValue() == mPValue.GetDefaultValue()) {
                return Tuple.Create(-1, -1, (ContextFlags)null, defValue);
            }
            int previousSubType = GetDefaultUnitSubTypeFor(workspace);
            SetDefaultUnitSubTypeIn(mPValue.GetIntegerValue(), workspace);
            return Tuple.Create(previousSubType, mPValue.GetIntegerValue(), workspace, defValue);
        }

        /// <inheritdoc />
        public override object RestoreDefaultValue(object value) {
            // Only the tuple shape built by LoadDefaultValueFrom is accepted; anything else
            // returns null. A -1 or a null context skips the sub-type restore. The returned tuple
            // has the loaded value first and the old sub-type second, so passing it back in
            // applies the loaded value again.
            if (value is Tuple<int, int, ContextFlags, object> previousSubType) {
                int restorePrevSubType = previousSubType.Item1;
                int restorePrevValue = previousSubType.Item2;
                ContextFlags restoreNodeObject = previousSubType.Item3;
                object restoreDefValue = previousSubType.Item4;
                if (restoreNodeObject != null && restorePrevSubType != -1) {
                    SetDefaultUnitSubTypeIn(restorePrevSubType, restoreNodeObject);
                }
                restoreDefValue = base.RestoreDefaultValue(restoreDefValue);

                return Tuple.Create(restorePrevValue, restorePrevSubType, restoreNodeObject, restoreDefValue);
            }
            return null;
        }

        /// <inheritdoc />
        public IUnitBase DefaultUnit {
            get {
                // Built on first use and then cached. It is created with the base unit kind
                // current at that moment and works on the definition-wide default sub-type; it is
                // not rebuilt when the unit kind changes later.
                if (defaultUnit == null) {
                    var type = GetBaseUnitType();
                    defaultUnit = UnitAdapterFactory<NumericProperty>.CreateAdapter(type, this, x => x.GetDefaultUnitSubType(), (x, y) => x.SetDefaultUnitSubType(y));
                }
                return defaultUnit;
            }
        }
        private IUnitBase defaultUnit;

        /// <inheritdoc />
        public IUnitBase GetDefaultUnit(IPropertyDefinitions nodeDefinitions) {
            // Unlike DefaultUnit, a new adapter is built on each call and reads and writes the
            // sub-type for the given context. An argument that is not ContextFlags becomes a null
            // context.
            var type = GetBaseUnitType();
            ContextFlags context = nodeDefinitions as ContextFlags;
            return UnitAdapterFactory<NumericProperty>.CreateAdapter(type, this, x => x.GetDefaultUnitSubTypeFor(context), (x, y) => x.SetDefaultUnitSubTypeIn(y, context));
        }

        DorvetecUnitType IUnitizedPropertyDefinition.UnitType {
            set {
                IUnitizedPropertyDefinition me = this;
                // The old link name is read before SetUnitType, because that call clears it for
                // any kind but PropertyReferenced. Setting Unspecified while a link existed puts
                // the link back, which switches the kind to PropertyReferenced again.
                string oldUnitTypeProperty = me.UnitTypeProperty;
                SetUnitType(ComponentExtensions.UnitConversions.ToPropertyUnitType(value));
                if (value == DorvetecUnitType.Unspecified && oldUnitTypeProperty != null) {
                    // Restore the references
                    me.UnitTypeProperty = oldUnitTypeProperty;
                }
            }
            get {
                return ComponentExtensions.UnitConversions.ToDorvetecUnitType(GetUnitType());
            }
        }

        string IUnitizedPropertyDefinition.UnitTypeProperty {
            set {
                // Forces PropertyReferenced, which resets the default sub-type to 0, then stores
                // and resolves the name.
                SetUnitType(NumericPropertyUnitType.PropertyReferenced);
                SetUnitTypePropertyName(value);
            }
            get {
                // Returns null when the units are not property-referenced, and an empty string
                // when they are but no name is set, so callers can tell the two cases apart.
                NumericPropertyUnitType type = GetUnitType();
                if (type == NumericPropertyUnitType.PropertyReferenced) {
                    if (string.IsNullOrWhiteSpace(GetUnitTypePropertyName())) {
                        return string.Empty;
                    }
                    return GetUnitTypePropertyName();
                }
                return null;
            }
        }

        /// <summary>
        /// Types of available measurement units.
        /// </summary>
        [global::System.Reflection.Obfuscation(Exclude = true)]
        public enum NumericPropertyUnitType : int {
            /// <summary>
            /// No units specified
            /// </summary>
            Unspecified = 0,
            /// <summary>
            /// Time units (<see cref="GalteZa.DorvetecUnitType.Time"/>)
            /// </summary>
            Time = 1,
            /// <summary>
            /// Movement rate (<see cref="GalteZa.DorvetecUnitType.TravelRate"/>)
            /// </summary>
            TravelRate = 2,
            /// <summary>
            /// Travel acceleration (<see cref="GalteZa.DorvetecUnitType.TravelAcceleration"/>) 
            /// </summary>
            TravelAcceleration = 3,
            /// <summary>
            /// Length units (<see cref="GalteZa.DorvetecUnitType.Length"/>)
            /// </summary>
            Length = 4,
            /// <summary>
            /// Currency (<see cref="GalteZa.DorvetecUnitType.Currency"/>)
            /// </summary>
            Currency = 5,
            /// <summary>
            /// Currency per time unit (<see cref="GalteZa.DorvetecUnitType.CurrencyPerTimeUnit"/>)
            /// </summary>
            CurrencyPerTimeUnit = 6,
            /// <summary>
            /// Area units (<see cref="GalteZa.DorvetecUnitType.Area"/>)
            /// </summary>
            Area = 7,
            /// <summary>
            /// Area rate units (<see cref="GalteZa.DorvetecUnitType.AreaRate"/>)
            /// </summary>
            AreaRate = 8,
            /// <summary>
            /// Volume units (<see cref="GalteZa.DorvetecUnitType.Volume"/>)
            /// </summary>
            Volume = 9,
            /// <summary>
            /// Volume flow rate units (<see cref="GalteZa.DorvetecUnitType.VolumeFlowRate"/>)
            /// </summary>
            VolumeFlowRate = 10,
            /// <summary>
            /// Weight units (<see cref="GalteZa.DorvetecUnitType.Weight"/>)
            /// </summary>
            Weight = 11,
            /// <summary>
            /// Weight flow rate units (<see cref="GalteZa.DorvetecUnitType.WeightFlowRate"/>)
            /// </summary>
            WeightFlowRate = 12,
            /// <summary>
            /// The units type can be specified by an associated ElementTable number row property.
            /// </summary>
            PropertyReferenced = 13,
        }
    }
}
