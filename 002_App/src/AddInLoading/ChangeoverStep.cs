/*
 * Defines the Changeover step's schema: the constructor builds six named, categorized properties
 * and adds them to the root property group. CreateInstance produces a ChangeoverStepInstance,
 * which later finds those properties by the same name strings. If a name string here is renamed
 * without changing the lookup in ChangeoverStepInstance.BindToPropertyInstances, the matching
 * field stays null.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using Localization;
using Resources2;
using Constraints;
using Hosting;
using ModelElements;
using Storage;
using Properties2;
using Bindings;
using App.Inventory;
using StateReferenceProperty = Definitions.StateReferenceProperty;
using ElementReferenceProperty = LogExpressions.ElementReferenceProperty;

namespace AddInLoading
{
    [StepCategory("Regular")]
    internal class ChangeoverStep : Definitions.SingletonStepDefinition<ChangeoverStep>
    {
        public ChangeoverStep(ServiceContainer stepSchema)
          : base("Changeover", stepSchema, null)
        {
            SetDescription(ResourceStrings.StepDescriptionChangeover());
            // Optional reference to the resource being changed over. FilterToResources limits the
            // candidates to resources, and Execute exits with no delay whenever this resolves to
            // null.
            ObjectReferenceProperty resourceName = new ObjectReferenceProperty("ResourceName")
            {
                DisplayName = ResourceStrings.ChangeoverResourceNameDisplayName,
                Description = ResourceStrings.ChangeoverResourceNameDescription,
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false,
                FilterToResources = true
            };
            // Reference limited to ChangeoverElementInstance elements. At run time it resolves to
            // the ChangeoverRunSpace that computes the changeover time and tracks setup start and
            // finish.
            ElementReferenceProperty changeoverLogicName = new ElementReferenceProperty("ChangeoverLogicName", typeof(ChangeoverElementInstance))
            {
                DisplayName = ResourceStrings.Changeover_ChangeoverLogicName_DisplayName,
                Description = ResourceStrings.Changeover_ChangeoverLogicName_Description,
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // Chooses where the changeover's entity comes from. It defaults to Token and also acts
            // as the switch for EntityObject below.
            EnumProperty entityTypeDefinition = new EnumProperty("EntityType", typeof(ChangeoverEntityType))
            {
                DisplayName = ResourceStrings.ChangeoverEntityTypeDisplayName,
                Description = ResourceStrings.ChangeoverEntityTypeDescription,
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = ChangeoverEntityType.Token.ToString()
            };
            ObjectReferenceProperty entityObject = new ObjectReferenceProperty("EntityObject")
            {
                DisplayName = ResourceStrings.Changeover_EntityObject_DisplayName,
                Description = ResourceStrings.Changeover_EntityObject_Description,
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition)entityObject).SwitchProperty = (NumericProperty)entityTypeDefinition;
            // EntityObject is tied to the EntityType switch at value 2, so it applies only for
            // that entity type. Execute resolves the entity from both properties together.
            entityObject.SetSwitchValue(2d);
            // Scales the computed changeover time, and the default "1.0" leaves it unchanged. For
            // example, a changeover time of 0.5 with multiplier 3 gives a delay of 1.5.
            ExpressionProperty delayMultiplierDefinition = new ExpressionProperty("DelayMultiplier")
            {
                DisplayName = ResourceStrings.Changeover_DelayMultiplier_DisplayName,
                Description = ResourceStrings.Changeover_DelayMultiplier_Description,
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = "1.0"
            };
            StateReferenceProperty stateVariableReference = new StateReferenceProperty("SaveSetupTime")
            {
                DisplayName = ResourceStrings.ChangeoverSaveSetupTimeDisplayName,
                Description = ResourceStrings.ChangeoverSaveSetupTimeDescription,
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions
            };
            // The state reference is object-level, optional and assignable, so the instance can
            // write the incurred setup time into it and an empty value is allowed.
            stateVariableReference.SetReferenceType(StateReferenceType.Object);
            stateVariableReference.DefaultString = string.Empty;
            stateVariableReference.RequiredValue = false;
            stateVariableReference.SetIsAssignable(true);

            // All six definitions go into the root group, which is where the instance's name-based
            // Find looks for them.
            GetRootPropertyGroup().Add(resourceName);
            GetRootPropertyGroup().Add(changeoverLogicName);
            GetRootPropertyGroup().Add(entityTypeDefinition);
            GetRootPropertyGroup().Add(entityObject);
            GetRootPropertyGroup().Add(delayMultiplierDefinition);
            GetRootPropertyGroup().Add(stateVariableReference);
        }

        /// <summary>
        /// Each placed step gets its own ChangeoverStepInstance, which shares this definition's
        /// Context.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new ChangeoverStepInstance(name, Context);
        }
    }
}
