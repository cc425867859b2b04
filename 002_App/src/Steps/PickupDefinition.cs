/*
 * Defines the Pickup step's properties: the transporter selector and reference, the pickup node, a
 * trip selection goal and a load time, plus an OK exit and a Failed exit. Each instance this
 * definition creates is a PlanTransporterVisit that receives the definition's Context.
 */
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;

using Bindings;
using Constraints;
using Localization;
using LogExpressions;
using ModelElements;
using Resources2;
using Storage;
using Definitions;

namespace Steps
{
    [StepCategory("Transporter", typeof(DropoffStepDefinition))]
    class PickupDefinition : Definitions.SingletonStepDefinition<PickupDefinition>
    {
        /// <summary>
        /// The tuple passed to base adds a second exit named Failed, after which the primary
        /// connector is renamed OK.
        /// </summary>
        public PickupDefinition(ServiceContainer p_Factory)
            : base("Pickup", p_Factory, ("Failed", ResourceStrings.PickupFailedExitDescription(), ResourceStrings.PickupFailedExitDisplayName()))
        {
            this.SetDescription(ResourceStrings.StepDescriptionPickup());

            GetExitConnector().Name = "OK";
            GetExitConnector().Description = ResourceStrings.PickupOkExitDescription();
            GetExitConnector().DisplayName = ResourceStrings.PickupOkExitDisplayName();

            EnumProperty transporterType = new EnumProperty("TransporterType", typeof(PickupDropoffTransporterType))
            {
                DisplayName = ResourceStrings.PickupTransporterTypeDisplayName(),
                Description = ResourceStrings.PickupTransporterTypeDescription(),
                DefaultString = PickupDropoffTransporterType.Unitized.ToString(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions
            };

            ElementReferenceProperty transporter = new ElementReferenceProperty("TransporterObject")
            {
                DisplayName = ResourceStrings.PickupTransporterObjectDisplayName(),
                Description = ResourceStrings.PickupTransporterObjectDescription(),
                DefaultString = string.Empty,
                RequiredValue = false,
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions
            };
            // The transporter reference takes the transporter type enum as its switch, keyed on
            // value 2, so both properties together determine which transporter is meant.
            transporter.SwitchProperty = transporterType;
            transporter.SetSwitchValue(2d);

            // The pickup node is optional, with an empty default.
            NodePropertyDefinition pickupNodeProperty = new NodePropertyDefinition("NodeName")
            {
                DisplayName = ResourceStrings.PickupNodeNameDisplayName(),
                Description = ResourceStrings.PickupNodeNameDescription(),
                DefaultString = string.Empty,
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                RequiredValue = false
            };

            // The selection goal defaults to Any.
            EnumProperty selectionGoalProperty = new EnumProperty("SelectionGoal", typeof(TripSelectionGoal))
            {
                Description = ResourceStrings.PickupSelectionGoalDescription(),
                DisplayName = ResourceStrings.PickupSelectionGoalDisplayName(),
                DefaultString = TripSelectionGoal.Any.ToString(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic
            };

            ExpressionProperty loadTimeProperty = new ExpressionProperty("LoadTime")
            {
                DisplayName = ResourceStrings.PickupLoadTimeDisplayName(),
                Description = ResourceStrings.PickupLoadTimeDescription(),
                DefaultString = "0.0",
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                RequiredValue = false
            };

            // Load time is an expression defaulting to 0.0; it is typed as a time value, and
            // SetInfinityAllowed(false) rules out infinite durations.
            loadTimeProperty.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            loadTimeProperty.SetInfinityAllowed(false);

            GetRootPropertyGroup().Add(transporterType);
            GetRootPropertyGroup().Add(transporter);
            GetRootPropertyGroup().Add(pickupNodeProperty);
            GetRootPropertyGroup().Add(selectionGoalProperty);
            GetRootPropertyGroup().Add(loadTimeProperty);
        }

        /// <summary>
        /// The instance type is PlanTransporterVisit rather than a class named after this
        /// definition.
        /// </summary>
        public override ObjectInstance CreateInstance(string p_Name)
        {
            return new PlanTransporterVisit(p_Name, Context);
        }
    }
}
