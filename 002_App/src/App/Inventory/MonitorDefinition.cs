/*
 * Defines the Monitor element's schema: its editable properties, its two output states and its
 * single event. It also covers how instances are made and how old saved property names are mapped
 * to current ones. The constructor builds each property definition and links the direction and
 * threshold properties to MonitorType through a switch property. It then adds the properties to
 * the root group in a fixed order, which MonitorElement relies on when it binds them by index. The
 * MonitoredStateVariables repeating group repeats the per-state fields for each row and adds a
 * threshold state reference. CreateInstance yields MonitorElement objects, and RunSpaceType names
 * MonitorRunSpace as the class used at run time.
 */
using Localization;
using Constraints;
using AllocationModel;
using ComponentExtensions;
using Properties2;
using LogExpressions;
using Storage;
using Bindings;
using Definitions;
using Recording;
using ModelElements;
using Xml;
using System;
using ElementDefinition = Hosting.ElementDefinition;
using EventDefinition = Recording.EventDefinition;

namespace App.Inventory
{
    /// <summary>
    /// Declares no fields of its own, so all of its schema lives in the base's property group,
    /// state list and event list filled by the constructor.
    /// </summary>
    class MonitorDefinition : ElementDefinition
    {
        public MonitorDefinition(ServiceContainer factory) : base("Monitor", factory)
        {
            SetDescription(ResourceStrings.ElementDescriptionMonitor);

            // The main watched state defaults to an empty string and is not required, so a monitor
            // can rely entirely on rows of the MonitoredStateVariables table instead.
            StateReferenceProperty stateVariableNamePropertyDefinition_ = new StateReferenceProperty("StateVariableName")
            {
                DisplayName = ResourceStrings.MonitorStateVariableNameDisplayName(),
                Description = ResourceStrings.MonitorStateVariableNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = String.Empty,
            };
            stateVariableNamePropertyDefinition_.SetDontUseAssociatedObjects(true);
            stateVariableNamePropertyDefinition_.RequiredValue = false;
            // The default is DiscreteStateChange, so a newly placed monitor fires on any change of
            // the watched value until its type is switched.
            EnumProperty monitorTypePropertyDefinition_ = new EnumProperty(
                "MonitorType",
                typeof(Dorvetec.DorvetecEnums.MonitorType))
            {
                DisplayName = ResourceStrings.MonitorMonitorTypeDisplayName(),
                Description = ResourceStrings.MonitorMonitorTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString
                    = Dorvetec.DorvetecEnums.MonitorType.DiscreteStateChange.ToString(),
            };
            EnumProperty crossingDirectionPropertyDefinition_ = new EnumProperty(
                "CrossingDirection", typeof(Dorvetec.DorvetecEnums.CrossDirection))
            {
                DisplayName = ResourceStrings.MonitorCrossingDirectionDisplayName(),
                Description = ResourceStrings.MonitorCrossingDirectionDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString
                    = Dorvetec.DorvetecEnums.CrossDirection.Positive.ToString(),
            };
            // CrossingDirection gets MonitorType as its switch property with switch value 1;
            // InitialThresholdValue and the grid's matching columns get the same link, so all of
            // them depend on the monitor type chosen.
            crossingDirectionPropertyDefinition_.SwitchProperty = monitorTypePropertyDefinition_;
            crossingDirectionPropertyDefinition_.SetSwitchValue(1d);
            // Threshold expression defaulting to 0.0; at run time it is evaluated once, when a
            // tracker is started on activation, not on every change.
            ExpressionProperty initialThresholdValuePropertyDefinition_ = new ExpressionProperty(
                "InitialThresholdValue")
            {
                DisplayName = ResourceStrings.MonitorInitialThresholdValueDisplayName(),
                Description = ResourceStrings.MonitorInitialThresholdValueDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "0.0",
            };
            // The threshold takes its unit type from the StateVariableName property, so it is read
            // in the same unit as the watched state.
            initialThresholdValuePropertyDefinition_.SetUnitTypeProperty(
                stateVariableNamePropertyDefinition_);
            initialThresholdValuePropertyDefinition_.SwitchProperty = monitorTypePropertyDefinition_;
            initialThresholdValuePropertyDefinition_.SetSwitchValue(1d);
            // Each row of this table watches one more state with its own type, direction and
            // threshold. The order in which columns are added below fixes the indices that
            // MonitorRunSpace.Activate reads for every row.
            RepeatingPropertyDefinition monitoredStateVariablesPropertyDefinition_ = new RepeatingPropertyDefinition(
                "MonitoredStateVariables", this)
            {
                DisplayName = ResourceStrings.MonitorMonitoredStateVariablesDisplayName(),
                Description = ResourceStrings.MonitorMonitoredStateVariablesDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                RequiredValue = false,
            };

            // StateVariableName property for the MonitoredStateVariables grid
            StateReferenceProperty msteStateVariableNamePropertyDefinition = new StateReferenceProperty("MonitoredStateVariablesStateVariableName")
            {
                DisplayName = ResourceStrings.MonitorStateVariableNameDisplayName(),
                Description = ResourceStrings.MonitorStateVariableNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = String.Empty,
            };
            msteStateVariableNamePropertyDefinition.SetDontUseAssociatedObjects(true);
            msteStateVariableNamePropertyDefinition.RequiredValue = false;
            // MonitorType property for the MonitoredStateVariables grid
            EnumProperty msteMonitorTypePropertyDefinition = new EnumProperty(
                "MonitoredStateVariablesMonitorType",
                typeof(Dorvetec.DorvetecEnums.MonitorType))
            {
                DisplayName = ResourceStrings.MonitorMonitorTypeDisplayName(),
                Description = ResourceStrings.MonitorMonitorTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString
                    = Dorvetec.DorvetecEnums.MonitorType.DiscreteStateChange.ToString(),
            };
            // CrossingDirection property for the MonitoredStateVariables grid
            EnumProperty msteCrossingDirectionPropertyDefinition = new EnumProperty(
                "MonitoredStateVariablesCrossingDirection", typeof(Dorvetec.DorvetecEnums.CrossDirection))
            {
                DisplayName = ResourceStrings.MonitorCrossingDirectionDisplayName(),
                Description = ResourceStrings.MonitorCrossingDirectionDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString
                    = Dorvetec.DorvetecEnums.CrossDirection.Positive.ToString(),
            };
            msteCrossingDirectionPropertyDefinition.SwitchProperty = msteMonitorTypePropertyDefinition;
            msteCrossingDirectionPropertyDefinition.SetSwitchValue(1d);
            // InitialThresholdValue property for the MonitoredStateVariables grid
            ExpressionProperty msteInitialThresholdValuePropertyDefinition = new ExpressionProperty(
                "MonitoredStateVariablesInitialThresholdValue")
            {
                DisplayName = ResourceStrings.MonitorMonitoredStateVariablesInitialThresholdValueDisplayName(),
                Description = ResourceStrings.MonitorMonitoredStateVariablesInitialThresholdValueDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "0.0",
            };
            msteInitialThresholdValuePropertyDefinition.SetUnitTypeProperty(
                msteStateVariableNamePropertyDefinition);
            msteInitialThresholdValuePropertyDefinition.SwitchProperty = msteMonitorTypePropertyDefinition;
            msteInitialThresholdValuePropertyDefinition.SetSwitchValue(1d);
            // ThresholdStateVariableName property for the MonitoredStateVariables grid
            StateReferenceProperty msteThresholdStateVariableNamePropertyDefinition = new StateReferenceProperty("MonitoredStateVariablesThresholdStateVariableName")
            {
                DisplayName = ResourceStrings.MonitorMonitoredStateVariablesThresholdStateVariableNameDisplayName(),
                Description = ResourceStrings.MonitorMonitoredStateVariablesThresholdStateVariableNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = String.Empty,
            };
            // Only grid rows have a threshold state. It must reference a numeric, assignable
            // state, because the runtime tracker reads the threshold from it and writes the
            // initial threshold into it when that state has not been changed yet.
            msteThresholdStateVariableNamePropertyDefinition.SetReferenceType(Dorvetec.DorvetecEnums.StateReferenceType.Numeric);
            msteThresholdStateVariableNamePropertyDefinition.SetIsAssignable(true);
            msteThresholdStateVariableNamePropertyDefinition.RequiredValue = false;
            msteThresholdStateVariableNamePropertyDefinition.SwitchProperty = msteMonitorTypePropertyDefinition;
            msteThresholdStateVariableNamePropertyDefinition.SetSwitchValue(1d);

            // These adds fix column indices 0 to 4: state, type, direction, threshold expression,
            // threshold state. Activate passes 0, 1, 2, 4 and 3 to CreateHandle, so reordering or
            // inserting a column means changing those indices too.
            monitoredStateVariablesPropertyDefinition_.Definitions.Add(
                msteStateVariableNamePropertyDefinition);
            monitoredStateVariablesPropertyDefinition_.Definitions.Add(
                msteMonitorTypePropertyDefinition);
            monitoredStateVariablesPropertyDefinition_.Definitions.Add(
                msteCrossingDirectionPropertyDefinition);
            monitoredStateVariablesPropertyDefinition_.Definitions.Add(
                msteInitialThresholdValuePropertyDefinition);
            monitoredStateVariablesPropertyDefinition_.Definitions.Add(
                msteThresholdStateVariableNamePropertyDefinition);

            // Empty by default; MonitorRunSpace treats an empty condition as always true and
            // otherwise fires only when the condition evaluates above zero.
            ExpressionProperty triggerConditionPropertyDefinition_ = new ExpressionProperty(
                "TriggerCondition")
            {
                DisplayName = ResourceStrings.MonitorTriggerConditionDisplayName(),
                Description = ResourceStrings.MonitorTriggerConditionDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = String.Empty,
                RequiredValue = false,
            };

            // Optional process that receives a new token each time the monitor fires. At run time
            // it is resolved once per run to a StepSequence, and firings skip the token when
            // nothing resolves.
            ElementReferenceProperty triggeredProcessNamePropertyDefinition_ = new ElementReferenceProperty(
                "TriggeredProcessName", typeof(ProcessElement))
            {
                DisplayName = ResourceStrings.MonitorTriggeredProcessNameDisplayName(),
                Description = ResourceStrings.MonitorTriggeredProcessNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = String.Empty,
                RequiredValue = false,
                allowProcessReturnValues = false,
            };

            // Stored as a BooleanType enum defaulting to "True"; at run start its evaluated number
            // is compared with zero to set the Enabled output state.
            EnumProperty initiallyEnabledPropertyDefinition_ = new EnumProperty(
                "InitiallyEnabled", typeof(Dorvetec.DorvetecEnums.BooleanType))
            {
                DisplayName = ResourceStrings.MonitorInitiallyEnabledDisplayName(),
                Description = ResourceStrings.MonitorInitiallyEnabledDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = "True",
            };
            // These eight adds define the instance property order.
            // MonitorElement.BindPropertyInstanceReferences casts propertyGroup entries in exactly
            // this order after the base entries, so a new property has to be appended consistently
            // in both places.
            GetRootPropertyGroup().Add(stateVariableNamePropertyDefinition_);
            GetRootPropertyGroup().Add(monitorTypePropertyDefinition_);
            GetRootPropertyGroup().Add(crossingDirectionPropertyDefinition_);
            GetRootPropertyGroup().Add(initialThresholdValuePropertyDefinition_);
            GetRootPropertyGroup().Add(monitoredStateVariablesPropertyDefinition_);
            GetRootPropertyGroup().Add(triggerConditionPropertyDefinition_);
            GetRootPropertyGroup().Add(triggeredProcessNamePropertyDefinition_);
            GetRootPropertyGroup().Add(initiallyEnabledPropertyDefinition_);

            // Enabled is appended first and CurrentThresholdValue second. MonitorRunSpace reads
            // them by position as StateRunSpaces[0] and [1], so swapping these appends would break
            // its casts.
            StateVariableDefinition enabledOutputDataDefinition_ = new StateVariableDefinition(
                "Enabled", false, false, Dorvetec.DorvetecEnums.NumericDataType.Boolean)
            {
                Description = ResourceStrings.MonitorEnabledDescription(),
            };
            // At run time this output also acts as the fallback threshold state for trackers that
            // have no threshold state of their own, so those trackers read and write it.
            StateVariableDefinition currentThresholdValueOutputDataDefinition_ = new StateVariableDefinition(
                "CurrentThresholdValue", 
                false, 
                false, 
                Dorvetec.DorvetecEnums.NumericDataType.Real)
            {
                Description = ResourceStrings.MonitorCurrentThresholdValueDescription(),
            };
            currentThresholdValueOutputDataDefinition_.SetBoundProperty(stateVariableNamePropertyDefinition_);
            GetStates().AppendState(enabledOutputDataDefinition_);
            GetStates().AppendState(currentThresholdValueOutputDataDefinition_);

            // The only event declared here; MonitorRunSpace reaches it as EventRunSpaces[0] and
            // raises it on every firing.
            EventDefinition eventEvent_ = new EventDefinition("Event", false)
            {
                Description = ResourceStrings.MonitorEventDescription(),
            };
            GetEvents().AddEvent(eventEvent_);
        }

        /// <summary>
        /// Every instance is created with Private scope, whatever the name.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new MonitorElement(
                this,
                name,
                Dorvetec.DorvetecEnums.ElementScope.Private);
        }

        /// <summary>
        /// Hides the base member: it gets the MonitorDefinition from the factory and calls
        /// CreateInstance, so each call builds a new MonitorElement named name rather than
        /// returning an existing one.
        /// </summary>
        public static new MonitorElement FindDefinition(string name, ServiceContainer factory)
        {
            return (MonitorElement)ElementDefinition.GetDefinition<MonitorDefinition>(factory).CreateInstance(name);
        }

        /// <summary>
        /// Names the same class that CreateInstance constructs.
        /// </summary>
        public override Type ElementType
        {
            get
            {
                return typeof(MonitorElement);
            }
        }

        /// <summary>
        /// Names the same class that MonitorElement.CreateElementRunSpace constructs for a run.
        /// </summary>
        public override Type RunSpaceType
        {
            get
            {
                return typeof(MonitorRunSpace);
            }
        }

        /// <summary>
        /// Maps property names from older saved files onto current properties. Files below version
        /// 43 store the threshold as ThresholdValue, which is loaded into InitialThresholdValue.
        /// Files below 89 store OnEventProcess or OnChangeDetectedProcess, which are loaded into
        /// TriggeredProcessName. For example, ThresholdValue in a version 50 file falls through to
        /// the base lookup, since only the first branch knows that name.
        /// </summary>
        public override PropertyDefinition GetPropertyForLoad(String propertyName, XmlReadContext formatVersion)
        {
            if (formatVersion.GetFileVersion() < 43
                && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "ThresholdValue"))
            {
                return this.GetRootPropertyGroup().FindProperty(
                    "InitialThresholdValue", FactoryFlag.Flag0);
            }
            else if (formatVersion.GetFileVersion() < 89
                && (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "OnEventProcess")
                    || StringExtensions.IsSameIgnoreCaseAlt(propertyName, "OnChangeDetectedProcess")))
            {
                return this.GetRootPropertyGroup().FindProperty(
                    "TriggeredProcessName", FactoryFlag.Flag0);
            }
            else
            {
                return base.GetPropertyForLoad(propertyName, formatVersion);
            }
        }
    }
}
