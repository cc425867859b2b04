/*
 * Models one state variable at design time. It holds the state's name, data type and initial
 * value, which is a double or, for date-time states, a separate date. It also holds units,
 * optional array dimensions or a binding to a table or repeat group that supplies them, and how
 * the state appears in a properties grid, in autocomplete, in search and in XML. The owning
 * collection in OwnerReference links the state to its model, and most setters end in
 * RaisePropertyChanged, which also pushes a States change to an owning object definition. Built-in
 * expression functions are found by reflection and cached per type in the model's service
 * container. Loading goes through CreateFromXml, which picks a factory by element name, appends
 * the new state to its owner and only then reads the attributes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using AllocationModel;
using App.Collections;
using App.Experiments;
using Calendars;
using ComponentExtensions;
using Constraints;
using Definitions;
using Experimentation;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Recording;
using Schedules;
using Storage;
using Support;
using Tables;
using Textures;
using Xml;
using ElementDefinition = Hosting.ElementDefinition;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using EventDefinition = Recording.EventDefinition;
using StringExtensions = ComponentExtensions.StringExtensions;

namespace Bindings
{
    /// <summary>
    /// State is a data container that can be associated with objects and models.
    /// </summary>
    internal class StateVariableDefinition : IGridItemPropertySource, IGridObject, IOwnedByBag, INotifyPropertyChanged, IItemDescriptor, GalteZa.IStateDefinition, IAutoCompleteProvider, IParentChangeListener, ISearchableItem, GalteZa.IUnitizedStateDefinition
    {
        /// <summary>
        /// Backing store for Name, DisplayName's fallback and ToString. Writing it directly skips
        /// both the Name change event and the owner's rename notification, which the Name setter
        /// sends.
        /// </summary>
        public string RawName;
        /// <summary>
        /// The initial value for every data type is kept as a double. Integer views cast it to int,
        /// so 2.7 reads as 2. Boolean views treat any non-zero value as true and write back 1 or 0.
        /// Date-time states keep their initial value in initialDateTime instead.
        /// </summary>
        public double CurrentValue;
        public int SortOrder;
        /// <summary>
        /// The collection that holds this state. Its Model is the owning definition used for unit
        /// settings, error reporting, identifier checks and change propagation. Most members test
        /// it for null first, but GetModelContext does not.
        /// </summary>
        public StateCollection OwnerReference;
        /// <summary>
        /// Drives the grid items, XML element name, table column type, icon, effective unit type
        /// and which features the state supports. It defaults to Real in the three-argument
        /// constructor.
        /// </summary>
        public NumericDataType DataType;
        private string displayFormat;
        protected bool ReadOnlyFlag;
        protected bool PrivateFlag;
        private string description;
        /// <summary>
        /// Unit identifier whose meaning depends on the unit type. SetUnitType resets it to the
        /// default currency code, and SetUnitCode changes it only on Real states.
        /// </summary>
        private int unitCode;
        private bool autoReset;
        public const string EmptyText = "";
        /// <summary>
        /// The unit type as set by the user or read from XML. Callers should use
        /// GetEffectiveUnitType, because date-time states always report Time whatever this field
        /// holds.
        /// </summary>
        private UnitType unitType;
        /// <summary>
        /// The property resolved from unitTypePropertyName in the owner's root property group. It
        /// is null when no name is set or when the lookup failed, and GetUnboundPropertyMessage
        /// tells those two cases apart.
        /// </summary>
        private PropertyDefinition unitTypeProperty;
        private string unitTypePropertyName;
        /// <summary>
        /// Only one of boundTable and boundList is non-null at a time. SetBoundName searches tables
        /// first and keeps the match only if it has at least one column that counts toward the
        /// array size.
        /// </summary>
        private BoundTable boundTable;
        private RepeatingPropertyDefinition boundList;
        /// <summary>
        /// The raw binding name as entered. A non-null value, even an empty one, puts the state in
        /// table or repeat group mode for GetDimensionChoice and the grid.
        /// </summary>
        private string boundName;
        /// <summary>
        /// Upper bound applied by SetDimensionCount. A request for 15 dimensions is stored as 10.
        /// </summary>
        internal const uint MaxDimensions = 10u;
        private uint dimensionCount;
        /// <summary>
        /// Smallest size SetDimensionSize stores. A requested size of 0 or 1 becomes 2.
        /// </summary>
        private const uint MinimumDimensionSize = 2u;
        private const uint DefaultDimensionSize = 2u;
        /// <summary>
        /// One size per dimension for unbound states. It is null while the count is zero, and
        /// ResizeDimensions rebuilds it whenever the count is set.
        /// </summary>
        internal uint[] dimensionSizes;
        /// <summary>
        /// The initial value of date-time states, kept apart from CurrentValue. It is null when no
        /// date has been given, in which case WriteXml writes no InitialValue for these states.
        /// </summary>
        private DateTime? initialDateTime;
        private string categoryName = string.Empty;
        /// <summary>
        /// Optional label. A null, empty or whitespace-only value makes DisplayName fall back to
        /// the raw name.
        /// </summary>
        private string displayName = string.Empty;

        /// <summary>
        /// Starts every state as a Real scalar with no units, no binding, an empty display format
        /// and the class's DefaultInitialValue. Subclasses that override DefaultInitialValue
        /// therefore see their own default stored here.
        /// </summary>
        public StateVariableDefinition(string name, bool readOnly, bool isPrivate)
        {
            RawName = name;
            ReadOnlyFlag = readOnly;
            PrivateFlag = isPrivate;
            DataType = NumericDataType.Real;
            displayFormat = EmptyText;
            CurrentValue = DefaultInitialValue;
            description = string.Empty;
        }

        /// <summary>
        /// Chains to the basic constructor and then replaces the Real data type, so fields set
        /// there, such as the initial value, are not recomputed for the new type.
        /// </summary>
        public StateVariableDefinition(string name, bool readOnly, bool isPrivate, NumericDataType dataType) : this(name, readOnly, isPrivate)
        {
            DataType = dataType;
        }

        /// <summary>
        /// Dereferences OwnerReference without a null check, so it needs a state that already sits
        /// in a collection. GetBuiltInFunctions calls it whenever no container is passed in.
        /// </summary>
        public ServiceContainer GetModelContext()
        {
            return OwnerReference.Model.Context;
        }

        /// <summary>
        /// The value a new state starts with. It is also the default shown in the grid and the
        /// default given to the XML writer for InitialValue.
        /// </summary>
        protected virtual double DefaultInitialValue
        {
            get
            {
                return 0d;
            }
        }

        /// <summary>
        /// Gets or sets the value to which this state is set upon initialization.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public virtual double Value
        {
            get
            {
                return CurrentValue;
            }
            // Going through this setter raises the Value change, which in turn asks an owning
            // object definition to apply a States change. Grid delegates that write CurrentValue
            // directly skip both.
            set
            {
                CurrentValue = value;
                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// Returns the initial value converted from the chosen unit into base units whenever a unit
        /// type applies, and the raw value otherwise. Currency conversion settings are taken from
        /// the coordinator's run settings only when the owner is an object definition with a
        /// coordinator; otherwise the conversion gets a null provider.
        /// </summary>
        internal double GetValueInUnits()
        {
            if (GetEffectiveUnitType() != UnitType.None)
            {
                Calendars.UnitConversions conversions = null;
                Storage.ObjectDefinition definition = OwnerReference.Model as Storage.ObjectDefinition;
                if (definition != null && definition.Coordinator != null)
                    conversions = definition.Coordinator.GetRunSettings().GetUnitsProvider();
                return ComponentExtensions.UnitConversions.ToBaseUnits(GetEffectiveUnitType(), GetUnitCode(), (ICurrencyAware)conversions, Value);
            }
            return Value;
        }

        public int GetUnitCode()
        {
            return unitCode;
        }

        /// <summary>
        /// Unit codes are kept only for Real states, so a call on an Integer, Boolean or date-time
        /// state is ignored and the previous code stays.
        /// </summary>
        public void SetUnitCode(int code)
        {
            if (IsRealType())
                unitCode = code;
        }

        /// <summary>
        /// Gets the display string of the units of the initial value for this state.
        /// </summary>
        public string GetUnitString()
        {
            // Looks up the display name of the current unit code within the effective unit type. A
            // date-time state therefore always reports a time unit name.
            return ComponentExtensions.UnitConversions.UnitName(GetEffectiveUnitType(), GetUnitCode());
        }

        /// <summary>
        /// Converts a unit display name back to its identifier within the effective unit type and
        /// stores it through SetUnitCode. Like SetUnitCode, it has no effect on non-Real states.
        /// </summary>
        public void SetUnitString(string units)
        {
            SetUnitCode(ComponentExtensions.UnitConversions.FindUnitId(GetEffectiveUnitType(), units, false));
        }

        /// <summary>
        /// Gets a list of strings that represent the units that can be displayed in the value string.
        /// </summary>
        public string[] GetUnitNames()
        {
            // Lists the unit names that the effective unit type allows. When the owner is an
            // object definition, its currency settings act as a filter for currency units;
            // otherwise no filter is passed.
            CallbackSource source = null;
            Storage.ObjectDefinition definition = GetOwner() as Storage.ObjectDefinition;
            if (definition != null)
                source = definition.GetCurrencySettings();
            return ComponentExtensions.UnitConversions.UnitNames(GetEffectiveUnitType(), (ICurrencyFilterProvider)source, ComponentExtensions.UnitConversions.UnitNameStyle.Default);
        }

        /// <summary>
        /// Picks the unit code that SetUnitType assigns. Currency gets the model's default currency
        /// code, and currency-per-time packs that code with a zero second part. Any other unit
        /// type, or a state with no object-definition owner, gets 0. It tests the raw unitType
        /// field, not the effective one.
        /// </summary>
        private int GetDefaultCurrencyCode()
        {
            if (OwnerReference != null)
            {
                Storage.ObjectDefinition definition = OwnerReference.Model as Storage.ObjectDefinition;
                if (definition != null)
                {
                    if (unitType == UnitType.Currency)
                    {
                        return definition.GetCurrencySettings().CurrencyFilter.DefaultCurrencyCode;
                    }
                    if (unitType == UnitType.CurrencyPerTime)
                    {
                        return ComponentExtensions.UnitConversions.PackUnitIds(definition.GetCurrencySettings().CurrencyFilter.DefaultCurrencyCode, 0);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets or sets a description of this state.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;

                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Gets or sets the name of the state.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public string Name
        {
            get
            {
                return RawName;
            }
            // The old name is captured before the field changes so the owner can update its
            // lookups. The change event is raised first and the owner notification follows.
            set
            {
                string oldName = RawName;

                RawName = value;

                RaisePropertyChanged("Name");

                if (GetOwner() != null)
                    GetOwner().NotifyStateDefinitionRenamed(this, oldName);
            }
        }

        /// <summary>
        /// Gets or sets the category the state belongs to.
        /// </summary>
        [Browsable(false)]
        public string CategoryName
        {
            get
            {
                return categoryName;
            }
            set
            {
                categoryName = value;
            }
        }

        /// <summary>
        /// Gets or sets a display name for the state.
        /// </summary>
        public string DisplayName
        {
            // Falls back to the raw name when the display name is blank, so a state named Speed
            // with display name "  " shows as Speed.
            get
            {
                if (!String.IsNullOrWhiteSpace(displayName))
                    return displayName;

                return RawName;
            }
            set
            {
                displayName = value;
            }
        }

        public bool GetIsReadOnly()
        {
            return ReadOnlyFlag;
        }

        /// <summary>
        /// The event name "ReadOnly" is raised together with the owner's States change. Code
        /// listening for the change must match this string, not the method name.
        /// </summary>
        public void SetReadOnly(bool readOnly)
        {
            ReadOnlyFlag = readOnly;

            RaisePropertyChanged("ReadOnly");
        }

        public bool GetIsPrivate()
        {
            return PrivateFlag;
        }

        /// <summary>
        /// Raises "Private", which the Public grid item depends on. Public is shown as the inverse
        /// of this flag.
        /// </summary>
        public void SetPrivate(bool isPrivate)
        {
            PrivateFlag = isPrivate;

            RaisePropertyChanged("Private");
        }

        /// <summary>
        /// Gets or sets a flag that controls whether this statistic is automatically reset when output statistics are cleared.
        /// </summary>
        public bool AutoResetWhenStatisticsCleared
        {
            get
            {
                return autoReset;
            }
            // The setter raises no change event and does not touch the owner. The grid item and
            // the XML reader also write the backing field directly.
            set
            {
                autoReset = value;
            }
        }

        public string GetDisplayFormat()
        {
            return displayFormat;
        }

        /// <summary>
        /// After raising the change, an owning table state definition's parent output table is told
        /// that this state changed. The chain of null-conditional calls makes that a no-op for
        /// states not owned by a table model.
        /// </summary>
        public void SetDisplayFormat(string format)
        {
            displayFormat = format;

            RaisePropertyChanged("DisplayFormat");

            (OwnerReference?.Model as TableStateDefinition)?.GetParentElement()?.GetOutputTable()?.OnRowDetached(this);
        }

        protected UnitType GetEffectiveUnitType()
        {
            // Date-time states always report Time, whatever is stored in unitType. Unit names,
            // unit conversions and the grid's unit type item all follow this rule.
            if (DataType == NumericDataType.DateTime)
                return UnitType.Time;

            return unitType;
        }

        /// <summary>
        /// Sets the unit type of this state.
        /// </summary>
        public void SetUnitType(UnitType type)
        {
            // Setting a new unit type replaces the unit code with the default for that type, so a
            // chosen currency or time unit is lost on every call. XML reading assigns the field
            // directly instead, so the InitialValueUnits read afterwards is not overwritten.
            unitType = type;
            unitCode = GetDefaultCurrencyCode();

            RaisePropertyChanged("UnitType");

            // Like SetDisplayFormat, this tells the parent element's output table about the change
            // when the owner is a table state definition. It checks each link of the chain for
            // null explicitly.
            if (OwnerReference != null)
            {
                TableStateDefinition table = OwnerReference.Model as TableStateDefinition;
                if (table != null && table.GetParentElement() != null && table.GetParentElement().GetOutputTable() != null)
                    table.GetParentElement().GetOutputTable().OnRowDetached(this);
            }
        }

        public PropertyDefinition GetBoundProperty()
        {
            return unitTypeProperty;
        }

        /// <summary>
        /// Stores the resolved property and then updates the owner's error for the unit type
        /// property name entry. The error is cleared when the binding is valid or unused and set
        /// when a name is present but nothing was found.
        /// </summary>
        public void SetBoundProperty(PropertyDefinition property)
        {
            unitTypeProperty = property;

            Storage.ObjectDefinition definition = GetOwner() as Storage.ObjectDefinition;
            if (definition != null)
            {
                if (GetUnboundPropertyMessage() == null)
                {
                    definition.ClearPropertyError(this, ResourceStrings.UnitTypePropertyName());
                    return;
                }
                definition.SetPropertyError(this, ResourceStrings.UnitTypePropertyName());
            }
        }

        /// <summary>
        /// Gets the name of the property whose unit type determines the unit type of this state.
        /// </summary>
        public string GetUnitTypePropertyName()
        {
            if (unitTypeProperty != null)
                return unitTypeProperty.Name;

            return unitTypePropertyName;
        }

        /// <summary>
        /// Setting the name always discards the old resolved property. It is then looked up again
        /// in the owner's root property group, but only when the owner, its model and the root
        /// group all exist; otherwise the property stays null and an error message is reported
        /// later.
        /// </summary>
        public void SetUnitTypePropertyName(string name)
        {
            unitTypePropertyName = name;
            unitTypeProperty = null;

            if (OwnerReference != null && OwnerReference.Model != null && OwnerReference.Model.GetRootPropertyGroup() != null)
            {
                SetBoundProperty(OwnerReference.Model.GetRootPropertyGroup().FindProperty(unitTypePropertyName, FactoryFlag.Flag0));
            }
        }

        /// <summary>
        /// Treats null, empty and whitespace-only names alike as "no unit type property".
        /// </summary>
        internal bool HasUnitTypeProperty()
        {
            return !String.IsNullOrWhiteSpace(GetUnitTypePropertyName());
        }

        /// <summary>
        /// Returns a formatted message only when a name is set but no property was resolved. A null
        /// return is the signal SetBoundProperty and Refresh use to mean "no error".
        /// </summary>
        public string GetUnboundPropertyMessage()
        {
            if (HasUnitTypeProperty() && GetBoundProperty() == null)
                return string.Format(ResourceStrings.ErrorCouldNotFindProperty(), GetUnitTypePropertyName());

            return null;
        }

        /// <summary>
        /// With no unit type property, it returns the effective unit type. With a named but
        /// unresolved property, it returns None. With a resolved property, it returns whatever the
        /// row reports, falling back to None when the row cannot supply a unit type, because the
        /// out parameter's initial value is overwritten by the call.
        /// </summary>
        public UnitType ResolveUnitType(TableRow row)
        {
            if (HasUnitTypeProperty())
            {
                if (unitTypeProperty != null)
                {
                    UnitType result = GetEffectiveUnitType();

                    if (row.TryGetUnitType((NumericProperty)null, unitTypeProperty, out result))
                        return result;
                }

                return UnitType.None;
            }
            return GetEffectiveUnitType();
        }

        /// <summary>
        /// Gets the unit type for the specified parameter. -1 indicates the initial conditions.
        /// </summary>
        public virtual UnitType GetUnitTypeForParameter(int parameterIndex)
        {
            // Index -1 stands for the initial value, the only parameter of the base state. Every
            // other index has no unit type here.
            if (parameterIndex == -1)
                return GetEffectiveUnitType();

            return UnitType.None;
        }

        /// <summary>
        /// Only the initial value (index -1) reads its unit type from a row, and only when a unit
        /// type property is named and a row is given. All other cases use the row-independent
        /// answer.
        /// </summary>
        internal UnitType ResolveUnitTypeForParameter(int parameterIndex, TableRow row)
        {
            if (HasUnitTypeProperty() && parameterIndex == -1 && row != null)
                return ResolveUnitType(row);

            return GetUnitTypeForParameter(parameterIndex);
        }

        internal BoundTable GetBoundTable()
        {
            return boundTable;
        }

        internal RepeatingPropertyDefinition GetBoundList()
        {
            return boundList;
        }

        /// <summary>
        /// Prefers the resolved table's name, then the resolved repeat group's name, then the raw
        /// name, so a successful binding reports the target's current name even if it was renamed.
        /// </summary>
        public string GetBoundName()
        {
            if (boundTable != null)
                return boundTable.Name;
            if (boundList != null)
                return boundList.Name;
            return boundName;
        }

        /// <summary>
        /// Rebinds from scratch. The name is stored, both targets are cleared, and the search runs
        /// against the owner definition, or for a table state definition against the definition
        /// that owns its parent's output table. Passing null leaves the state unbound and clears
        /// any error, while a name that finds nothing leaves the name set and records an error.
        /// </summary>
        public void SetBoundName(string name)
        {
            boundName = name;
            boundTable = null;
            boundList = null;

            Storage.ObjectDefinition definition = GetOwner() as Storage.ObjectDefinition;

            if (definition == null)
            {
                TableStateDefinition table = GetOwner() as TableStateDefinition;
                if (table != null)
                    definition = table.GetParentElement().GetOutputTable().Parent;
            }

            if (definition != null)
            {
                // Tables take priority. A repeat group is looked up only when no table of that
                // name exists.
                boundTable = definition.GetScheduleHelper().FindTable(boundName);

                if (boundTable == null)
                    boundList = definition.GetRootPropertyGroup().FindProperty(boundName, FactoryFlag.Flag0) as RepeatingPropertyDefinition;
            }

            // A target whose columns include nothing that counts toward the array size is dropped,
            // so the name then reports as unresolved. In the base class only numeric properties
            // count.
            if (boundTable != null && !boundTable.GetModel().Exists(p => ColumnCountsForArraySize(p)))
                boundTable = null;

            if (boundList != null && !boundList.Definitions.GetProperties().Any(p => ColumnCountsForArraySize(p)))
                boundList = null;

            // A bound state is always a two-dimensional array, with rows and qualifying columns
            // taken from the target at run time. The dimension count is forced to 2 before the
            // error is cleared.
            if (boundTable != null || boundList != null)
            {
                SetDimensionCount(2u);
                if (definition != null)
                {
                    definition.ClearPropertyError(this, ResourceStrings.StateTableName());
                    return;
                }
            }
            else if (boundName != null && definition != null)
            {
                // A name is present but did not resolve to a usable target, so the owner records
                // an error on the state table name entry. The dimensions are left as they were.
                definition.SetPropertyError(this, ResourceStrings.StateTableName());
            }
            else if (definition != null)
            {
                definition.ClearPropertyError(this, ResourceStrings.StateTableName());
            }
        }

        /// <summary>
        /// Shares its condition with the error SetBoundName records: a name is set but neither
        /// target resolved. HasBoundNameError and Refresh both build on it.
        /// </summary>
        private string GetBoundNameError()
        {
            if (boundName != null && GetBoundTable() == null && GetBoundList() == null)
                return ResourceStrings.ErrorBadTableOrRepeatGroupReference();

            return null;
        }

        public bool HasBoundNameError()
        {
            return GetBoundNameError() != null;
        }

        /// <summary>
        /// Returns the number of dimensions defined for this state.
        /// </summary>
        public uint GetDimensionCount()
        {
            return dimensionCount;
        }

        /// <summary>
        /// Sets the dimensions on this state. Numbers greater than the max dimensions will be set to max dimensions.
        /// </summary>
        public void SetDimensionCount(uint newDims)
        {
            // The count is clamped to MaxDimensions before the size array is rebuilt. The event
            // and the owner notification fire only when the stored count actually changes, so
            // setting 2 on a state that already has 2 dimensions raises nothing.
            uint oldValue = dimensionCount;
            uint val = Math.Min(newDims, MaxDimensions);
            ResizeDimensions(val);
            dimensionCount = val;

            if (oldValue != dimensionCount)
            {
                RaisePropertyChanged("StateDimensions");

                if (GetOwner() != null)
                    GetOwner().NotifyStateDefinitionChangedDimensions(this);
            }
        }

        /// <summary>
        /// The order of these keywords is the order of the grid's drop-down list. The table or
        /// repeat group keyword sits between Matrix and three-dimensional on purpose for display,
        /// not as a dimension count.
        /// </summary>
        private string[] GetDimensionChoices()
        {
            return new string[]
            {
                ResourceStrings.StateDimensionTypeScalarKeyword(),
                ResourceStrings.StateDimensionTypeVectorKeyword(),
                ResourceStrings.StateDimensionTypeMatrixKeyword(),
                ResourceStrings.StateDimensionTypeMatrixFromTableOrRepeatGroupKeyword(),
                ResourceStrings.StateDimensionTypeThreeDimensionalArrayKeyword(),
                ResourceStrings.StateDimensionTypeFourDimensionalArrayKeyword(),
                ResourceStrings.StateDimensionTypeFiveDimensionalArrayKeyword(),
                ResourceStrings.StateDimensionTypeSixDimensionalArrayKeyword(),
                ResourceStrings.StateDimensionTypeSevenDimensionalArrayKeyword(),
                ResourceStrings.StateDimensionTypeEightDimensionalArrayKeyword(),
                ResourceStrings.StateDimensionTypeNineDimensionalArrayKeyword(),
                ResourceStrings.StateDimensionTypeTenDimensionalArrayKeyword(),
            };
        }

        /// <summary>
        /// A non-null binding name wins over the dimension count, so a bound state always shows the
        /// table or repeat group keyword. Counts with no keyword fall through to their plain
        /// number, although SetDimensionCount never stores more than ten.
        /// </summary>
        private string GetDimensionChoice()
        {
            if (GetBoundName() != null)
            {
                return ResourceStrings.StateDimensionTypeMatrixFromTableOrRepeatGroupKeyword();
            }
            else if (GetDimensionCount() == 0)
            {
                return ResourceStrings.StateDimensionTypeScalarKeyword();
            }
            else if (GetDimensionCount() == 1)
            {
                return ResourceStrings.StateDimensionTypeVectorKeyword();
            }
            else if (GetDimensionCount() == 2)
            {
                return ResourceStrings.StateDimensionTypeMatrixKeyword();
            }
            else if (GetDimensionCount() == 3)
            {
                return ResourceStrings.StateDimensionTypeThreeDimensionalArrayKeyword();
            }
            else if (GetDimensionCount() == 4)
            {
                return ResourceStrings.StateDimensionTypeFourDimensionalArrayKeyword();
            }
            else if (GetDimensionCount() == 5)
            {
                return ResourceStrings.StateDimensionTypeFiveDimensionalArrayKeyword();
            }
            else if (GetDimensionCount() == 6)
            {
                return ResourceStrings.StateDimensionTypeSixDimensionalArrayKeyword();
            }
            else if (GetDimensionCount() == 7)
            {
                return ResourceStrings.StateDimensionTypeSevenDimensionalArrayKeyword();
            }
            else if (GetDimensionCount() == 8)
            {
                return ResourceStrings.StateDimensionTypeEightDimensionalArrayKeyword();
            }
            else if (GetDimensionCount() == 9)
            {
                return ResourceStrings.StateDimensionTypeNineDimensionalArrayKeyword();
            }
            else if (GetDimensionCount() == MaxDimensions)
            {
                return ResourceStrings.StateDimensionTypeTenDimensionalArrayKeyword();
            }
            else
            {
                return GetDimensionCount().ToString();
            }
        }

        /// <summary>
        /// Clears any binding first, so every choice starts unbound. Choosing the table keyword
        /// sets the name to the empty string, which keeps the state in bound mode until a real
        /// table or repeat group is picked.
        /// </summary>
        private void SetDimensionChoice(string value)
        {
            SetBoundName(null);

            // Keyword matches ignore case. Text matching no keyword is tried as an unsigned number
            // below, so typing "3" gives three dimensions and "25" is clamped to ten.
            if (StringExtensions.IsSameIgnoreCase(value, ResourceStrings.StateDimensionTypeMatrixFromTableOrRepeatGroupKeyword()))
            {
                SetBoundName(String.Empty);
                return;
            }
            else if (StringExtensions.IsSameIgnoreCase(value, ResourceStrings.StateDimensionTypeScalarKeyword()))
            {
                SetDimensionCount(0);
                return;
            }
            else if (StringExtensions.IsSameIgnoreCase(value, ResourceStrings.StateDimensionTypeVectorKeyword()))
            {
                SetDimensionCount(1);
                return;
            }
            else if (StringExtensions.IsSameIgnoreCase(value, ResourceStrings.StateDimensionTypeMatrixKeyword()))
            {
                SetDimensionCount(2);
                return;
            }
            else if (StringExtensions.IsSameIgnoreCase(value, ResourceStrings.StateDimensionTypeThreeDimensionalArrayKeyword()))
            {
                SetDimensionCount(3);
                return;
            }
            else if (StringExtensions.IsSameIgnoreCase(value, ResourceStrings.StateDimensionTypeFourDimensionalArrayKeyword()))
            {
                SetDimensionCount(4);
                return;
            }
            else if (StringExtensions.IsSameIgnoreCase(value, ResourceStrings.StateDimensionTypeFiveDimensionalArrayKeyword()))
            {
                SetDimensionCount(5);
                return;
            }
            else if (StringExtensions.IsSameIgnoreCase(value, ResourceStrings.StateDimensionTypeSixDimensionalArrayKeyword()))
            {
                SetDimensionCount(6);
                return;
            }
            else if (StringExtensions.IsSameIgnoreCase(value, ResourceStrings.StateDimensionTypeSevenDimensionalArrayKeyword()))
            {
                SetDimensionCount(7);
                return;
            }
            else if (StringExtensions.IsSameIgnoreCase(value, ResourceStrings.StateDimensionTypeEightDimensionalArrayKeyword()))
            {
                SetDimensionCount(8);
                return;
            }
            else if (StringExtensions.IsSameIgnoreCase(value, ResourceStrings.StateDimensionTypeNineDimensionalArrayKeyword()))
            {
                SetDimensionCount(9);
                return;
            }
            else if (StringExtensions.IsSameIgnoreCase(value, ResourceStrings.StateDimensionTypeTenDimensionalArrayKeyword()))
            {
                SetDimensionCount(MaxDimensions);
                return;
            }

            // Try parsing as an int
            UInt32 dims = 0;
            // Text that is neither a keyword nor a number leaves the state unbound with its
            // previous dimension count.
            if (UInt32.TryParse(value, out dims))
            {
                SetDimensionCount(dims);
            }
        }

        /// <summary>
        /// Builds a new size array filled with DefaultDimensionSize, or null for zero dimensions.
        /// Prior sizes are carried over only when the old array exists and its length differs from
        /// the new count. For example, sizes [5,7] with a new count of 3 give [5,7,2], and a new
        /// count of 0 gives null.
        /// </summary>
        private void ResizeDimensions(uint count)
        {
            uint[] sizes = null;
            if (count > 0u)
            {
                sizes = new uint[count];
                for (int i = 0; i < count; i++)
                    sizes[i] = DefaultDimensionSize;
            }

            if (dimensionSizes != null && sizes != null && dimensionSizes.Length != sizes.Length)
            {
                for (int i = 0; i < dimensionSizes.Length && i < sizes.Length; i++)
                    sizes[i] = dimensionSizes[i];
            }

            dimensionSizes = sizes;
        }

        /// <summary>
        /// Returns the size of the specified dimension of this state.
        /// </summary>
        public uint GetDimensionSize(uint dimension, StateInstance state)
        {
            // Sizes of a bound table come from the table itself: the row count for the first
            // dimension and the number of qualifying columns for the second. This applies only
            // when the owner is an object definition; otherwise the stored sizes are used.
            if (GetBoundTable() != null && GetOwner() is Storage.ObjectDefinition)
            {
                if (dimension == 0)
                    return (uint)GetBoundTable().GetTableInfo().Rows.Count;
                else if (dimension == 1)
                {
                    // Counts columns with the same rule that made the table acceptable in
                    // SetBoundName. A table with three numeric columns and one text column reports
                    // 3 in the base class.
                    uint cnt = 0;

                    GetBoundTable().GetModel().ForEachProperty(delegate (PropertyDefinition def)
                        { if (ColumnCountsForArraySize(def)) { cnt++; } });

                    return cnt;
                }
            }
            // A repeat group's row count depends on the running element, so this branch reads the
            // run space from the state instance. Unlike the table branch, it needs a state
            // instance.
            if (GetBoundList() != null && GetOwner() is Storage.ObjectDefinition)
            {
                ElementRunSpace runSpace = state.GetRunSpace();
                if (dimension == 0)
                    return (uint)(runSpace.ElementDefinition.propertyGroup[GetBoundList().PropertyIndex] as RepeatGroup).GetRowCount((ExecutionContext)runSpace, runSpace as ObjectRunSpace, null);
                else if (dimension == 1)
                    return (uint)GetBoundList().Definitions.OfType<PropertyDefinition>().Where(ColumnCountsForArraySize).Count();
            }

            // Unbound states, and bound states asked for a third dimension, read the stored array.
            // Any dimension past its end, or any dimension of a scalar, raises an
            // ArgumentException.
            if (dimensionSizes == null || dimension >= dimensionSizes.Length)
                throw new System.ArgumentException("Invalid dimension given");

            return dimensionSizes[(int)dimension];
        }

        /// <summary>
        /// Sets the size of the specified dimension of this state.
        /// </summary>
        public void SetDimensionSize(uint dimension, uint size)
        {
            // Sizes are fixed by the binding for bound states, so calls are ignored while a table
            // or repeat group is resolved.
            if (GetBoundTable() == null && GetBoundList() == null)
            {
                if (dimensionSizes == null || dimension >= dimensionSizes.Length)
                    throw new System.ArgumentException("Invalid dimension given");

                // Sizes below MinimumDimensionSize are raised to it, so setting dimension 0 to 1
                // stores 2.
                dimensionSizes[(int)dimension] = Math.Max(size, MinimumDimensionSize);

                // The event name is the label shown in the grid, such as Rows, Columns or the
                // formatted size label, so listeners see the same text the grid uses.
                RaisePropertyChanged(GetDimensionLabel(dimension));
            }
        }

        /// <summary>
        /// The one rule for which columns count as array columns. It is used for sizing, for
        /// accepting a binding and for listing binding choices. Subclasses can override it to
        /// accept other column types.
        /// </summary>
        internal virtual bool ColumnCountsForArraySize(PropertyDefinition column)
        {
            return column is NumericProperty;
        }

        /// <summary>
        /// Returns true if instance is owned by the given definition.
        /// </summary>
        public bool IsOwnedBy(ObjectDefinition definition)
        {
            // A state counts as owned by a definition only when its collection's model is that
            // exact instance. For token definitions, the first state in the collection is excluded
            // even then.
            if (OwnerReference != null && ReferenceEquals(OwnerReference.Model, definition))
            {
                if (definition is TokenDefinition && ReferenceEquals(OwnerReference.GetStateAt(0), this))
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a state instance to be used in a simulation run.
        /// </summary>
        public virtual StateVariable2 CreateInstance(StateTableList propertyBag)
        {
            // Builds the run-time counterpart from this definition. Subclasses override it to
            // create their own instance types.
            return new StateVariable2(this, propertyBag);
        }

        /// <summary>
        /// Returns a grid item view of this state for consumption by a properties grid.
        /// </summary>
        public virtual TreeItem GetGridItemProperties(ContextFlags context)
        {
            // Chooses the grid editor type from the data type. Each delegate writes CurrentValue
            // directly, so edits made here raise no change event. Date-time states and any other
            // data type reach the default branch and throw.
            switch (DataType)
            {
                case NumericDataType.Real:
                    return new TreeItem(RawName, ResourceStrings.CategoryName_General, CurrentValue, DefaultInitialValue,
                        PropertyGridFeel.none, DisplayName, Description, new DelegatedProperty<double>(
                        () => { return CurrentValue; },
                        (v) => { CurrentValue = v; },
                        null, null, null, null, null, null, null));
                case NumericDataType.Integer:
                    return new TreeItem(RawName, ResourceStrings.CategoryName_General, CurrentValue, (Int32)DefaultInitialValue,
                        PropertyGridFeel.none,
                        DisplayName,
                        Description,
                        new DelegatedProperty<Int32>(
                            () => { return (int)CurrentValue; },
                            (v) => { CurrentValue = v; },
                            null, null, null, null, null, null, null));
                case NumericDataType.Boolean:
                    // Boolean states show true for any non-zero value and write back exactly 1 or
                    // 0.
                    return new TreeItem(RawName, ResourceStrings.CategoryName_General, CurrentValue != 0, false,
                        PropertyGridFeel.none,
                        DisplayName,
                        Description,
                        new DelegatedProperty<bool>(
                            () => { return CurrentValue != 0d; },
                            (v) => { CurrentValue = v ? 1d : 0d; },
                            null, null, null, null, null, null, null));
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Adds alternate grid items for this state.
        /// </summary>
        public virtual void AlternateGetGridItemProperties(ContextFlags context, TreeItemList items)
        {
        }

        /// <summary>
        /// Gets a list of strings the enumerated type could contain.
        /// </summary>
        public virtual string[] GetListValues()
        {
            // Base states have no enumerated values. Subclasses that hold a list can return their
            // choices.
            return null;
        }

        /// <summary>
        /// Gets a description of the type of this state.
        /// </summary>
        public virtual string GetGridObjectClassName()
        {
            // Integer, Boolean and date-time states get their own class names. Real and any other
            // data type share the general state name.
            switch (DataType)
            {
                case NumericDataType.Integer:
                    return ResourceStrings.IntegerStateClassName();
                case NumericDataType.Boolean:
                    return ResourceStrings.BooleanState_ClassName;
                case NumericDataType.DateTime:
                    return ResourceStrings.DateTimeStateClassName();
                default:
                    return ResourceStrings.StateClassName();
            }
        }

        /// <summary>
        /// Gets the description for this state to display in a properties grid.
        /// </summary>
        public virtual string GetGridObjectDescription()
        {
            switch (DataType)
            {
                case NumericDataType.Integer:
                    return ResourceStrings.IntegerStateClassDescription();
                case NumericDataType.Boolean:
                    return ResourceStrings.BooleanState_ClassDescription;
                case NumericDataType.DateTime:
                    return ResourceStrings.DateTimeStateClassDescription();
                default:
                    return ResourceStrings.StateClassDescription();
            }
        }

        /// <summary>
        /// Gets the instance name of this state.
        /// </summary>
        public virtual string GetGridObjectInstanceName()
        {
            return this.Name;
        }

        /// <summary>
        /// Gets a flag indicating whether dimensions are supported on this state.
        /// </summary>
        protected virtual bool SupportsDimensions
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a flag indicating whether units are supported on this state.
        /// </summary>
        protected virtual bool SupportsUnitType
        {
            get
            {
                // Boolean and date-time states show no unit items and write no unit attributes.
                // Date-time states still report Time through GetEffectiveUnitType.
                if (DataType == NumericDataType.Boolean ||
                    DataType == NumericDataType.DateTime)
                    return false;

                return true;
            }
        }

        protected bool IsRealType()
        {
            return DataType == NumericDataType.Real;
        }

        /// <summary>
        /// Gets a flag indicating whether DisplayFormat is supported on this state.
        /// </summary>
        protected virtual bool SupportsDisplayFormat
        {
            // Only Real states expose, write and read a display format.
            get { return DataType == NumericDataType.Real; }
        }

        /// <summary>
        /// Gets the property number for the last property displayed in the properties grid.
        /// </summary>
        protected virtual int LastPropertyNumber
        {
            get { return -10; }
        }

        /// <summary>
        /// Gets an updated list of grid items to use in a properties grid control.
        /// </summary>
        public virtual TreeItemList GetGridPropertyItemList(TreeItemList itemList, ObjectDefinition propertyBagDefinition)
        {
            // Finds or creates the four category headers each time the list is built. Only the
            // Value category is made visible; General, Advanced and Units are hidden, although
            // items are still added under General and Units.
            TreeItem generalItem = itemList.FindOrAdd(ResourceStrings.CategoryName_General);
            TreeItem valueItem = itemList.FindOrAdd(ResourceStrings.CategoryName_Value);
            TreeItem advancedItem = itemList.FindOrAdd(ResourceStrings.CategoryName_AdvancedOptions);
            TreeItem unitsItem = itemList.FindOrAdd(ResourceStrings.UnitsCategory());
            generalItem.SetVisible(false);
            valueItem.SetVisible(true);
            advancedItem.SetVisible(false);
            unitsItem.SetVisible(false);

            // Name
            itemList.Add(new TreeItem(
                                ResourceStrings.StatePropertyNameName(),
                                generalItem,
                                Name,
                                null,
                                PropertyGridFeel.none,
                                ResourceStrings.StatePropertyDescriptionName(),
                                new DelegatedProperty<string>(
                                    () => { return Name; },
                                    (v) => { Name = v; },
                                    CanRenameTo,
                                    null, null, null, null, null, null)));

            // Description
            itemList.Add(new TreeItem(
                ResourceStrings.StatePropertyNameDescription(),
                generalItem,
                Description,
                String.Empty,
                PropertyGridFeel.multilineedit,
                ResourceStrings.StatePropertyDescriptionDescription(),
                new DelegatedProperty<string>(
                    () => { return Description; },
                    (v) => { Description = v; },
                    null, null, null, null, null, null, null)));

            // Public
            itemList.Add(new TreeItem(
                ResourceStrings.StatePropertyNamePublic(),
                generalItem,
                !GetIsPrivate(),
                true,
                PropertyGridFeel.none,
                ResourceStrings.StatePropertyDescriptionPublic(),
                new DelegatedProperty<bool>(
                    () => { return !GetIsPrivate(); },
                    (v) => { SetPrivate(!v); },
                    () => { return new string[] { "True", "False" }; })));

            // State dimensions
            TreeItem newItem;
            // The dimension item edits the text choice through BoundNameProperty, which also
            // provides the nested size or table items. It defaults to the scalar keyword.
            if (SupportsDimensions)
            {
                TreeItem dimensionItem = new TreeItem(ResourceStrings.StateDimensionTypeDisplayName(), valueItem,
                    GetDimensionChoice(), ResourceStrings.StateDimensionTypeScalarKeyword(), PropertyGridFeel.editlist, ResourceStrings.StateDimensionTypeDescription(),
                    new BoundNameProperty(this));
                dimensionItem.SetVisible(true);
                itemList.Add(dimensionItem);
            }

            // Units
            if (SupportsUnitType)
            {
                // The unit type editor calls SetUnitType, so any change here also resets the unit
                // code to that type's default.
                itemList.Add(new TreeItem(
                                    ResourceStrings.StatePropertyNameUnitType(),
                                    valueItem,
                                    GetEffectiveUnitType(),
                                    UnitType.None,
                                    PropertyGridFeel.none,
                                    ResourceStrings.StatePropertyDescriptionUnitType(),
                                    new DelegatedProperty<UnitType>(
                                        () => { return GetEffectiveUnitType(); },
                                        (v) => { SetUnitType(v); },
                                        null, null, null, null, null, null, null)));

                // The unit type property name item gets the unbound-property message as its error
                // text. Its extra callback is true only while the effective unit type is None.
                itemList.Add(new TreeItem(
                                    ResourceStrings.UnitTypePropertyName(),
                                    unitsItem,
                                    GetUnitTypePropertyName(), String.Empty,
                                    PropertyGridFeel.none,
                                    ResourceStrings.StatePropertyDescriptionUnitTypePropertyyName(),
                                    new DelegatedProperty<string>(
                                        () => { return GetUnitTypePropertyName(); },
                                        (v) => { SetUnitTypePropertyName(v); },
                                        null,
                                        null,
                                        () => { return GetUnboundPropertyMessage(); },
                                        () => { return GetEffectiveUnitType() == UnitType.None; },
                                        null, null, null)));
            }

            // The initial value editor depends on the data type. In every branch the extra
            // callback is true only while no binding name is set.
            newItem = null;
            switch (DataType)
            {
                case NumericDataType.Integer:
                    newItem = new TreeItem(ResourceStrings.StatePropertyNameInitialStateValue(), valueItem,
                        (int)Value, 0, PropertyGridFeel.none, ResourceStrings.StatePropertyDescriptionInitialStateValue(),
                        new DelegatedProperty<Int32>(
                            () => { return (Int32)Value; },
                            (v) => { Value = v; },
                            null, null, null,
                            () => { return GetBoundName() == null; },
                            null, null, null));
                    break;
                case NumericDataType.Boolean:
                    newItem = new TreeItem(ResourceStrings.StatePropertyNameInitialStateValue(), valueItem,
                        Value > 0, false, PropertyGridFeel.none, ResourceStrings.StatePropertyDescriptionInitialStateValue(),
                        new DelegatedProperty<bool>(
                            () => { return Value > 0; },
                            (v) => { Value = v == true ? 1 : 0; },
                            null, null, null,
                            () => { return GetBoundName() == null; },
                            null, null, null));
                    break;
                case NumericDataType.DateTime:
                    // Date-time states edit initialDateTime rather than Value, matching how
                    // WriteXml and ReadXml store their initial value.
                    newItem = new TreeItem(ResourceStrings.StatePropertyNameInitialStateValue(), valueItem,
                        GetInitialDateTime(), null, PropertyGridFeel.dateTime, ResourceStrings.StatePropertyDescriptionInitialStateValue(),
                        new DelegatedProperty<DateTime?>(
                            () => { return GetInitialDateTime(); },
                            (v) => { SetInitialDateTime(v); },
                            null, null, null,
                            () => { return GetBoundName() == null; },
                            null, null, null));
                    break;
                default:
                    newItem = new TreeItem(ResourceStrings.StatePropertyNameInitialStateValue(), valueItem,
                        Value, 0.0, PropertyGridFeel.none, ResourceStrings.StatePropertyDescriptionInitialStateValue(),
                        new DelegatedProperty<double>(
                            () => { return Value; },
                            (v) => { Value = v; },
                            null, null, null,
                            () => { return GetBoundName() == null; },
                            null, null, null));
                    break;
            }

            itemList.Add(newItem);

            if (SupportsUnitType)
            {
                // The units item is added only when units are supported, but it is hidden for
                // Integer states because SetUnitCode ignores non-Real states. It is parented to
                // the initial value item so it appears beneath it.
                TreeItem u = new TreeItem("Units", valueItem,
                    GetUnitString(),
                    ComponentExtensions.UnitConversions.UnitName(GetEffectiveUnitType(), GetDefaultCurrencyCode()),
                    PropertyGridFeel.list,
                    "Units for the value",
                    new DelegatedProperty<string>(
                        () => { return GetUnitString(); },
                        (v) => { SetUnitString(v); },
                        null,
                        () => { return GetUnitNames(); },
                        null,
                        () => { return GetEffectiveUnitType() != UnitType.None; },
                        null, null, null));

                u.SetHidden(!IsRealType());
                u.SetParent(newItem);
                itemList.Add(u);
            }

            // reset statistics
            itemList.Add(new TreeItem(
               ResourceStrings.StateAutoResetWhenStatisticsClearedPropertyName(),
               valueItem,
               AutoResetWhenStatisticsCleared,
               false,
               PropertyGridFeel.none,
               ResourceStrings.StateAutoResetWhenStatisticsClearedPropertyDescription(),
               new DelegatedProperty<bool>(
                   () => { return AutoResetWhenStatisticsCleared; },
                   (v) => { autoReset = v; },
                   null, null, null, null, null, null, null)));

            // Only Real states get a display format editor, matching the XML reader and writer,
            // which also check SupportsDisplayFormat.
            if (SupportsDisplayFormat)
            {
                itemList.Add(new TreeItem(ResourceStrings.StateDisplayFormatName(), valueItem,
                    GetDisplayFormat(), EmptyText, PropertyGridFeel.edit, ResourceStrings.StateDisplayFormatDescription(),
                    new DelegatedProperty<string>(
                        () => { return GetDisplayFormat(); },
                        (v) => { SetDisplayFormat(v); },
                        null, null, null, null, null, null, null)));
            }

            return itemList;
        }

        /// <summary>
        /// Moves the auto reset and display format grid items to the end of the list.
        /// </summary>
        protected void SortGridItems(TreeItemList itemList, ObjectDefinition propertyBagDefinition)
        {
            // Items are found by their display name, ignoring case, and moved to the end in turn,
            // so the display format item ends last and the auto-reset item just before it.
            TreeItem autoResetItem = itemList.Find(p => { return StringExtensions.IsSameIgnoreCaseAlt(p.DisplayName, ResourceStrings.StateAutoResetWhenStatisticsClearedPropertyName()); });

            if (autoResetItem != null)
            {
                itemList.Remove(autoResetItem);
                itemList.Add(autoResetItem);
            }

            TreeItem displayFormatItem = itemList.Find(p => { return StringExtensions.IsSameIgnoreCaseAlt(p.DisplayName, ResourceStrings.StateDisplayFormatName()); });
            if (displayFormatItem != null)
            {
                itemList.Remove(displayFormatItem);
                itemList.Add(displayFormatItem);
            }
        }

        public DateTime? GetInitialDateTime()
        {
            return initialDateTime;
        }

        /// <summary>
        /// Stores the date without raising a change event or telling the owner.
        /// </summary>
        public void SetInitialDateTime(DateTime? value)
        {
            initialDateTime = value;
        }

        /// <summary>
        /// Gets the displayed name of the size of the given dimension.
        /// </summary>
        private static string GetDimensionLabel(uint dimIndex)
        {
            // Dimensions past the second get a formatted label with a one-based number. Index 2 is
            // formatted with 3. The first two are replaced by the Rows and Columns labels.
            string ret = String.Format(ResourceStrings.DimensionSize, dimIndex + 1);
            switch (dimIndex)
            {
                case 0:
                    ret = ResourceStrings.Rows;
                    break;
                case 1:
                    ret = ResourceStrings.Columns;
                    break;
                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Gets the defining container.
        /// </summary>
        internal ElementDefinition GetOwner()
        {
            // Every owner-dependent member goes through here, so a state not yet in a collection
            // reports no owner and skips owner-side updates.
            if (OwnerReference != null)
                return OwnerReference.Model;

            return null;
        }

        protected internal bool IsInTableModel()
        {
            return OwnerReference != null && OwnerReference.Model is TableStateDefinition;
        }

        public BoundTable GetOwningTable()
        {
            // Only states inside a table state definition have an owning table, namely their
            // parent element's output table. All others return null.
            TableStateDefinition table = OwnerReference?.Model as TableStateDefinition;
            if (table != null)
                return table.GetParentElement()?.GetOutputTable();

            return null;
        }

        /// <summary>
        /// This property controls whether this state can keep its table values between runs.
        /// </summary>
        public virtual bool AllowKeepTableValuesBetweenRuns
        {
            get
            {
                return true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Listeners are notified first. An object-definition owner is then asked to apply a States
        /// change, so every setter that raises a change also updates the model.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            Storage.ObjectDefinition d = GetOwner() as Storage.ObjectDefinition;
            if (d != null)
                d.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.States);
        }

        /// <summary>
        /// Returns the Data Type for this state.
        /// </summary>
        public virtual Type TableType
        {
            get
            {
                // Maps the data type to the column type used for table storage. Date-time states
                // use a nullable date so a missing initial date can be kept; Real and any other
                // type use double.
                if (DataType == NumericDataType.DateTime)
                    return typeof(Nullable<DateTime>);
                else if (DataType == NumericDataType.Boolean)
                    return typeof(bool);
                else if (DataType == NumericDataType.Integer)
                    return typeof(int);
                else
                    return typeof(double);
            }
        }

        /// <summary>
        /// Returns the data type written out when the table is exported.
        /// </summary>
        public virtual Type ExportTableType => TableType;

        /// <summary>
        /// Base states have no parameters. The null it returns makes GetParameterIndex return -1
        /// and keeps the parameter autocomplete out.
        /// </summary>
        public virtual NameValue[] Parameters
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the parameter index for the specified parameter name. Returns -1 if the name is not found.
        /// </summary>
        public int GetParameterIndex(string name)
        {
            // Convert the name to an index
            if (Parameters != null)
            {
                // Searches the parameter names in order, ignoring case. With parameters named Rate
                // and Limit, "limit" gives 1 and "Speed" gives -1.
                int index = 0;
                foreach (string istr in Parameters.Select(p => p.name))
                {
                    if (StringExtensions.IsSameIgnoreCaseAlt(name, istr))
                        return index;

                    index++;
                }
            }

            return -1;
        }

        internal virtual bool ParameterIsReadOnly(int index)
        {
            return false;
        }

        /// <summary>
        /// Called when the state is inserted into a containing object definition.
        /// </summary>
        public virtual void NotifyStateInserted()
        {
        }

        /// <summary>
        /// Called when the state is removed from a containing object definition.
        /// </summary>
        public virtual void NotifyStateRemoved()
        {
        }

        /// <summary>
        /// Gets the list type of the values of a state that contains a list to control the display of the table column values.
        /// </summary>
        public virtual ListType? TableColumnListType
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Turns a one-based index into a zero-based one. An index of 0 becomes -1, which fails the
        /// range checks after the cast to uint.
        /// </summary>
        private int ToZeroBased(int index)
        {
            return index - 1;
        }

        /// <summary>
        /// Converts one-based indices into a flat index into the state array.
        /// </summary>
        public int GetFlatIndex(uint[] dims, StateInstance state)
        {
            // The number of indices must equal the dimension count, so a scalar accepts only an
            // empty array and then returns -1.
            if (dims.Length != GetDimensionCount())
                throw new System.IndexOutOfRangeException("Bad index into state array");

            if (GetDimensionCount() > 0)
            {
                // Vectors skip the stride loop. Index 0 turns into -1 through ToZeroBased, and as
                // uint that is 4294967295, so it fails the size check just as an index past the
                // end does.
                if (GetDimensionCount() == 1)
                {
                    int idx = ToZeroBased((int)dims[0]);

                    if ((uint)idx >= GetDimensionSize(0, state))
                        throw new System.IndexOutOfRangeException("Bad index into state array");

                    return idx;
                }

                // Builds a row-major index with the last dimension varying fastest. For sizes
                // [3,4] and indices [2,3], the loop takes 2 with stride 1 and then 1 with stride
                // 4, giving 6. Each index is checked against its own dimension size.
                uint index = 0;
                uint factor = 1;
                for (int i = (int)GetDimensionCount() - 1; i >= 0; --i)
                {
                    uint max = GetDimensionSize((uint)i, state);
                    uint idx = (uint)ToZeroBased((int)dims[i]);

                    if (idx >= max)
                        throw new System.IndexOutOfRangeException("Bad index into state array");

                    index += idx * factor;
                    factor *= max;
                }

                return (int)index;
            }

            return -1;
        }

        /// <summary>
        /// Formats a flat index as a bracketed list of one-based indices.
        /// </summary>
        public string FormatIndex(StateInstance.NotificationScope dimInfo, StateInstance state)
        {
            // Reverses GetFlatIndex. It first multiplies all sizes together, then divides them out
            // from the first dimension onward to recover each index. With sizes [3,4] and value 6,
            // the total is 12; the first step uses stride 4 to get 1 with remainder 2, and the
            // next uses stride 1 to get 2, giving "[2,3]".
            string index = String.Empty;
            uint factor = 1;
            uint remainder = (uint)dimInfo.Value;
            for (int i = (int)GetDimensionCount() - 1; i >= 0; --i)
            {
                uint max = GetDimensionSize((uint)i, state);
                factor *= max;
            }
            index += "[";
            for (int i = 0; i < GetDimensionCount(); ++i)
            {
                uint max = GetDimensionSize((uint)i, state);
                factor /= max;
                uint idx = remainder / factor;
                remainder = remainder % factor;
                index += (idx + 1).ToString();

                if (i != GetDimensionCount() - 1)
                    index += ",";
            }
            index += "]";

            return index;
        }

        public ReadOnlyDictionary<string, FunctionInfo> GetBuiltInFunctions(ServiceContainer parent = null)
        {
            // Uses the given container when there is one, else the model's. The table is cached
            // per runtime type, so subclasses get their own function sets.
            return GetFunctionTable(GetType(), parent ?? GetModelContext());
        }

        private static ReadOnlyDictionary<string, FunctionInfo> BuildFunctionTable(Type type, ServiceContainer context)
        {
            // Keys ignore case under the invariant culture, so methods exposed as "Value" and
            // "value" on one type collide and raise the duplicate error below.
            Dictionary<string, FunctionInfo> results = new Dictionary<string, FunctionInfo>(StringComparer.InvariantCultureIgnoreCase);
            // Only public static methods are scanned, including those inherited from base classes,
            // so a subclass's table also contains functions declared here, such as InitialValue.
            foreach (MethodInfo methodInfo in type.GetMethods(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Static))
            {
                object[] attrList = methodInfo.GetCustomAttributes(false);
                if (attrList.Length > 0)
                {
                    FunctionInfo info = FunctionInfo.Empty;
                    for (int i = 0; i < attrList.Length; ++i)
                    {
                        var stateAttr = attrList[i] as Dorvetec.Containers.StateFunctionAttributeBase;
                        if (stateAttr != null)
                        {
                            // The attribute's name overrides the method name. A method with a
                            // state-function attribute and no name in it is exposed under its own
                            // method name.
                            info.fullName = stateAttr.Name ?? methodInfo.Name;
                            info.implementation = methodInfo;
                            // Functions with declared arguments get a validator delegate that
                            // takes the state and its arguments. Functions without arguments get a
                            // result delegate that takes only the state. In both cases a method
                            // returning ExpressionValue is bound directly, a double return is
                            // wrapped in an ExpressionValue, and any other return type stops the
                            // build with an exception naming the class and the function.
                            if (stateAttr.Arguments != null)
                            {
                                info.parameterNames = stateAttr.Arguments;
                                if (methodInfo.ReturnType == typeof(ExpressionValue))
                                {
                                    info.validator = (QueryExpressionCallback)Delegate.CreateDelegate(typeof(QueryExpressionCallback), methodInfo);
                                }
                                else if (methodInfo.ReturnType == typeof(double))
                                {
                                    QueryNumericCallback d = (QueryNumericCallback)Delegate.CreateDelegate(typeof(QueryNumericCallback), methodInfo);
                                    info.validator = delegate (StateInstance owner, ExpressionValue[] args)
                                    {
                                        return new ExpressionValue(d(owner, args));
                                    };
                                }
                                else
                                {
                                    throw new ApplicationException(String.Format("Class '{0}': Built-in function '{1}' has an invalid expression return type.", methodInfo.DeclaringType.Name, info.fullName));
                                }
                            }
                            else
                            {
                                if (methodInfo.ReturnType == typeof(ExpressionValue))
                                {
                                    info.resultInfo = (QueryExpressionNoArgsCallback)Delegate.CreateDelegate(typeof(QueryExpressionNoArgsCallback), methodInfo);
                                }
                                else if (methodInfo.ReturnType == typeof(double))
                                {
                                    QueryNumericNoArgsCallback d = (QueryNumericNoArgsCallback)Delegate.CreateDelegate(typeof(QueryNumericNoArgsCallback), methodInfo);
                                    info.resultInfo = delegate (StateInstance owner)
                                    {
                                        return new ExpressionValue(d(owner));
                                    };
                                }
                                else
                                {
                                    throw new ApplicationException(String.Format("Class '{0}': Built-in function '{1}' has an invalid expression return type.", methodInfo.DeclaringType.Name, info.fullName));
                                }
                            }
                            // Prefers a localized description looked up by a key built from the
                            // declaring type and the function name. It falls back to the
                            // attribute's own description when the lookup gives nothing or only
                            // whitespace.
                            if (stateAttr.LocalizedDescriptionResourceManager != null)
                            {
                                info.displayName = stateAttr.LocalizedDescriptionResourceManager.GetString(FunctionLookup.BuildDescriptionKey(methodInfo.DeclaringType, info.fullName, context));
                            }
                            if (string.IsNullOrWhiteSpace(info.displayName))
                            {
                                info.displayName = stateAttr.Description;
                            }
                            info.isStatistic = stateAttr.IsStatisticFunction;
                            info.unitType = stateAttr.UnitType;

                            // Functions that return an element reference are hidden and carry type
                            // information. That information holds the system type and the first
                            // registered definition whose runtime type matches exactly, which may
                            // be none.
                            if (stateAttr.ElementReferenceReturnType is not null)
                            {
                                info.isHidden = true;

                                TypeInfoHolder returnType = new TypeInfoHolder();
                                returnType.SetSystemType(stateAttr.ElementReferenceReturnType);
                                returnType.SetDataType(ElementDefinition.GetAllDefinitions(context).Find(m => m.GetType() == stateAttr.ElementReferenceReturnType));
                                info.typeInfo = returnType;
                            }
                        }
                    }
                    // Methods with attributes but no state-function attribute leave the name empty
                    // and are skipped.
                    if (!string.IsNullOrEmpty(info.fullName))
                    {
                        if (results.ContainsKey(info.fullName))
                        {
                            throw new InvalidOperationException(String.Format("Class '{0}': Found more than one built-in function named '{1}'.", methodInfo.DeclaringType.Name, info.fullName));
                        }
                        results[info.fullName] = info;
                    }
                }
            }
            return new ReadOnlyDictionary<string, FunctionInfo>(results);
        }

        private static ReadOnlyDictionary<string, FunctionInfo> GetFunctionTable(Type type, ServiceContainer context)
        {
            // One dictionary per service container, created on first use by FunctionCacheFactory.
            // The lock makes concurrent first calls for the same type build the table once and
            // share it.
            var cache = context.GetOrCreateSlot<Dictionary<Type, ReadOnlyDictionary<string, FunctionInfo>>>(ServiceContainer.ServiceSlot.Slot2, FunctionCacheFactory);
            lock (cache)
            {
                ReadOnlyDictionary<string, FunctionInfo> result;
                if (!cache.TryGetValue(type, out result))
                {
                    result = BuildFunctionTable(type, context);
                    cache[type] = result;
                }
                return result;
            }
        }

        /// <summary>
        /// Standard state function that returns the initial state value for the referenced state.
        /// </summary>
        [Dorvetec.Containers.StateFunction("InitialValue")]
        public static ExpressionValue EvaluateInitialValue(StateInstance thisState)
        {
            // The only function declared here. It is exposed as InitialValue to expressions and
            // reads the run-time instance's initial value.
            return thisState.InitialValue;
        }

        /// <summary>
        /// Returns true if this state is a statistic variable.
        /// </summary>
        public bool IsStatisticVariable()
        {
            // Both conditions must hold: a data type other than the enum's default value, and the
            // auto-reset flag. Autocomplete uses the result to group and type the state.
            return DataType != default(NumericDataType) && autoReset;
        }

        /// <summary>
        /// Gets a flag indicating whether this state has any statistic variables or functions.
        /// </summary>
        public virtual bool HasStatisticVariablesOrFunctions
        {
            get
            {
                // Counts the state's function names under a fixed set of lookup flags. Any match
                // makes the state report statistic functions.
                return FunctionLookup.ListStateFunctionNames(this, null, true, false, true, true, true, true, null).Count > 0;
            }
        }

        public object Item => this;
        public string Group => ResourceStrings.StateClassNamePluralForm();
        public int GroupImportance => 0;
        public string ObjectType => GetGridObjectClassName();
        public string Category => null;

        public virtual int IconIndex
        {
            get
            {
                // Real and any other type not listed use icon 0.
                if (DataType == NumericDataType.DateTime)
                    return 10;
                else if (DataType == NumericDataType.Integer)
                    return 12;
                else if (DataType == NumericDataType.Boolean)
                    return 13;
                return 0;
            }
        }
        public System.Drawing.Image Icon => null;
        public int StateIconIndex => 0;
        public string Summary => null;

        public void Rename(string name) => this.Name = name;

        /// <summary>
        /// Name syntax is always checked first. The identifier checks run only when the new name
        /// differs from the current one by more than letter case, so renaming Speed to SPEED skips
        /// them. Table states ask their parent element; other states ask their owner and, if it is
        /// an object definition, ask it again.
        /// </summary>
        public bool CanRenameTo(string name, ref string error)
        {
            if (!NameValidator.IsValidName(name, ref error))
                return false;

            if (!StringExtensions.IsSameIgnoreCaseAlt(this.Name, name))
            {
                if (OwnerReference?.Model is TableStateDefinition tableDef)
                {
                    if (!tableDef.GetParentElement().IsValidIdentifier(name, ref error))
                        return false;
                }
                else if (GetOwner() is not null &&
                    !GetOwner().IsValidIdentifier(name, ref error))
                {
                    return false;
                }

                Storage.ObjectDefinition definitionOwner = null;
                if (OwnerReference != null)
                {
                    definitionOwner = OwnerReference.Model as Storage.ObjectDefinition;
                }
                if (definitionOwner != null && !definitionOwner.IsValidIdentifier(name, ref error))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets an object that contains the function members associated with the specified name.
        /// </summary>
        public virtual IAutoCompleteProvider GetAutoCompleteObject(string text, AutoCompleteOptions style, Storage.ObjectDefinition manager)
        {
            // Everything before the first parenthesis is treated as the function name, so
            // "Average(3)" is matched as Average.
            string functionName = (text.Contains("("))
                ? text.Substring(0, text.IndexOf("("))
                : text;

            // A recognized built-in returns the provider for its result type: hidden
            // element-reference functions, locations, schedules, tasks and stock references each
            // have their own. Any other recognized function returns null without trying the
            // parameters.
            foreach (string builtin in FunctionLookup.GetStateFunctionNames(this, null, true, true, true, true, true, true))
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(functionName, builtin))
                {
                    FunctionInfo info = FunctionLookup.GetFunctionFromState(this, functionName, null);
                    if (info.isHidden)
                        return new ExpressionResultAutoComplete(info);

                    if (info.resultType == ExpressionResultType.Location)
                        return LocationCompletionProvider.GetInstance();

                    if (info.resultType == ExpressionResultType.ScheduleReference)
                        return DateTimeCompletion.Instance;

                    if (info.resultType == ExpressionResultType.TaskReference)
                        return TokenCompletion.Instance;

                    if (info.resultType == ExpressionResultType.StockReplenishmentOrderReference)
                        return StockReplenishmentOrderAutoComplete.Instance();

                    if (info.resultType == ExpressionResultType.StockRequirementReference)
                        return StockRequirementAutoComplete.Instance();

                    if (info.resultType == ExpressionResultType.StorageStockReservationReference)
                        return StorageStockReservationAutoComplete.Instance();

                    return null;
                }
            }

            // Parameter completion is tried only when the text matched no built-in function.
            if (Parameters != null)
            {
                IAutoCompleteProvider parameters = new ParameterAutoComplete(this).GetAutoCompleteObject(text, style, manager);
                if (parameters != null)
                    return parameters;
            }

            return null;
        }

        /// <summary>
        /// Adds the functions and choices available to autocomplete.
        /// </summary>
        public virtual void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions style, Storage.ObjectDefinition manager)
        {
            // With the IncludeTables option, the second lookup flag is turned off; the
            // IncludeLists option drives the third. Every function choice is marked preferred.
            foreach (string name in FunctionLookup.GetStateFunctionNames(this, null, true, !style.HasFlag(AutoCompleteOptions.IncludeTables), style.HasFlag(AutoCompleteOptions.IncludeLists), true, true, true))
            {
                FunctionInfo info = FunctionLookup.GetFunctionFromState(this, name, null);
                AutoCompleteChoice choice = new AutoCompleteChoice(info.GetDisplaySignature(), info.GetChoiceType(), info.GetResultCode(), info.displayName, null);
                choice.SetPreferred(true);
                // Choices are marked when they lead to further completion: hidden functions and
                // results that are locations, schedules, tasks or stock references. This list also
                // includes inventory stock reservations, which GetAutoCompleteObject has no
                // provider for.
                choice.SetMarked(info.isHidden || info.resultType == ExpressionResultType.Location || info.resultType == ExpressionResultType.ScheduleReference ||
                    info.resultType == ExpressionResultType.TaskReference || info.resultType == ExpressionResultType.StockRequirementReference ||
                    info.resultType == ExpressionResultType.StorageStockReservationReference || info.resultType == ExpressionResultType.InventoryStockReservationReference);
                choices.Add(choice);
            }

            // Parameters and the random and key functions of table states are offered only when
            // tables are not being completed.
            if (!style.HasFlag(AutoCompleteOptions.IncludeTables))
            {
                if (Parameters != null)
                {
                    new ParameterAutoComplete(this).GetAutoCompleteChoices(choices, style, manager);
                }

                if (IsInTableModel())
                {
                    if (SupportsRandomFunctions())
                    {
                        AutoCompleteChoice randomRow = new AutoCompleteChoice(ReferenceNames.RandomRowKeyword, AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForTableStateFunctionRandomRow, "RandomRow[( stream )]");
                        randomRow.SetPreferred(true);
                        choices.Add(randomRow);
                    }
                    AutoCompleteChoice randomValue = new AutoCompleteChoice(ReferenceNames.RandomValueKeyword, AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForTableStateFunctionRandomValue, "RandomValue[( stream )]");
                    randomValue.SetPreferred(true);
                    choices.Add(randomValue);
                    // RowForKey is offered only when the owning table has a single key and this
                    // state is that key.
                    if (!GetOwningTable().GetModel().HasMultipleKeys() && ReferenceEquals(GetOwningTable().GetModel().GetKeyState(), this))
                    {
                        AutoCompleteChoice rowForKey = new AutoCompleteChoice(string.Concat(ReferenceNames.RowForKeyKeyword, "( key )"), AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForTableStateFunctionRowForKey, null);
                        rowForKey.SetPreferred(true);
                        choices.Add(rowForKey);
                    }
                }
            }
        }

        public bool SupportsRandomFunctions()
        {
            // Only the base class itself qualifies, not subclasses, and only for Integer, Real and
            // date-time states. Boolean states are excluded.
            return GetType() == typeof(StateVariableDefinition) && (DataType == NumericDataType.Integer || DataType == NumericDataType.Real || DataType == NumericDataType.DateTime);
        }

        public AutoCompleteChoiceType GetAutoCompleteChoiceType()
        {
            // Statistic states get their own choice type, and GetAutoCompleteGroup follows the
            // same test to pick the group.
            if (IsStatisticVariable())
                return AutoCompleteChoiceType.StatisticVariable;
            return AutoCompleteChoiceType.StateVariable;
        }

        public ValueKind GetAutoCompleteGroup()
        {
            if (IsStatisticVariable())
                return ValueKind.Value44;
            return ValueKind.Value1;
        }

        /// <summary>
        /// Refreshes the property bindings.
        /// </summary>
        public virtual void Refresh(RefreshReason action)
        {
            // A partial refresh always rebinds. Otherwise the binding is redone only while it
            // reports an error, re-running the lookup with the current name.
            if (action == RefreshReason.Partial || GetBoundNameError() != null)
                SetBoundName(GetBoundName());

            // The same rule applies to the unit type property: rebind on a partial refresh or
            // while the named property is missing.
            if (action == RefreshReason.Partial || GetUnboundPropertyMessage() != null)
                SetUnitTypePropertyName(GetUnitTypePropertyName());
        }

        /// <summary>
        /// Called when any parent object has a property change.
        /// </summary>
        public virtual void UpdateForParentObjectPropertyChange(PropertyDefinition targetDescriptor, ChangeScope action)
        {
            // A change to the bound unit type property redoes the lookup, because the property's
            // name or unit type may have changed.
            if (unitTypeProperty == targetDescriptor)
                SetUnitTypePropertyName(GetUnitTypePropertyName());

            // A Scope2 change to the bound repeat group itself, or to a property inside it,
            // rebinds so sizes and errors follow the group's columns.
            if (ReferenceEquals(GetBoundList(), targetDescriptor) && action == ChangeScope.Scope2)
                SetBoundName(GetBoundName());

            if (GetBoundList() != null)
            {
                if (ReferenceEquals(GetBoundList(), targetDescriptor.ParentGroup?.ParentProperty) &&
                    action == ChangeScope.Scope2)
                    SetBoundName(GetBoundName());
            }
        }

        /// <summary>
        /// Called when any parent object has a state change.
        /// </summary>
        public virtual void UpdateForParentObjectStateChange(StateVariableDefinition targetDescriptor, ChangeScope action)
        {
        }

        /// <summary>
        /// Called when any parent object has an event change.
        /// </summary>
        public virtual void UpdateForParentObjectEventChange(EventDefinition targetDescriptor, ChangeScope action)
        {
        }

        /// <summary>
        /// Called when any parent object has a member element change.
        /// </summary>
        public virtual void UpdateForParentObjectMemberElementChange(ModelElement targetDescriptor, ChangeScope action)
        {
        }

        /// <summary>
        /// Called when any parent object has a list change.
        /// </summary>
        public virtual void UpdateForParentObjectListChange(ObjectList targetDescriptor, ChangeScope action)
        {
        }

        public virtual void UpdateForParentObjectListTupleChange(ObjectList targetDescriptor, TableRow row, ChangeScope action)
        {
        }

        /// <summary>
        /// Called when any parent object has a table change.
        /// </summary>
        public virtual void UpdateForParentObjectTableChange(BoundTable targetDescriptor, ChangeScope action)
        {
            // Only a Scope2 change to the bound table rebinds. Changes to other tables are
            // ignored.
            if (GetBoundTable() == targetDescriptor && action == ChangeScope.Scope2)
                SetBoundName(GetBoundName());
        }

        public virtual void UpdateForParentObjectTableColumnChange(BoundTable targetDescriptor, PropertyDefinition sender, ChangeScope action)
        {
            // Column changes on the bound table can change which columns count toward the array
            // size, so the binding is checked again.
            if (GetBoundTable() == targetDescriptor && action == ChangeScope.Scope2)
                SetBoundName(GetBoundName());
        }

        public virtual void UpdateForParentObjectTableKeyChange(BoundTable targetDescriptor, TableRow row, PropertyInstance key, ChangeScope action)
        {
        }

        /// <summary>
        /// Called when any parent object has a work schedule change.
        /// </summary>
        public virtual void UpdateForParentObjectWorkScheduleChange(CalendarDefinition targetDescriptor, ChangeScope action)
        {
        }

        /// <summary>
        /// Called when any parent object has a day pattern change.
        /// </summary>
        public virtual void UpdateForParentObjectDayPatternChange(DayPattern2 targetDescriptor, ChangeScope action)
        {
        }

        /// <summary>
        /// Called when any parent object has a changeover matrix change.
        /// </summary>
        public virtual void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix targetDescriptor, ChangeScope action)
        {
        }

        /// <summary>
        /// Called when any parent object has a lookup table change.
        /// </summary>
        public virtual void UpdateForParentObjectLookupTableChange(LookupTable targetDescriptor, ChangeScope action)
        {
        }

        /// <summary>
        /// Called when any parent object has a rate table change.
        /// </summary>
        public virtual void UpdateForParentObjectRateTableChange(RateTable targetDescriptor, ChangeScope action)
        {
        }

        public virtual void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel targetDescriptor, ChangeScope action)
        {
        }

        /// <summary>
        /// Called when any parent object has a token definition change.
        /// </summary>
        public virtual void UpdateForParentObjectTokenDefinitionChange(TokenDefinition targetDescriptor, ChangeScope action)
        {
        }

        /// <summary>
        /// Called when any parent object has a library definition change.
        /// </summary>
        public virtual void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition targetDescriptor, ChangeScope action)
        {
        }

        /// <summary>
        /// Called when any parent object has a transfer point change.
        /// </summary>
        public virtual void UpdateForParentObjectTransferPointChange(ExternalNodeElement targetDescriptor, ChangeScope action)
        {
        }

        /// <summary>
        /// Called when any parent object has a function change.
        /// </summary>
        public virtual void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction targetDescriptor, ChangeScope action)
        {
        }

        /// <summary>
        /// Called when any parent object has an input parameter change.
        /// </summary>
        public virtual void UpdateForParentObjectInputParameterChange(InputParameter targetDescriptor, ChangeScope action)
        {
        }

        public virtual void UpdateForParentElementFunctionHasDuplicateName(string duplicateName)
        {
        }

        /// <summary>
        /// Adds all external state or parameter names referenced to this collection.
        /// </summary>
        public virtual void CollectReferencedObjects(IReferenceCollector collector)
        {
        }

        /// <summary>
        /// Called to write out element specific XML attributes to the state element.
        /// </summary>
        protected virtual void WriteXmlAttributes(XmlWriter writer, ItemsDocumentWriter actions)
        {
        }

        /// <summary>
        /// Called to write out element specific XML elements to the state element.
        /// </summary>
        protected virtual void WriteXmlBody(XmlWriter writer)
        {
        }

        /// <summary>
        /// Subclasses can turn this off to omit InitialValue and InitialValueUnits from the XML.
        /// </summary>
        protected virtual bool WriteOutValueInXml => true;

        /// <summary>
        /// Called to write the state XML.
        /// </summary>
        public void WriteXml(XmlWriter writer, ItemsDocumentWriter actions)
        {
            // The element name comes from GetXmlElementName, which must find a match for ReadXml's
            // partner, CreateFromXml, to recreate the same type.
            writer.WriteStartElement(GetXmlElementName());
            XmlFormatter.WriteAttribute(writer, "Name", Name);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "DisplayName", displayName);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "CategoryName", CategoryName);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Description", Description);
            if (!String.IsNullOrWhiteSpace(GetUnitTypePropertyName()))
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "UnitTypePropertyName", GetUnitTypePropertyName());

            if (WriteOutValueInXml)
            {
                // Date-time states write their date only when one is set. Other states write Value
                // with DefaultInitialValue passed as the default, followed by the unit name, but
                // only for Real states that have a unit type.
                if (DataType == NumericDataType.DateTime)
                {
                    if (GetInitialDateTime().HasValue)
                        XmlFormatter.WriteDateTimeAttribute(writer, "InitialValue", GetInitialDateTime().Value);
                }
                else
                {
                    XmlFormatter.WriteDoubleAttribute(writer, "InitialValue", Value, DefaultInitialValue);

                    if (SupportsUnitType && IsRealType() && GetEffectiveUnitType() != UnitType.None)
                        XmlFormatter.WriteAttribute(writer, "InitialValueUnits", GetUnitString());
                }
            }

            XmlFormatter.WriteBoolAttributeIfTrue(writer, "AutoResetWhenStatisticsCleared", AutoResetWhenStatisticsCleared);

            if (SupportsDisplayFormat)
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "DisplayFormat", GetDisplayFormat());

            if (GetIsReadOnly())
                XmlFormatter.WriteAttribute(writer, "ReadOnly", "True");

            if (GetIsPrivate())
                XmlFormatter.WriteAttribute(writer, "Private", "True");

            // Unbound states with at least one dimension write their sizes as a comma list, so a 3
            // by 4 matrix writes "3,4". Bound states write the binding name instead. A binding
            // name that is empty falls into the sizes branch.
            if (SupportsDimensions)
            {
                if (String.IsNullOrEmpty(GetBoundName()))
                {
                    if (GetDimensionCount() != 0)
                    {
                        List<uint> dimList = new List<uint>();
                        for (uint i = 0; i < GetDimensionCount(); ++i)
                            dimList.Add(GetDimensionSize(i, null));

                        string dims = String.Join(",", dimList.ConvertAll<string>(delegate (uint d) { return d.ToString(); }).ToArray());
                        XmlFormatter.WriteAttribute(writer, "Dimensions", dims);
                    }
                }
                else
                {
                    XmlFormatter.WriteAttribute(writer, "BoundTable", GetBoundName());
                }
            }

            // The effective type is written, so date-time states would write Time, although they
            // support no units and skip this block.
            if (SupportsUnitType && GetEffectiveUnitType() != UnitType.None)
            {
                XmlFormatter.WriteAttribute(writer, "UnitType", GetEffectiveUnitType().ToString());
            }

            // Subclass attributes follow the base ones, and the body comes last, before the
            // element is closed.
            WriteXmlAttributes(writer, actions);
            WriteXmlBody(writer);
            writer.WriteEndElement();
        }

        protected virtual void ReadXmlAttributes(XmlReader reader, XmlReadContext actions)
        {
        }

        protected virtual bool ReadXmlBody(XmlReader reader)
        {
            return false;
        }

        /// <summary>
        /// Reads the state from its XML element.
        /// </summary>
        public void ReadXml(XmlReader reader, XmlReadContext actions)
        {
            // Attributes are applied in order, and the order matters. Name first; then unit type
            // property name and initial value; then the dimensions, which a BoundTable attribute
            // overrides with 2; then unit type before unit name, because the unit name is resolved
            // within the unit type.
            XmlFormatter.ReadSimpleElement(reader, reader.Name,
                delegate (XmlReader r)
                {
                    // On import, a name that differs from the current one is made unique within
                    // the owner. Otherwise it is taken as is. A missing or empty Name keeps the
                    // current name, such as a factory's temporary one.
                    string nm = r.GetAttribute("Name");
                    if (!String.IsNullOrEmpty(nm) && !StringExtensions.IsSameIgnoreCaseAlt(Name, nm))
                    {
                        if (actions.GetImportMode() == XmlReadContext.ImportMode.Import &&
                            GetOwner() != null)
                        {
                            Name = GetOwner().GetUniqueName(nm, false);
                        }
                        else
                        {
                            Name = nm;
                        }
                    }
                    XmlFormatter.ReadBoolAttribute(r, "DisplayName", delegate (string str) { displayName = str; });
                    XmlFormatter.ReadBoolAttribute(r, "CategoryName", delegate (string str) { CategoryName = str; });
                    XmlFormatter.ReadBoolAttribute(r, "Description", delegate (string str) { Description = str; });
                    XmlFormatter.ReadBoolAttribute(r, "UnitTypePropertyName", delegate (string str) { SetUnitTypePropertyName(str); });
                    // Both readers receive the InitialValue attribute. The double one sets Value
                    // through its setter; the date one sets initialDateTime.
                    XmlFormatter.ReadBoolAttribute(r, "InitialValue", delegate (double d) { Value = d; });
                    XmlFormatter.ReadBoolAttribute(r, "InitialValue", delegate (DateTime t) { SetInitialDateTime(t); });
                    // Writes the field directly, so reading this flag raises no change event.
                    XmlFormatter.ReadBoolAttribute(r, "AutoResetWhenStatisticsCleared", delegate (bool b) { autoReset = b; });

                    if (SupportsDisplayFormat)
                        XmlFormatter.ReadBoolAttribute(r, "DisplayFormat", delegate (string str) { SetDisplayFormat(str); });

                    // Only the text True, in any case, turns these flags on. Their absence never
                    // turns them off.
                    if (StringExtensions.IsSameIgnoreCase(r.GetAttribute("ReadOnly"), "True"))
                        SetReadOnly(true);
                    if (StringExtensions.IsSameIgnoreCase(r.GetAttribute("Private"), "True"))
                        SetPrivate(true);

                    if (SupportsDimensions)
                    {
                        // The count is set from the number of comma-separated parts, so "3,4"
                        // gives two dimensions, before each size is set. A part that does not
                        // parse keeps the default size of 2, and a size below 2 is raised to 2.
                        string d = r.GetAttribute("Dimensions");
                        if (!String.IsNullOrEmpty(d))
                        {
                            string[] dims = d.Split(',');
                            if (dims.Length > 0)
                            {
                                SetDimensionCount((uint)dims.Length);
                                for (int i = 0; i < dims.Length; ++i)
                                {
                                    uint val = 0;
                                    if (UInt32.TryParse(dims[i], out val))
                                    {
                                        SetDimensionSize((uint)i, val);
                                    }
                                }
                            }
                        }

                        // Reading a binding runs SetBoundName, which forces two dimensions and
                        // reports an error on the owner when the name resolves to nothing.
                        string table = r.GetAttribute("BoundTable");
                        if (!string.IsNullOrEmpty(table))
                        {
                            SetBoundName(table);
                        }
                    }
                    if (SupportsUnitType)
                    {
                        // Assigns the field directly rather than calling SetUnitType, so the unit
                        // code is not reset. The InitialValueUnits read next can then set the
                        // stored unit.
                        XmlFormatter.ReadBoolAttribute<UnitType>(r, "UnitType", delegate (UnitType type) { unitType = type; });

                        string units = r.GetAttribute("InitialValueUnits");
                        if (!string.IsNullOrEmpty(units))
                            SetUnitString(units);
                    }

                    // Subclasses read their own attributes last, after the base state has been
                    // configured. Element content is left to ReadXmlBody.
                    ReadXmlAttributes(r, actions);
                },
                delegate (XmlReader r)
                {
                    return ReadXmlBody(r);
                });
        }

        public string GetXmlElementName()
        {
            // Plain states are named by their data type. Real states fall through to the registry,
            // where the first entry for this type is DiscreteState.
            if (GetType() == typeof(StateVariableDefinition))
            {
                if (DataType == NumericDataType.Integer)
                    return "IntegerState";
                if (DataType == NumericDataType.Boolean)
                    return "BooleanState";
                if (DataType == NumericDataType.DateTime)
                    return "DateTimeState";
            }

            Type type = GetType();
            // The first registry entry with an exact type match wins. Queue subclasses without
            // their own entry share QueueState, and any other type returns null.
            foreach (StateRegistration registration in StateRegistrations)
            {
                if (registration.StateType == type)
                    return registration.ElementName;
            }

            if (type.IsSubclassOf(typeof(QueueStateBase)))
                return "QueueState";

            return null;
        }

        /// <summary>
        /// Creates a state of the type named by the current XML element and adds it to the owner's states.
        /// </summary>
        public static StateVariableDefinition CreateFromXml(XmlReader reader, XmlReadContext actions, ElementDefinition owner)
        {
            // Element names are compared exactly, including case. The factory gives a temporary
            // name, which the Name attribute normally replaces during ReadXml.
            StateVariableDefinition state = null;
            string elementName = reader.Name;
            foreach (StateRegistration registration in StateRegistrations)
            {
                if (registration.ElementName == elementName)
                {
                    state = registration.Factory("__TEMP_STATE__");
                    break;
                }
            }

            // The state is appended to the owner's collection before its attributes are read, so
            // the name, binding and unit lookups during reading run with the state already in that
            // collection.
            if (state != null)
            {
                owner.GetStates().AppendState(state);
                state.ReadXml(reader, actions);
            }

            // Unknown element names produce a load warning and a null result, and nothing is added
            // to the owner.
            if (state == null)
                actions.AddWarning(string.Format(ResourceStrings.LoadWarningCouldNotLoadState(), elementName), null);

            return state;
        }

        public string ProjectItemName()
        {
            // Names the enclosing item: an object definition's coordinator, a table state's output
            // table, or otherwise the owner's own name. A state with no owner returns null.
            if (GetOwner() != null)
            {
                Storage.ObjectDefinition definition = GetOwner() as Storage.ObjectDefinition;
                if (definition != null && definition.Coordinator != null)
                    return definition.Coordinator.Name;

                TableStateDefinition table = GetOwner() as TableStateDefinition;
                if (table != null)
                    return table.GetParentElement().GetOutputTable().Name;

                return GetOwner().Name;
            }
            return null;
        }

        public string ItemName()
        {
            return Name;
        }

        public string ItemTypeName()
        {
            return GetGridObjectClassName();
        }

        /// <summary>
        /// Only the name and description keys are searchable. Keys are compared by reference, and
        /// any other key returns null.
        /// </summary>
        public string GetNameForKey(object key)
        {
            if (key == SearchResultSet.NameKey)
                return "Name";
            if (key == SearchResultSet.DescriptionKey)
                return "Description";
            return null;
        }

        public string GetDisplayNameForKey(object key)
        {
            if (key == SearchResultSet.NameKey)
                return "Name";
            if (key == SearchResultSet.DescriptionKey)
                return "Description";
            return null;
        }

        public string SearchableValueFor(object key)
        {
            if (key == SearchResultSet.NameKey)
                return Name;
            if (key == SearchResultSet.DescriptionKey)
                return Description;
            return null;
        }

        public void SubmitToSearch(ISearchItemReceiver receiver, ModelSession session)
        {
            // The name is always offered to search. The description is offered only when the state
            // belongs to the session's object definition under IsOwnedBy's rules.
            receiver.SetSearchItem(this, SearchResultSet.NameKey, session);
            if (IsOwnedBy(session.GetObjectDefinition()))
                receiver.SetSearchItem(this, SearchResultSet.DescriptionKey, session);
        }

        GalteZa.DorvetecUnitType GalteZa.IUnitizedStateDefinition.UnitType
        {
            get
            {
                // The interface reports the effective unit type after mapping it to its own enum.
                // Setting it goes through SetUnitType, so the unit code resets as it does in the
                // grid.
                return UnitTypeMapper.ToApiUnitType(GetEffectiveUnitType());
            }
            set
            {
                SetUnitType(UnitTypeMapper.ToUnitType(value));
            }
        }

        string GalteZa.IUnitizedStateDefinition.UnitTypeProperty
        {
            get
            {
                return GetUnitTypePropertyName();
            }
            set
            {
                SetUnitTypePropertyName(value);
            }
        }

        /// <summary>
        /// Creates the empty per-container cache the first time GetFunctionTable asks for it.
        /// </summary>
        private static readonly Func<ServiceContainer, Dictionary<Type, ReadOnlyDictionary<string, FunctionInfo>>> FunctionCacheFactory = delegate (ServiceContainer g) { return new Dictionary<Type, ReadOnlyDictionary<string, FunctionInfo>>(); };

        /// <summary>
        /// The state types that can be read from and written to XML.
        /// </summary>
        public static readonly StateRegistration[] StateRegistrations = new StateRegistration[]
        {
            new StateRegistration() { ElementName = "DiscreteState", StateType = typeof(StateVariableDefinition), Factory = name => new StateVariableDefinition(name, false, false) },
            new StateRegistration() { ElementName = "IntegerState", StateType = typeof(StateVariableDefinition), Factory = name => new StateVariableDefinition(name, false, false) { DataType = NumericDataType.Integer } },
            new StateRegistration() { ElementName = "BooleanState", StateType = typeof(StateVariableDefinition), Factory = name => new StateVariableDefinition(name, false, false) { DataType = NumericDataType.Boolean } },
            new StateRegistration() { ElementName = "DateTimeState", StateType = typeof(StateVariableDefinition), Factory = name => new StateVariableDefinition(name, false, false) { DataType = NumericDataType.DateTime } },
            new StateRegistration() { ElementName = "LevelState", StateType = typeof(RateObject), Factory = name => new RateObject(name, false, false) },
            new StateRegistration() { ElementName = "MovementState", StateType = typeof(AccelerationPropertyBag), Factory = name => new AccelerationPropertyBag(name, false, false) },
            new StateRegistration() { ElementName = "DirectedMovementState", StateType = typeof(PoseObject), Factory = name => new PoseObject(name, false, false) },
            new StateRegistration() { ElementName = "ListState", StateType = typeof(ConveyorElement), Factory = name => new ConveyorElement(name, false, false) },
            new StateRegistration() { ElementName = "QueueState", StateType = typeof(QueueStateDefinition<TravelingEntity>), Factory = name => new QueueStateDefinition<TravelingEntity>(name, false, false) },
            new StateRegistration() { ElementName = "EntityQueueState", StateType = typeof(VolumeWeightState), Factory = name => new VolumeWeightState(name, Dorvetec.Containers.QueueStateType.Undefined) },
            new StateRegistration() { ElementName = "SizeState", StateType = typeof(BoxObject), Factory = name => new BoxObject(name, false, false) },
            new StateRegistration() { ElementName = "StringState", StateType = typeof(StringStateDefinition), Factory = name => new StringStateDefinition(name, false, false) },
            new StateRegistration() { ElementName = "ElementReferenceState", StateType = typeof(ElementTypeGridItem), Factory = name => new ElementTypeGridItem(name, false, false, null) },
            new StateRegistration() { ElementName = "ForeignKeyState", StateType = typeof(TableIndexProperty), Factory = name => new TableIndexProperty(name, false) },
            new StateRegistration() { ElementName = "ListReferenceState", StateType = typeof(TimeOffset), Factory = name => new TimeOffset(name, false, false) },
            new StateRegistration() { ElementName = "StockReservationReferenceState", StateType = typeof(ServerElement), Factory = name => new ServerElement(name, false, false) },
        };

        /// <summary>
        /// Grid editor for one dimension's size. Every access checks the index against the current
        /// count, because the count can shrink while the item is still shown, and out-of-range
        /// reads give 0.
        /// </summary>
        private class DimensionProperty : DelegatedProperty<uint>
        {
            private StateVariableDefinition owner;
            private uint index;

            public DimensionProperty(StateVariableDefinition owner, uint index) : base(null, null, null, null, null, null, null, null, null)
            {
                this.owner = owner;
                this.index = index;
            }

            protected override void SetPropertyValue(uint value)
            {
                if (index < owner.GetDimensionCount())
                    owner.SetDimensionSize(index, value);
            }

            protected override uint GetPropertyValue()
            {
                if (index < owner.GetDimensionCount())
                    return owner.GetDimensionSize(index, null);

                return 0u;
            }

            public override bool IsVisible()
            {
                return index < owner.GetDimensionCount();
            }
        }

        /// <summary>
        /// The grid's dimension choice editor. Its value is the keyword text, and its nested items
        /// depend on the mode: a table or repeat group picker while a binding name is set,
        /// otherwise one size editor for each dimension.
        /// </summary>
        private class BoundNameProperty : DelegatedProperty<string>, IGridPropertyItemProvider
        {
            private StateVariableDefinition owner;

            public BoundNameProperty(StateVariableDefinition owner) : base(null, null, null, null, null, null, null, null, null)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Every edit goes through SetDimensionChoice, which clears the binding before applying
            /// the chosen keyword or number.
            /// </summary>
            protected override void SetPropertyValue(string value)
            {
                owner.SetDimensionChoice(value);
            }

            protected override string GetPropertyValue()
            {
                return owner.GetDimensionChoice();
            }

            public override string[] DisplayedValuesNeeded()
            {
                return owner.GetDimensionChoices();
            }

            /// <summary>
            /// The picker lists the binding choices and shows the binding error, if any. In array
            /// mode, each size item starts from the stored size and defaults to
            /// DefaultDimensionSize.
            /// </summary>
            public TreeItemList GetGridPropertyItemList(TreeItemList itemList, ObjectDefinition propertyBagDefinition)
            {
                if (owner.GetBoundName() != null)
                {
                    TreeItem tableItem = new TreeItem(ResourceStrings.StateTableName(), (TreeItem)null, owner.GetBoundName(), String.Empty,
                        PropertyGridFeel.list, ResourceStrings.StateTableNameDesc(),
                        new DelegatedProperty<string>(
                            () => { return owner.GetBoundName(); },
                            (v) => { owner.SetBoundName(v); },
                            null,
                            GetTableChoices,
                            () => { return owner.GetBoundNameError(); },
                            null, null, null, null));
                    itemList.Add(tableItem);
                }
                else
                {
                    for (uint index = 0; index < owner.GetDimensionCount(); index++)
                    {
                        string label = GetDimensionLabel(index);
                        string description = string.Format(ResourceStrings.DimensionSizeDesc, index + 1);
                        TreeItem sizeItem = new TreeItem(label, (TreeItem)null,
                            index < owner.GetDimensionCount() ? owner.GetDimensionSize(index, null) : DefaultDimensionSize,
                            DefaultDimensionSize, PropertyGridFeel.edit, description, new DimensionProperty(owner, index));
                        sizeItem.SetVisible(true);
                        itemList.Add(sizeItem);
                    }
                }
                return itemList;
            }

            /// <summary>
            /// Lists the names of tables, then repeat groups, that have at least one column
            /// counting toward the array size, so only targets SetBoundName would keep are offered.
            /// Table states look in the definition owning their parent's output table. With no
            /// definition, the list is empty.
            /// </summary>
            private string[] GetTableChoices()
            {
                Storage.ObjectDefinition definition = owner.GetOwner() as Storage.ObjectDefinition;
                if (definition == null)
                {
                    TableStateDefinition table = owner.GetOwner() as TableStateDefinition;
                    if (table != null)
                        definition = table.GetParentElement().GetOutputTable().Parent;
                }

                if (definition == null)
                    return new string[0];

                IEnumerable<string> tables = definition.GetScheduleHelper().OfType<BoundTable>()
                    .Where(t => t.GetModel().Exists(p => owner.ColumnCountsForArraySize(p)))
                    .Select(t => t.Name);
                IEnumerable<string> lists = definition.GetRootPropertyGroup().OfType<RepeatingPropertyDefinition>()
                    .Where(l => l.Definitions.OfType<PropertyDefinition>().Any(p => owner.ColumnCountsForArraySize(p)))
                    .Select(l => l.Name);
                return tables.Concat(lists).ToArray();
            }
        }

        /// <summary>
        /// Creates a state with the given name.
        /// </summary>
        public delegate StateVariableDefinition StateVariableFactory(string name);

        /// <summary>
        /// Associates a state type with its XML element name and factory.
        /// </summary>
        public struct StateRegistration
        {
            /// <summary>
            /// The XML element name that CreateFromXml matches exactly and GetXmlElementName
            /// returns for StateType.
            /// </summary>
            public string ElementName;
            public Type StateType;
            public StateVariableFactory Factory;
        }

        /// <summary>
        /// Returns the raw name, not the display name.
        /// </summary>
        public override string ToString()
        {
            return RawName;
        }
    }
}
