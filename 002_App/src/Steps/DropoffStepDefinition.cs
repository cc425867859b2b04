/*
 * Declares the properties of a Dropoff step for transporters, with an OK exit and a Failed exit,
 * and creates DropoffInstance objects to run it; no run logic appears in this class.
 */
using Bindings;
using Constraints;
using Hosting;
using Localization;
using Properties2;
using Resources2;
using Storage;
using UnitProperties;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Definitions;
using LogExpressions;
using ModelElements;

namespace Steps
{
    [StepCategory("Transporter")]
    class DropoffStepDefinition : Definitions.SingletonStepDefinition<DropoffStepDefinition>
    {
        /// <summary>
        /// The base tuple adds the Failed exit, and the default exit connector is then renamed OK
        /// with its own text.
        /// </summary>
        public DropoffStepDefinition(ServiceContainer context) : base("Dropoff", context, ("Failed", ResourceStrings.DropoffFailedExitDescription, ResourceStrings.DropoffFailedExitDisplayName))
        {
            this.SetDescription(ResourceStrings.StepDescriptionDropoff());
            GetExitConnector().Name = "OK";
            GetExitConnector().Description = ResourceStrings.DropoffOkExitDescription;
            GetExitConnector().DisplayName = ResourceStrings.DropoffOkExitDisplayName;

            // TransporterType defaults to AssociatedObject; TransporterObject below is optional
            // and tied to it with switch value 2.
            var typex = new EnumProperty("TransporterType", typeof(PickupDropoffTransporterType));
            typex.DisplayName = ResourceStrings.DropoffTransporterTypeDisplayName;
            typex.Description = ResourceStrings.DropoffTransporterTypeDescription;
            typex.DefaultString = PickupDropoffTransporterType.AssociatedObject.ToString();
            typex.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;

            var sWx = new ElementReferenceProperty("TransporterObject");
            sWx.DisplayName = ResourceStrings.DropoffTransporterObjectDisplayName;
            sWx.Description = ResourceStrings.DropoffTransporterObjectDescription;
            sWx.DefaultString = string.Empty;
            sWx.RequiredValue = false;
            sWx.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
            ((PropertyDefinition)sWx).SwitchProperty = typex;
            sWx.SetSwitchValue(2);

            // NodeName is optional, with an empty default string.
            var typey = new NodePropertyDefinition("NodeName");
            typey.DisplayName = ResourceStrings.DropoffNodeNameDisplayName;
            typey.Description = ResourceStrings.DropoffNodeNameDescription;
            typey.DefaultString = string.Empty;
            typey.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            typey.RequiredValue = false;

            // UnloadTime is optional, measured in time units, defaults to 0.0 and may not be
            // infinite.
            var typez = new ExpressionProperty("UnloadTime");
            typez.DisplayName = ResourceStrings.DropoffUnloadTimeDisplayName;
            typez.Description = ResourceStrings.DropoffUnloadTimeDescription;
            typez.DefaultString = "0.0";
            typez.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            typez.RequiredValue = false;
            typez.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            typez.SetInfinityAllowed(false);

            // FailIfBlocked uses the BooleanType enum and defaults to False.
            var typep = new EnumProperty("FailIfBlocked", typeof(BooleanType));
            typep.Description = ResourceStrings.DropoffFailIfBlockedDescription;
            typep.DisplayName = ResourceStrings.DropoffFailIfBlockedDisplayName;
            typep.DefaultString = "False";
            typep.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;

            // The properties are added to the root group in this order.
            GetRootPropertyGroup().Add(typex);
            GetRootPropertyGroup().Add(sWx);
            GetRootPropertyGroup().Add(typey);
            GetRootPropertyGroup().Add(typez);
            GetRootPropertyGroup().Add(typep);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            // Each call returns a new DropoffInstance sharing this definition's context.
            return new DropoffInstance(name, this.Context);
        }
    }
}
