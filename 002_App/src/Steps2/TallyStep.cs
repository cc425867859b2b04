/*
 * Defines the Tally step's editor properties: a statistic reference, a value type, a value
 * expression and an observation count at the top level, plus a repeating Tallies property whose
 * rows carry the same four settings. The order in which the row properties are added fixes the
 * column indices that TallyInstance uses when it creates row handles and when it maps old file
 * data. CreateInstance hands back a TallyInstance that binds to these definitions by name.
 */
namespace Steps2
{
    /// <summary>
    /// Step definition class for the Tally step.  The base class provides most of the implementation.
    /// </summary>
    [Dorvetec.Containers.StepCategory("Common Steps")]
    class TallyStep : Definitions.SingletonStepDefinition<TallyStep>
    {
        /// <summary>
        /// Null is passed for the extra exit, so no second exit is declared; TallyInstance leaves
        /// through PrimaryExit.
        /// </summary>
        public TallyStep(Constraints.ServiceContainer context)
        : base("Tally", context, null)
        {
            SetDescription(Localization.ResourceStrings.StepDescriptionTally());

            // Accepts only StatisticElement references and is not required; TallyInstance tests
            // this property for blank when it decides static exit routing.
            LogExpressions.ElementReferenceProperty tallyStatisticNamePropertyDefinition = new LogExpressions.ElementReferenceProperty("TallyStatisticName", typeof(Storage.StatisticElement));
            tallyStatisticNamePropertyDefinition.DisplayName = Localization.ResourceStrings.TallyTallyStatisticNameDisplayName();
            tallyStatisticNamePropertyDefinition.Description = Localization.ResourceStrings.TallyTallyStatisticNameDescription();
            tallyStatisticNamePropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            tallyStatisticNamePropertyDefinition.DefaultString = string.Empty;
            tallyStatisticNamePropertyDefinition.RequiredValue = false;

            Storage.EnumProperty valueTypePropertyDefinition = new Storage.EnumProperty("ValueType", typeof(Dorvetec.DorvetecEnums.TallyValueType));
            valueTypePropertyDefinition.DisplayName = Localization.ResourceStrings.TallyValueTypeDisplayName();
            valueTypePropertyDefinition.Description = Localization.ResourceStrings.TallyValueTypeDescription();
            valueTypePropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            // Defaults to Expression, so a new step records the value expression rather than time
            // between arrivals.
            valueTypePropertyDefinition.DefaultString = Dorvetec.DorvetecEnums.TallyValueType.Expression.ToString();

            Storage.ExpressionProperty valueExpressionPropertyDefinition = new Storage.ExpressionProperty("ValueExpression");
            valueExpressionPropertyDefinition.DisplayName = Localization.ResourceStrings.TallyValueExpressionDisplayName();
            valueExpressionPropertyDefinition.Description = Localization.ResourceStrings.TallyValueExpressionDescription();
            valueExpressionPropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            valueExpressionPropertyDefinition.DefaultString = "0.0";
            // The value expression is switched on ValueType with switch value 0; because this is a
            // number rather than a member name, renumbering TallyValueType would change which
            // value type it matches.
            valueExpressionPropertyDefinition.SwitchProperty = valueTypePropertyDefinition;
            ((Properties2.PropertyDefinition)(valueExpressionPropertyDefinition)).SetSwitchValue(0d);
            // Links the expression's unit type to the statistic-name property.
            valueExpressionPropertyDefinition.SetUnitTypeProperty(tallyStatisticNamePropertyDefinition);

            Storage.ExpressionProperty numberOfObservationsPropertyDefinition = new Storage.ExpressionProperty("NumberOfObservations");
            numberOfObservationsPropertyDefinition.DisplayName = Localization.ResourceStrings.TallyNumberOfObservationsDisplayName();
            numberOfObservationsPropertyDefinition.Description = Localization.ResourceStrings.TallyNumberOfObservationsDescription();
            numberOfObservationsPropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_AdvancedOptions;
            // Defaults to one observation per execution; TallyInstance floors the resolved value
            // and skips counts that are not positive.
            numberOfObservationsPropertyDefinition.DefaultString = "1";

            // The repeating property gets its own basic and advanced groups and four row
            // definitions, which lets one step tally into several statistics.
            ModelElements.RepeatingPropertyDefinition talliesPropertyDefinition = new ModelElements.RepeatingPropertyDefinition("Tallies", this);
            talliesPropertyDefinition.Description = Localization.ResourceStrings.TallyTalliesDescription();
            talliesPropertyDefinition.DisplayName = Localization.ResourceStrings.TallyTalliesDisplayName();
            talliesPropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            talliesPropertyDefinition.RequiredValue = false;

            // The basic group starts expanded and the advanced group collapsed; row properties
            // below take their CategoryName from these group names.
            Properties2.PropertyGroup pe = new Properties2.PropertyGroup();

            pe.Name = Localization.ResourceStrings.CategoryName_BasicLogic;
            pe.Description = Localization.ResourceStrings.CategoryName_BasicLogic;
            pe.InitiallyExpanded = true;

            Properties2.PropertyGroup basicGroup = pe;
            Properties2.PropertyGroup pe2 = new Properties2.PropertyGroup();

            pe2.Name = Localization.ResourceStrings.CategoryName_AdvancedOptions;
            pe2.Description = Localization.ResourceStrings.CategoryName_AdvancedOptions;
            pe2.InitiallyExpanded = false;

            Properties2.PropertyGroup advancedGroup = pe2;
            talliesPropertyDefinition.Definitions.AddGroup(basicGroup);
            talliesPropertyDefinition.Definitions.AddGroup(advancedGroup);

            // The row statistic reference mirrors the main one, with the same display text and
            // element type but its own property name.
            LogExpressions.ElementReferenceProperty lamTalliesTallyStatisticNamePropertyDefinition = new LogExpressions.ElementReferenceProperty("TalliesTallyStatisticName", typeof(Storage.StatisticElement));
            lamTalliesTallyStatisticNamePropertyDefinition.DisplayName = Localization.ResourceStrings.TallyTallyStatisticNameDisplayName();
            lamTalliesTallyStatisticNamePropertyDefinition.Description = Localization.ResourceStrings.TallyTallyStatisticNameDescription();
            lamTalliesTallyStatisticNamePropertyDefinition.CategoryName = basicGroup.Name;
            lamTalliesTallyStatisticNamePropertyDefinition.DefaultString = string.Empty;
            lamTalliesTallyStatisticNamePropertyDefinition.RequiredValue = false;

            Storage.EnumProperty lamTalliesValueTypePropertyDefinition = new Storage.EnumProperty("TalliesValueType", typeof(Dorvetec.DorvetecEnums.TallyValueType));
            lamTalliesValueTypePropertyDefinition.DisplayName = Localization.ResourceStrings.TallyValueTypeDisplayName();
            lamTalliesValueTypePropertyDefinition.Description = Localization.ResourceStrings.TallyValueTypeDescription();
            lamTalliesValueTypePropertyDefinition.CategoryName = basicGroup.Name;
            lamTalliesValueTypePropertyDefinition.DefaultString = Dorvetec.DorvetecEnums.TallyValueType.Expression.ToString();

            Storage.ExpressionProperty lamTalliesValueExpressionPropertyDefinition = new Storage.ExpressionProperty("TalliesValueExpression");
            lamTalliesValueExpressionPropertyDefinition.DisplayName = Localization.ResourceStrings.TallyValueExpressionDisplayName();
            lamTalliesValueExpressionPropertyDefinition.Description = Localization.ResourceStrings.TallyValueExpressionDescription();
            lamTalliesValueExpressionPropertyDefinition.CategoryName = basicGroup.Name;
            lamTalliesValueExpressionPropertyDefinition.DefaultString = "0.0";
            // As with the main expression, the row expression is switched on the row's own value
            // type with switch value 0 and takes its unit type from the row's statistic reference.
            lamTalliesValueExpressionPropertyDefinition.SwitchProperty = lamTalliesValueTypePropertyDefinition;
            ((Properties2.PropertyDefinition)(lamTalliesValueExpressionPropertyDefinition)).SetSwitchValue(0d);
            lamTalliesValueExpressionPropertyDefinition.SetUnitTypeProperty(lamTalliesTallyStatisticNamePropertyDefinition);

            Storage.ExpressionProperty lamTalliesNumberOfObservationsPropertyDefinition = new Storage.ExpressionProperty("TalliesNumberOfObservations");
            lamTalliesNumberOfObservationsPropertyDefinition.DisplayName = Localization.ResourceStrings.TallyNumberOfObservationsDisplayName();
            lamTalliesNumberOfObservationsPropertyDefinition.Description = Localization.ResourceStrings.TallyNumberOfObservationsDescription();
            lamTalliesNumberOfObservationsPropertyDefinition.CategoryName = advancedGroup.Name;
            // The row count sits in the advanced group and defaults to 1, like the main count.
            lamTalliesNumberOfObservationsPropertyDefinition.DefaultString = "1";

            // Add order sets row columns 0 to 3, which TallyInstance.Execute uses in CreateHandle
            // and GetPropertyForLoad relies on for index 2; inserting or reordering here shifts
            // both.
            talliesPropertyDefinition.Definitions.Add(lamTalliesTallyStatisticNamePropertyDefinition);
            talliesPropertyDefinition.Definitions.Add(lamTalliesValueTypePropertyDefinition);
            talliesPropertyDefinition.Definitions.Add(lamTalliesValueExpressionPropertyDefinition);
            talliesPropertyDefinition.Definitions.Add(lamTalliesNumberOfObservationsPropertyDefinition);

            // Top-level properties are added with the four main settings first and Tallies last.
            GetRootPropertyGroup().Add(tallyStatisticNamePropertyDefinition);
            GetRootPropertyGroup().Add(valueTypePropertyDefinition);
            GetRootPropertyGroup().Add(valueExpressionPropertyDefinition);
            GetRootPropertyGroup().Add(numberOfObservationsPropertyDefinition);
            GetRootPropertyGroup().Add(talliesPropertyDefinition);
        }

        /// <summary>
        /// Each named step becomes a new TallyInstance built with this definition's context.
        /// </summary>
        public override Bindings.ObjectInstance CreateInstance(string name) { return new TallyInstance(name, Context); }
    }
}
