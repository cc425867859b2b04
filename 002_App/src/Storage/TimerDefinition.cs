/*
 * Defines a Timer model element. TimerDefinition builds its ordered list of editable properties,
 * two states (Enabled and ElapsedTime) and one event. TimerElement holds one instance's bound
 * property objects and creates a TimerElement2 run space at run time. Most properties are tied to
 * a numeric value of the IntervalType enum, so each group belongs to one kind of interval. When a
 * file is loaded, GetPropertyForLoad maps older property names to current ones by file version.
 * DefineProperties and BindPropertyInstanceReferences rely on one shared positional order, which
 * must stay aligned.
 */
using System;
using AllocationModel;
using App.Experiments;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using Definitions;
using Experimentation;
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using Tables;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;
using ElementDefinition = Hosting.ElementDefinition;
namespace Storage
{
    /// <summary>
    /// Registered under the name "Timer". Each constructed definition fills its root property
    /// group, its states and its events exactly once.
    /// </summary>
    class TimerDefinition : ElementDefinition
    {
        public TimerDefinition(ServiceContainer services) : base("Timer", services)
        {
            DefineProperties();
            DefineStates();
            DefineEvents();
        }
        /// <summary>
        /// The order of the Add calls at the end of this method is the order in which
        /// TimerElement.BindPropertyInstanceReferences reads the instances back and casts them by
        /// position.
        /// </summary>
        void DefineProperties()
        {
            SetDescription(ResourceStrings.ElementDescriptionTimer);
            // Every switched property below references this object, so it must be built first. Its
            // default is the name of the enum's zero value, whatever member that is.
            EnumProperty intervalType = new EnumProperty("IntervalType", typeof(DorvetecEnums.TimerIntervalType)) { DisplayName = ResourceStrings.TimerIntervalTypeDisplayName(), Description = ResourceStrings.TimerIntervalTypeDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = default(DorvetecEnums.TimerIntervalType).ToString() };
            ExpressionProperty timeOffset = new ExpressionProperty("TimeOffset") { DisplayName = ResourceStrings.TimerTimeOffsetDisplayName(), Description = ResourceStrings.TimerTimeOffsetDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = "0.0" };
            // Shown when IntervalType's numeric value is below 2.0. For example, value 0 passes (0
            // < 2), and value 1 also passes, so at 1 this group and the Equal-1.0 group for
            // StateVariableName and StateValue both apply.
            timeOffset.SwitchProperty = intervalType;
            timeOffset.SetSwitchValue(2.0);
            timeOffset.SwitchNumericCondition = DorvetecEnums.SwitchNumericConditions.LessThan;
            // The unit is fixed to time. Sub-type 0 is the default unit chosen within that type.
            timeOffset.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            timeOffset.SetDefaultUnitSubType(0);
            ExpressionProperty timeInterval = new ExpressionProperty("TimeInterval") { DisplayName = ResourceStrings.TimerTimeIntervalDisplayName(), Description = ResourceStrings.TimerTimeIntervalDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = "1.0" };
            timeInterval.SwitchProperty = intervalType;
            timeInterval.SetSwitchValue(2.0);
            timeInterval.SwitchNumericCondition = DorvetecEnums.SwitchNumericConditions.LessThan;
            timeInterval.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            timeInterval.SetDefaultUnitSubType(0);
            // This property is tied to IntervalType by equality with 1.0. Because it is not
            // required, it may stay at its empty default.
            StateReferenceProperty stateVariableName = new StateReferenceProperty("StateVariableName") { DisplayName = ResourceStrings.TimerStateVariableNameDisplayName(), Description = ResourceStrings.TimerStateVariableNameDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = string.Empty };
            stateVariableName.SwitchProperty = intervalType;
            stateVariableName.SetSwitchValue(1.0);
            stateVariableName.SwitchNumericCondition = DorvetecEnums.SwitchNumericConditions.Equal;
            stateVariableName.RequiredValue = false;
            ExpressionProperty stateValue = new ExpressionProperty("StateValue") { DisplayName = ResourceStrings.TimerStateValueDisplayName(), Description = ResourceStrings.TimerStateValueDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = "0" };
            stateValue.SwitchProperty = intervalType;
            stateValue.SetSwitchValue(1.0);
            stateValue.SwitchNumericCondition = DorvetecEnums.SwitchNumericConditions.Equal;
            // Unlike the time-based expressions, this one has no fixed unit type. Its unit follows
            // whatever state variable StateVariableName refers to.
            stateValue.SetUnitTypeProperty(stateVariableName);
            // Switch value 2.0 is set here, but no SwitchNumericCondition is set, unlike
            // TimeOffset and TimeInterval. This property and RateScaleFactor therefore use the
            // property type's default comparison against 2.0.
            RateTableReferenceProperty rateTable = new RateTableReferenceProperty("RateTable") { DisplayName = ResourceStrings.TimerRateTableDisplayName(), Description = ResourceStrings.TimerRateTableDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = string.Empty, SwitchProperty = intervalType };
            rateTable.SetSwitchValue(2.0);
            rateTable.RequiredValue = false;
            ExpressionProperty rateScaleFactor = new ExpressionProperty("RateScaleFactor") { DisplayName = ResourceStrings.TimerRateScaleFactorDisplayName(), Description = ResourceStrings.TimerRateScaleFactorDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = "1.0" };
            rateScaleFactor.SwitchProperty = intervalType;
            rateScaleFactor.SetSwitchValue(2.0);
            // Tied to switch value 3.0 with no explicit condition. The name is optional and
            // defaults to empty, and TriggeringEventCount below shares the same switch value.
            StringProperty triggeringEventName = new StringProperty("TriggeringEventName") { DisplayName = ResourceStrings.TimerTriggeringEventNameDisplayName(), Description = ResourceStrings.TimerTriggeringEventNameDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, SwitchProperty = intervalType };
            triggeringEventName.SetSwitchValue(3.0);
            triggeringEventName.RequiredValue = false;
            triggeringEventName.DefaultString = string.Empty;
            ExpressionProperty triggeringEventCount = new ExpressionProperty("TriggeringEventCount") { DisplayName = ResourceStrings.TimerTriggeringEventCountDisplayName(), Description = ResourceStrings.TimerTriggeringEventCountDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = "1" };
            triggeringEventCount.SwitchProperty = intervalType;
            triggeringEventCount.SetSwitchValue(3.0);
            // This property, ArrivalEventsPerTimeSlot, ArrivalTimeDeviation,
            // ArrivalNoShowProbability and RepeatingArrivalPattern all switch on 4.0. Of these,
            // only the deviation carries a time unit.
            TableAndColumnPropertyDefinition arrivalTimeProperty = new TableAndColumnPropertyDefinition("ArrivalTimeProperty") { DisplayName = ResourceStrings.TimerArrivalTimePropertyDisplayName(), Description = ResourceStrings.TimerArrivalTimePropertyDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, SwitchProperty = intervalType };
            arrivalTimeProperty.SetSwitchValue(4.0);
            arrivalTimeProperty.RequiredValue = false;
            arrivalTimeProperty.DefaultString = string.Empty;
            ExpressionProperty arrivalEventsPerTimeSlot = new ExpressionProperty("ArrivalEventsPerTimeSlot") { DisplayName = ResourceStrings.TimerArrivalEventsPerTimeSlotDisplayName(), Description = ResourceStrings.TimerArrivalEventsPerTimeSlotDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = "1" };
            arrivalEventsPerTimeSlot.SwitchProperty = intervalType;
            arrivalEventsPerTimeSlot.SetSwitchValue(4.0);
            // Filed under advanced options, while the rest of its switch group sits under basic
            // logic.
            ExpressionProperty arrivalTimeDeviation = new ExpressionProperty("ArrivalTimeDeviation") { DisplayName = ResourceStrings.TimerArrivalTimeDeviationDisplayName(), Description = ResourceStrings.TimerArrivalTimeDeviationDescription(), CategoryName = ResourceStrings.CategoryName_AdvancedOptions, DefaultString = "0.0" };
            arrivalTimeDeviation.SwitchProperty = intervalType;
            arrivalTimeDeviation.SetSwitchValue(4.0);
            arrivalTimeDeviation.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            arrivalTimeDeviation.SetDefaultUnitSubType(0);
            ExpressionProperty arrivalNoShowProbability = new ExpressionProperty("ArrivalNoShowProbability") { DisplayName = ResourceStrings.TimerArrivalNoShowProbabilityDisplayName(), Description = ResourceStrings.TimerArrivalNoShowProbabilityDescription(), CategoryName = ResourceStrings.CategoryName_AdvancedOptions, DefaultString = "0.0" };
            arrivalNoShowProbability.SwitchProperty = intervalType;
            arrivalNoShowProbability.SetSwitchValue(4.0);
            EnumProperty repeatingArrivalPattern = new EnumProperty("RepeatingArrivalPattern", typeof(DorvetecEnums.BooleanType)) { DisplayName = ResourceStrings.TimerRepeatingArrivalPatternDisplayName(), Description = ResourceStrings.TimerRepeatingArrivalPatternDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic };
            repeatingArrivalPattern.SwitchProperty = intervalType;
            repeatingArrivalPattern.SetSwitchValue(4.0);
            repeatingArrivalPattern.DefaultString = "False";
            // Not tied to IntervalType, so it and MaximumTime apply whatever interval type is
            // chosen. The default "Infinity" is stored as expression text.
            ExpressionProperty maximumEvents = new ExpressionProperty("MaximumEvents") { DisplayName = ResourceStrings.TimerMaximumEventsDisplayName(), Description = ResourceStrings.TimerMaximumEventsDescription(), CategoryName = ResourceStrings.CategoryName_StoppingConditions, DefaultString = "Infinity" };
            ExpressionProperty maximumTime = new ExpressionProperty("MaximumTime") { DisplayName = ResourceStrings.TimerMaximumTimeDisplayName(), Description = ResourceStrings.TimerMaximumTimeDescription(), CategoryName = ResourceStrings.CategoryName_StoppingConditions, DefaultString = "Infinity" };
            maximumTime.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            maximumTime.SetDefaultUnitSubType(0);
            ExpressionProperty randomNumberStream = new ExpressionProperty("RandomNumberStream") { DisplayName = ResourceStrings.TimerRandomNumberStreamDisplayName(), Description = ResourceStrings.TimerRandomNumberStreamDescription(), CategoryName = ResourceStrings.CategoryName_AdvancedOptions, DefaultString = "0" };
            randomNumberStream.SwitchProperty = intervalType;
            // Unlike the others, this switch matches by a list of enum member names in one string
            // rather than by a single numeric value.
            randomNumberStream.SwitchValues = "ArrivalTable, RateTable";
            // Not tied to IntervalType. It is optional and defaults to empty, like the triggering
            // event name.
            StringProperty resetEventName = new StringProperty("ResetEventName") { DisplayName = ResourceStrings.TimerResetEventNameDisplayName(), Description = ResourceStrings.TimerResetEventNameDescription(), CategoryName = ResourceStrings.CategoryName_AdvancedOptions, RequiredValue = false, DefaultString = string.Empty };
            EnumProperty initiallyEnabled = new EnumProperty("InitiallyEnabled", typeof(DorvetecEnums.BooleanType)) { DisplayName = ResourceStrings.TimerInitiallyEnabledDisplayName(), Description = ResourceStrings.TimerInitiallyEnabledDescription(), CategoryName = ResourceStrings.CategoryName_AdvancedOptions, DefaultString = "True" };
            // These 19 additions fix each property's slot in the group. For example, timeOffset
            // comes second, so BindPropertyInstanceReferences casts the base index plus one to
            // NumericExpression. Inserting or reordering here without matching that method makes
            // its casts fail or bind the wrong object.
            base.GetRootPropertyGroup().Add(intervalType);
            base.GetRootPropertyGroup().Add(timeOffset);
            base.GetRootPropertyGroup().Add(timeInterval);
            base.GetRootPropertyGroup().Add(stateVariableName);
            base.GetRootPropertyGroup().Add(stateValue);
            base.GetRootPropertyGroup().Add(rateTable);
            base.GetRootPropertyGroup().Add(rateScaleFactor);
            base.GetRootPropertyGroup().Add(triggeringEventName);
            base.GetRootPropertyGroup().Add(triggeringEventCount);
            base.GetRootPropertyGroup().Add(arrivalTimeProperty);
            base.GetRootPropertyGroup().Add(arrivalEventsPerTimeSlot);
            base.GetRootPropertyGroup().Add(arrivalTimeDeviation);
            base.GetRootPropertyGroup().Add(arrivalNoShowProbability);
            base.GetRootPropertyGroup().Add(repeatingArrivalPattern);
            base.GetRootPropertyGroup().Add(maximumEvents);
            base.GetRootPropertyGroup().Add(maximumTime);
            base.GetRootPropertyGroup().Add(randomNumberStream);
            base.GetRootPropertyGroup().Add(resetEventName);
            base.GetRootPropertyGroup().Add(initiallyEnabled);
        }
        void DefineStates()
        {
            // Appended first, so it sits at the index GetEnabledVariable reads.
            StateVariableDefinition enabled = new StateVariableDefinition("Enabled", false, false, DorvetecEnums.NumericDataType.Boolean) { Description = ResourceStrings.TimerEnabledDescription() };
            // ElapsedTime is a RateObject rather than a plain state variable. It is appended after
            // Enabled.
            RateObject elapsedTime = new RateObject("ElapsedTime", true, false) { Description = ResourceStrings.TimerElapsedTimeDescription() };
            base.GetStates().AppendState(enabled);
            base.GetStates().AppendState(elapsedTime);
        }
        void DefineEvents()
        {
            // The timer declares just this one event, named "Event".
            Recording.EventDefinition timerEvent = new Recording.EventDefinition("Event", false) { Description = ResourceStrings.TimerEventDescription() };
            base.GetEvents().AddEvent(timerEvent);
        }
        /// <summary>
        /// Every instance created this way has private scope, whatever the caller intends.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new TimerElement(this, name, DorvetecEnums.ElementScope.Private);
        }
        /// <summary>
        /// Looks up the registered TimerDefinition in the given services and builds a new
        /// TimerElement with the given name. The cast holds because CreateInstance always returns a
        /// TimerElement.
        /// </summary>
        public static TimerElement FindDefinition(String name, ServiceContainer services)
        {
            return (TimerElement)ElementDefinition.GetDefinition<TimerDefinition>(services).CreateInstance(name);
        }
        public StateVariableDefinition GetEnabledVariable()
        {
            // Reads index 0 by position, which depends on Enabled being the first state appended
            // in DefineStates.
            StateVariableDefinition enabled = GetStates().GetStateAt(0);
            return enabled;
        }
        /// <summary>
        /// The design-time type, which matches what CreateInstance returns.
        /// </summary>
        public override Type ElementType
        {
            get
            {
                return typeof(TimerElement);
            }
        }
        /// <summary>
        /// The run-time type, which matches what TimerElement.CreateElementRunSpace builds and what
        /// EventCount casts to.
        /// </summary>
        public override Type RunSpaceType
        {
            get
            {
                return typeof(TimerElement2);
            }
        }
        /// <summary>
        /// Maps property names from older files onto current properties. Each rule applies only
        /// below its version threshold, and a name that matches no rule falls through to the base
        /// lookup.
        /// </summary>
        public override PropertyDefinition GetPropertyForLoad(string propertyName, XmlReadContext context)
        {
            // For example, a file of version 78 naming "TriggeringEvent" resolves to
            // TriggeringEventName. At version 79 or later, the same name goes to the base lookup
            // instead.
            if (context.GetFileVersion() < 79 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "TriggeringEvent"))
            {
                return GetRootPropertyGroup().FindProperty("TriggeringEventName", FactoryFlag.Flag0);
            }
            // Below version 102, "ResetEvent" resolves to ResetEventName.
            if (context.GetFileVersion() < 102 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "ResetEvent"))
            {
                return GetRootPropertyGroup().FindProperty("ResetEventName", FactoryFlag.Flag0);
            }
            // Below version 223, "RepeatArrivalPattern" resolves to RepeatingArrivalPattern.
            if (context.GetFileVersion() < 223 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "RepeatArrivalPattern"))
            {
                return GetRootPropertyGroup().FindProperty("RepeatingArrivalPattern", FactoryFlag.Flag0);
            }
            return base.GetPropertyForLoad(propertyName, context);
        }

        /// <summary>
        /// Exposed to expressions as "EventCount". It returns the fire count as a double.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("EventCount")]
        static public double EventCount(ElementRunSpace runSpace, ExecutionContext context)
        {
            // The cast succeeds only when the run space came from
            // TimerElement.CreateElementRunSpace, which always builds a TimerElement2.
            return ((TimerElement2)runSpace).GetFireCount();
        }
    }
    /// <summary>
    /// One Timer in a model. Its fields mirror the definition's properties in the same order. Each
    /// setter is private and is called only from BindPropertyInstanceReferences.
    /// </summary>
    class TimerElement : ModelElement
    {
        /// <summary>
        /// These fields stay null until BindPropertyInstanceReferences assigns them from the
        /// property group. The constructor does not set them.
        /// </summary>
        EnumGridProperty intervalType;
        NumericExpression timeOffset;
        NumericExpression timeInterval;
        ConnectionArgument stateVariableName;
        NumericExpression stateValue;
        Experimentation.RateTableProperty rateTable;
        NumericExpression rateScaleFactor;
        LogExpressions.EventDefinition triggeringEventName;
        NumericExpression triggeringEventCount;
        Tables.TableColumnReference arrivalTimeProperty;
        NumericExpression arrivalEventsPerTimeSlot;
        NumericExpression arrivalTimeDeviation;
        NumericExpression arrivalNoShowProbability;
        EnumGridProperty repeatingArrivalPattern;
        NumericExpression maximumEvents;
        NumericExpression maximumTime;
        NumericExpression randomNumberStream;
        LogExpressions.EventDefinition resetEventName;
        EnumGridProperty initiallyEnabled;
        public EnumGridProperty GetIntervalType()
        {
            return intervalType;
        }
        void SetIntervalType(EnumGridProperty value)
        {
            intervalType = value;
        }
        public NumericExpression GetTimeOffset()
        {
            return timeOffset;
        }
        void SetTimeOffset(NumericExpression value)
        {
            timeOffset = value;
        }
        public NumericExpression GetTimeInterval()
        {
            return timeInterval;
        }
        void SetTimeInterval(NumericExpression value)
        {
            timeInterval = value;
        }
        public ConnectionArgument GetStateVariableName()
        {
            return stateVariableName;
        }
        void SetStateVariableName(ConnectionArgument value)
        {
            stateVariableName = value;
        }
        public NumericExpression GetStateValue()
        {
            return stateValue;
        }
        void SetStateValue(NumericExpression value)
        {
            stateValue = value;
        }
        public Experimentation.RateTableProperty GetRateTable()
        {
            return rateTable;
        }
        void SetRateTable(Experimentation.RateTableProperty value)
        {
            rateTable = value;
        }
        public NumericExpression GetRateScaleFactor()
        {
            return rateScaleFactor;
        }
        void SetRateScaleFactor(NumericExpression value)
        {
            rateScaleFactor = value;
        }
        public LogExpressions.EventDefinition GetTriggeringEventName()
        {
            return triggeringEventName;
        }
        void SetTriggeringEventName(LogExpressions.EventDefinition value)
        {
            triggeringEventName = value;
        }
        public NumericExpression GetTriggeringEventCount()
        {
            return triggeringEventCount;
        }
        void SetTriggeringEventCount(NumericExpression value)
        {
            triggeringEventCount = value;
        }
        public Tables.TableColumnReference GetArrivalTimeProperty()
        {
            return arrivalTimeProperty;
        }
        void SetArrivalTimeProperty(Tables.TableColumnReference value)
        {
            arrivalTimeProperty = value;
        }
        public NumericExpression GetArrivalEventsPerTimeSlot()
        {
            return arrivalEventsPerTimeSlot;
        }
        void SetArrivalEventsPerTimeSlot(NumericExpression value)
        {
            arrivalEventsPerTimeSlot = value;
        }
        public NumericExpression GetArrivalTimeDeviation()
        {
            return arrivalTimeDeviation;
        }
        void SetArrivalTimeDeviation(NumericExpression value)
        {
            arrivalTimeDeviation = value;
        }
        public NumericExpression GetArrivalNoShowProbability()
        {
            return arrivalNoShowProbability;
        }
        void SetArrivalNoShowProbability(NumericExpression value)
        {
            arrivalNoShowProbability = value;
        }
        public EnumGridProperty GetRepeatingArrivalPattern()
        {
            return repeatingArrivalPattern;
        }
        void SetRepeatingArrivalPattern(EnumGridProperty value)
        {
            repeatingArrivalPattern = value;
        }
        public NumericExpression GetMaximumEvents()
        {
            return maximumEvents;
        }
        void SetMaximumEvents(NumericExpression value)
        {
            maximumEvents = value;
        }
        public NumericExpression GetMaximumTime()
        {
            return maximumTime;
        }
        void SetMaximumTime(NumericExpression value)
        {
            maximumTime = value;
        }
        public NumericExpression GetRandomNumberStream()
        {
            return randomNumberStream;
        }
        void SetRandomNumberStream(NumericExpression value)
        {
            randomNumberStream = value;
        }
        public LogExpressions.EventDefinition GetResetEventName()
        {
            return resetEventName;
        }
        void SetResetEventName(LogExpressions.EventDefinition value)
        {
            resetEventName = value;
        }
        public EnumGridProperty GetInitiallyEnabled()
        {
            return initiallyEnabled;
        }
        void SetInitiallyEnabled(EnumGridProperty value)
        {
            initiallyEnabled = value;
        }
        /// <summary>
        /// Only passes the definition, name and scope to the base class. Property fields are filled
        /// later by binding.
        /// </summary>
        public TimerElement(TimerDefinition propertyDefinitions, String name, DorvetecEnums.ElementScope scope) : base(propertyDefinitions, name, scope)
        {
        }
        /// <summary>
        /// Continues from the index where the base class stopped. It takes one slot per Timer
        /// property, in exactly the order DefineProperties added them.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int index)
        {
            index = base.BindPropertyInstanceReferences(index);
            // The EnumProperty added first surfaces here as an EnumGridProperty. The cast type for
            // each slot must match the definition type at the same position.
            SetIntervalType((EnumGridProperty)propertyGroup[index++]);
            SetTimeOffset((NumericExpression)propertyGroup[index++]);
            SetTimeInterval((NumericExpression)propertyGroup[index++]);
            // The StateReferenceProperty slot is read as a ConnectionArgument.
            SetStateVariableName((ConnectionArgument)propertyGroup[index++]);
            SetStateValue((NumericExpression)propertyGroup[index++]);
            // The RateTableReferenceProperty slot is read as a RateTableProperty.
            SetRateTable((Experimentation.RateTableProperty)propertyGroup[index++]);
            SetRateScaleFactor((NumericExpression)propertyGroup[index++]);
            // The StringProperty slots for the triggering and reset events are both read as
            // LogExpressions.EventDefinition.
            SetTriggeringEventName((LogExpressions.EventDefinition)propertyGroup[index++]);
            SetTriggeringEventCount((NumericExpression)propertyGroup[index++]);
            // The TableAndColumnPropertyDefinition slot is read as a TableColumnReference.
            SetArrivalTimeProperty((Tables.TableColumnReference)propertyGroup[index++]);
            SetArrivalEventsPerTimeSlot((NumericExpression)propertyGroup[index++]);
            SetArrivalTimeDeviation((NumericExpression)propertyGroup[index++]);
            SetArrivalNoShowProbability((NumericExpression)propertyGroup[index++]);
            SetRepeatingArrivalPattern((EnumGridProperty)propertyGroup[index++]);
            SetMaximumEvents((NumericExpression)propertyGroup[index++]);
            SetMaximumTime((NumericExpression)propertyGroup[index++]);
            SetRandomNumberStream((NumericExpression)propertyGroup[index++]);
            SetResetEventName((LogExpressions.EventDefinition)propertyGroup[index++]);
            SetInitiallyEnabled((EnumGridProperty)propertyGroup[index++]);
            // Returns the index one past the last Timer slot, so that a derived class can continue
            // binding from there.
            return index;
        }
        /// <summary>
        /// Builds the run-time counterpart from this element. EventCount later casts that object
        /// back to TimerElement2.
        /// </summary>
        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parentRunSpace, ModelRun modelRun)
        {
            return new TimerElement2(parentRunSpace, modelRun, this);
        }

        public override int IconIndex
        {
            get
            {
                return 12;
            }
        }
    }
}
