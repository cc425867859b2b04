/*
 * Declares the StateStatistic element type. The constructor builds the eight editable properties
 * that instances carry. The class links the element to StateStatisticInstance and
 * StateStatisticRunSpace and exposes five statistic functions to expressions. CreateInstance makes
 * private-scope instances. Their BindPropertyInstanceReferences reads the property group by
 * position, so the order in which properties are added here is the order that method expects. Each
 * expression function casts its run space to StateStatisticRunSpace, brings the time-weighted
 * statistic up to current model time through UpdateSnapshotIfStale, then reads one value from it.
 */
using System;

using Bindings;
using Calendars;
using Constraints;
using Definitions;
using Localization;
using LogExpressions;
using Properties;
using Properties2;
using Storage;

using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.Engine;
using Dorvetec.Engine.Statistics;
using Dorvetec.DorvetecEnums;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;
using ElementDefinition = Hosting.ElementDefinition;

namespace App.Inventory
{
    class StateStatisticDefinition : ElementDefinition
    {
        public StateStatisticDefinition(ServiceContainer services) : base("StateStatistic", services)
        {

            this.SetDescription(ResourceStrings.ElementDescriptionStateStatistic);

            // Names the state whose values are tracked. The run space resolves it at the start of
            // a run; when it fails to resolve, the statistic, logging and stopping are all left
            // off.
            StateReferenceProperty stateVariableName = new StateReferenceProperty("StateVariableName")
            {

                DisplayName = ResourceStrings.StateStatisticStateVariableNameDisplayName(),
                Description = ResourceStrings.StateStatisticStateVariableNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false,

            };

            // DataSource, Category and DataItem are read as text at the start of a run and
            // stripped of quotes, spaces and tabs. When empty they fall back to the element name,
            // the user-specified category and the state-value item.
            PropertyDefinition dataSource = new PropertyDefinition("DataSource")
            {

                DisplayName = ResourceStrings.StateStatisticDataSourceDisplayName(),
                Description = ResourceStrings.StateStatisticDataSourceDescription(),
                CategoryName = ResourceStrings.CategoryName_ValueClassification,
                DefaultString = string.Empty,
                RequiredValue = false,

            };

            PropertyDefinition category = new PropertyDefinition("Category")
            {

                DisplayName = ResourceStrings.StateStatisticCategoryDisplayName(),
                Description = ResourceStrings.StateStatisticCategoryDescription(),
                CategoryName = ResourceStrings.CategoryName_ValueClassification,
                DefaultString = string.Empty,
                RequiredValue = false,

            };

            PropertyDefinition dataItem = new PropertyDefinition("DataItem")
            {

                DisplayName = ResourceStrings.StateStatisticDataItemDisplayName(),
                Description = ResourceStrings.StateStatisticDataItemDescription(),
                CategoryName = ResourceStrings.CategoryName_ValueClassification,
                DefaultString = string.Empty,
                RequiredValue = false,

            };

            // Read once per run. When it resolves true, every snapshot the run space records is
            // also written out as one or two state observations.
            BooleanPropertyDefinition logObservations = new BooleanPropertyDefinition("LogObservations")
            {

                DisplayName = ResourceStrings.StateStatisticLogObservationsDisplayName(),
                Description = ResourceStrings.StateStatisticLogObservationsDescription(),
                CategoryName = ResourceStrings.CategoryName_ValueClassification,
                DefaultString = "False",

            };

            // Only used for logged observations, which is why it depends on LogObservations rather
            // than standing alone.
            PropertyDefinition displayCategory = new PropertyDefinition("DisplayCategory")
            {

                DisplayName = ResourceStrings.StateStatisticDisplayCategoryDisplayName(),
                Description = ResourceStrings.StateStatisticDisplayCategoryDescription(),
                CategoryName = ResourceStrings.CategoryName_ValueClassification,
                DefaultString = string.Empty,
                RequiredValue = false,

                DependsOnProperty = logObservations

            };
            // The switch value and the Equal condition together tie this property's availability
            // to LogObservations having the numeric value 1.
            displayCategory.SetSwitchValue(1d);
            displayCategory.SwitchNumericCondition = SwitchNumericConditions.Equal;

            // The chosen level is only a request. At each replication start the run space replaces
            // it with None when more than one replication is required, and resolves Default from
            // the run's own settings.
            EnumProperty confidenceLevel = new EnumProperty("ConfidenceLevel", typeof(StatisticConfidenceIntervalType))
            {

                DisplayName = ResourceStrings.StateStatisticConfidenceLevelDisplayName(),
                Description = ResourceStrings.StateStatisticConfidenceLevelDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = StatisticConfidenceIntervalType.Default.ToString(),

            };
            // Display labels are given by position, so they must stay in the same order as the
            // values they name.
            confidenceLevel.SetValueDisplayNames(new string[]  {
                    "None",
                    "90%",
                    "95%",
                    "98%",
                    "99%",
                    "Default"
                });

            // Any condition that has a value turns stopping on. After each recorded snapshot it is
            // evaluated, and a result above zero stops the model.
            ExpressionProperty stoppingCondition = new ExpressionProperty("StoppingCondition")
            {

                DisplayName = ResourceStrings.StateStatisticStoppingConditionDisplayName(),
                Description = ResourceStrings.StateStatisticStoppingConditionDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = string.Empty,
                RequiredValue = false

            };

            // The add order must match the positional reads in
            // StateStatisticInstance.BindPropertyInstanceReferences. Inserting, removing or
            // reordering a property here without changing that method makes its casts fail or
            // binds values to the wrong fields.
            GetRootPropertyGroup().Add(stateVariableName);
            GetRootPropertyGroup().Add(dataSource);
            GetRootPropertyGroup().Add(category);
            GetRootPropertyGroup().Add(dataItem);
            GetRootPropertyGroup().Add(logObservations);
            GetRootPropertyGroup().Add(displayCategory);
            GetRootPropertyGroup().Add(confidenceLevel);
            GetRootPropertyGroup().Add(stoppingCondition);
        }

        /// <summary>
        /// Instances made through the definition always get private scope.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {

            return new StateStatisticInstance(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);
        }

        /// <summary>
        /// Looks up the StateStatisticDefinition registered in the given services and asks it for a
        /// new instance with this name. The cast holds because CreateInstance above always returns
        /// a StateStatisticInstance.
        /// </summary>
        public static StateStatisticInstance FindDefinition(string name, ServiceContainer services)
        {

            return (StateStatisticInstance)(ElementDefinition.GetDefinition<StateStatisticDefinition>(services).CreateInstance(name));
        }

        public override Type ElementType { get { return typeof(StateStatisticInstance); } }

        /// <summary>
        /// This is the run space type that the expression functions below cast to.
        /// </summary>
        public override Type RunSpaceType { get { return typeof(StateStatisticRunSpace); } }

        /// <summary>
        /// Like the other four functions, this refreshes the snapshot first, so a read in the
        /// middle of an unchanged stretch still accounts for time up to now. The cast throws if the
        /// run space belongs to another element type.
        /// </summary>
        [ElementFunction("Minimum",
            IsStatisticFunction = true, HasDynamicUnits = true)]
        public static double GetMinimum(ElementRunSpace runSpace, ExecutionContext context)
        {

            StateStatisticRunSpace statistic = (StateStatisticRunSpace)runSpace;

            UpdateSnapshotIfStale(statistic);

            return statistic.GetMinimumValue();
        }

        [ElementFunction("Maximum",
            IsStatisticFunction = true, HasDynamicUnits = true)]
        public static double GetMaximum(ElementRunSpace runSpace, ExecutionContext context)
        {

            StateStatisticRunSpace statistic = (StateStatisticRunSpace)runSpace;

            UpdateSnapshotIfStale(statistic);

            return statistic.GetMaximumValue();
        }

        [ElementFunction("Average",
            IsStatisticFunction = true, HasDynamicUnits = true)]
        public static double GetAverage(ElementRunSpace runSpace, ExecutionContext context)
        {

            StateStatisticRunSpace statistic = (StateStatisticRunSpace)runSpace;

            UpdateSnapshotIfStale(statistic);

            return statistic.GetAverageValue();
        }

        /// <summary>
        /// Reads the minimum field of the statistic's stored state, which the run space exposes as
        /// its last value.
        /// </summary>
        [ElementFunction("LastRecordedValue",
            IsStatisticFunction = true, HasDynamicUnits = true)]
        public static double GetLastRecordedValue(ElementRunSpace runSpace, ExecutionContext context)
        {

            StateStatisticRunSpace statistic = (StateStatisticRunSpace)runSpace;

            UpdateSnapshotIfStale(statistic);

            return statistic.GetLastValue();
        }

        /// <summary>
        /// Returns NaN when the state is unresolved. Otherwise the half-width depends on the
        /// confidence level settled at replication start, where None is forced for
        /// multi-replication runs.
        /// </summary>
        [ElementFunction("HalfWidth",
            IsStatisticFunction = true, HasDynamicUnits = true)]
        public static double GetHalfWidth(ElementRunSpace runSpace, ExecutionContext context)
        {

            StateStatisticRunSpace statistic = (StateStatisticRunSpace)runSpace;

            UpdateSnapshotIfStale(statistic);

            return statistic.GetHalfWidthValue();
        }

        /// <summary>
        /// Records a snapshot only when the run is active, the state is resolved and model time has
        /// moved past the last snapshot. Example: last snapshot at 2.0 hours and now at 2.5 records
        /// once; a second read at 2.5 finds no gap and records nothing. The call uses the
        /// Unspecified reason, so observers are not notified, but logging and the stopping check
        /// still run.
        /// </summary>
        private static void UpdateSnapshotIfStale(StateStatisticRunSpace statistic)
        {
            if (statistic.GetRunContext().IsActive())
            {
                if ((int)statistic.GetTrackedValue().GetStatus() == (int)VariableBinding.ValueStatus.Resolved)
                {
                    if (statistic.GetModelContext().CurrentHours() > statistic.GetLastSnapshotTime())
                    {
                        statistic.RecordSnapshot();
                    }
                }
            }
        }
    }
}
