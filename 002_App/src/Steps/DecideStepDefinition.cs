/*
 * Defines the Decide step: a True and a False exit, a decide type defaulting to ByConditions, a
 * condition-or-probability expression, and a random number stream that applies to only one decide
 * type. CreateInstance supplies a DecideStep for each placed step.
 */
using Bindings;
using Constraints;
using Localization;
using Resources2;
using Storage;
using Dorvetec.DorvetecEnums;

namespace Steps
{
    [Dorvetec.Containers.StepCategory("Common Steps")]
    internal class DecideStepDefinition : Definitions.SingletonStepDefinition<DecideStepDefinition>
    {
        /// <summary>
        /// The base receives the "False" exit, and the default exit connector is renamed "True"
        /// below, giving the step its two outcomes.
        /// </summary>
        public DecideStepDefinition(ServiceContainer library) : base("Decide", library, ("False", ResourceStrings.DecideFalseExitDisplayName(), ResourceStrings.DecideFalseExitDescription()))
        {
            SetDescription(ResourceStrings.StepDescriptionDecide());
            GetExitConnector().Name = "True";
            GetExitConnector().DisplayName = ResourceStrings.DecideTrueExitDisplayName();
            GetExitConnector().Description = ResourceStrings.DecideTrueExitDescription();

            EnumProperty decideTypeEnum = new EnumProperty("DecideType", typeof(DecideType))
            {
                DisplayName = ResourceStrings.DecideDecideTypeDisplayName(),
                Description = ResourceStrings.DecideDecideTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = DecideType.ByConditions.ToString()
            };

            // One expression serves both decide types, holding either a condition or a
            // probability. Its default is "0.0".
            ExpressionProperty ConditionOrProbabilityProperty = new ExpressionProperty("ConditionOrProbability")
            {
                DisplayName = ResourceStrings.DecideConditionOrProbabilityDisplayName(),
                Description = ResourceStrings.DecideConditionOrProbabilityDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "0.0"
            };
            // The expression is marked not required, so it may be left empty.
            ConditionOrProbabilityProperty.RequiredValue = false;

            ExpressionProperty randomNumberStreamProperty = new ExpressionProperty("RandomNumberStream")
            {
                DisplayName = ResourceStrings.DecideRandomNumberStreamDisplayName(),
                Description = ResourceStrings.DecideRandomNumberStreamDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = "0"
            };
            // The random number stream is tied to the DecideType selector and applies only for
            // switch value 0 under the default condition; its default stream is "0".
            randomNumberStreamProperty.SwitchProperty = decideTypeEnum;
            randomNumberStreamProperty.SetSwitchValue(0);

            // Add properties to collection.
            GetRootPropertyGroup().Add(decideTypeEnum);
            GetRootPropertyGroup().Add(ConditionOrProbabilityProperty);
            GetRootPropertyGroup().Add(randomNumberStreamProperty);
        }

        #region IStepDefinition Overrides

        public override ObjectInstance CreateInstance(string identifier)
        {
            // Each call builds a new DecideStep sharing the definition's Context.
            return new DecideStep(identifier, Context);
        }

        #endregion
    }
}
