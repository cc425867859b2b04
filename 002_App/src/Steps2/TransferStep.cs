/*
 * Declares the Transfer step definition. Its base exit is renamed OK, a second exit named Failed
 * is passed to the base constructor, and the constructor builds the editor properties that choose
 * what is moved and where it goes. ToType works as a selector: most destination properties are
 * tied to it by switch values, while the outbound link properties hang off OutboundLinkPreference
 * in a second level of switching. Some switches use numeric enum values and others use lists of
 * member names. CreateInstance returns a TransferStep2 for each named step.
 */
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;
using Dorvetec.DorvetecEnums;

namespace Steps2
{
    /// <summary>
    /// Listed under Common Steps, with EndTransferStep given as the attribute's second argument.
    /// </summary>
    [Dorvetec.Containers.StepCategory("Common Steps", typeof(Steps.EndTransferStep))]
    class TransferStep : Definitions.SingletonStepDefinition<TransferStep>
    {
        /// <summary>
        /// The tuple supplies the extra exit's name, display name and description to the base
        /// constructor.
        /// </summary>
        public TransferStep(Constraints.ServiceContainer context)
        : base("Transfer", context, ("Failed", Localization.ResourceStrings.TransferFailedExitDisplayName(), Localization.ResourceStrings.TransferFailedExitDescription()))
        {
            SetDescription(Localization.ResourceStrings.StepDescriptionTransfer());
            // The default exit connector is renamed to OK and given its own display text,
            // alongside the Failed exit.
            GetExitConnector().Name = "OK";
            GetExitConnector().DisplayName = Localization.ResourceStrings.TransferOkExitDisplayName();
            GetExitConnector().Description = Localization.ResourceStrings.TransferOkExitDescription();

            // Defaults to Untyped; EntityObject below is switched on this property.
            Storage.EnumProperty entityTypePropertyDefinition = new Storage.EnumProperty("EntityType", typeof(TransferObjectType));
            entityTypePropertyDefinition.DisplayName = Localization.ResourceStrings.TransferEntityTypeDisplayName();
            entityTypePropertyDefinition.Description = Localization.ResourceStrings.TransferEntityTypeDescription();
            entityTypePropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_AdvancedOptions;
            entityTypePropertyDefinition.DefaultString = TransferObjectType.Untyped.ToString();

            LogExpressions.ElementReferenceProperty lapEntityPropertyPropertyDefinition = new LogExpressions.ElementReferenceProperty("EntityObject");
            lapEntityPropertyPropertyDefinition.DisplayName = Localization.ResourceStrings.TransferEntityObjectDisplayName();
            lapEntityPropertyPropertyDefinition.Description = Localization.ResourceStrings.TransferEntityObjectDescription();
            lapEntityPropertyPropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_AdvancedOptions;
            lapEntityPropertyPropertyDefinition.DefaultString = string.Empty;
            lapEntityPropertyPropertyDefinition.RequiredValue = false;
            // Switch value 2 is compared against EntityType's numeric enum value, not a member
            // name, so it depends on TransferObjectType's numbering; the same holds for every
            // SetSwitchValue call in this constructor.
            lapEntityPropertyPropertyDefinition.SwitchProperty = entityTypePropertyDefinition;
            ((Properties2.PropertyDefinition)(lapEntityPropertyPropertyDefinition)).SetSwitchValue(2d);

            Storage.EnumProperty laFromTypePropertyDefinition = new Storage.EnumProperty("FromType", typeof(TransferFromType));
            laFromTypePropertyDefinition.DisplayName = Localization.ResourceStrings.TransferFromTypeDisplayName();
            laFromTypePropertyDefinition.Description = Localization.ResourceStrings.TransferFromTypeDescription();
            laFromTypePropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            // FromType defaults to FromEntity and is the switch source for ToType.
            laFromTypePropertyDefinition.DefaultString = TransferFromType.FromEntity.ToString();

            Storage.EnumProperty laToTypePropertyDefinition = new Storage.EnumProperty("ToType", typeof(TransferToType));
            laToTypePropertyDefinition.DisplayName = Localization.ResourceStrings.TransferToTypeDisplayName();
            laToTypePropertyDefinition.Description = Localization.ResourceStrings.TransferToTypeDescription();
            laToTypePropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            laToTypePropertyDefinition.DefaultString = TransferToType.Station.ToString();
            // Unlike the other switches here, ToType uses NotEqual, so it applies while FromType's
            // numeric value is anything other than 3.
            laToTypePropertyDefinition.SwitchProperty = laFromTypePropertyDefinition;
            laToTypePropertyDefinition.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            ((Properties2.PropertyDefinition)(laToTypePropertyDefinition)).SetSwitchValue(3d);

            // NodeName, ExternalNodeName, StationName, ContainerName and FacilityName are tied to
            // ToType by different numeric switch values (2, 3, 1, 6 and 0), and none of them sets
            // SwitchNumericCondition explicitly.
            Definitions.NodePropertyDefinition laNodeNamePropertyDefinition = new Definitions.NodePropertyDefinition("NodeName");
            laNodeNamePropertyDefinition.DisplayName = Localization.ResourceStrings.TransferNodeNameDisplayName();
            laNodeNamePropertyDefinition.Description = Localization.ResourceStrings.TransferNodeNameDescription();
            laNodeNamePropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            laNodeNamePropertyDefinition.DefaultString = string.Empty;
            laNodeNamePropertyDefinition.SwitchProperty = laToTypePropertyDefinition;
            ((Properties2.PropertyDefinition)(laNodeNamePropertyDefinition)).SetSwitchValue(2d);
            laNodeNamePropertyDefinition.RequiredValue = false;

            ModelElements.ExternalNodeProperty laExternalNodeNamePropertyDefinition = new ModelElements.ExternalNodeProperty("ExternalNodeName");
            laExternalNodeNamePropertyDefinition.DisplayName = Localization.ResourceStrings.TransferExternalNodeNameDisplayName();
            laExternalNodeNamePropertyDefinition.Description = Localization.ResourceStrings.TransferExternalNodeNameDescription();
            laExternalNodeNamePropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            laExternalNodeNamePropertyDefinition.DefaultString = string.Empty;
            laExternalNodeNamePropertyDefinition.SwitchProperty = laToTypePropertyDefinition;
            ((Properties2.PropertyDefinition)(laExternalNodeNamePropertyDefinition)).SetSwitchValue(3d);
            laExternalNodeNamePropertyDefinition.RequiredValue = false;

            // Station destinations accept only StationElement references.
            LogExpressions.ElementReferenceProperty laStationNamePropertyDefinition = new LogExpressions.ElementReferenceProperty("StationName", typeof(Definitions.StationElement));
            laStationNamePropertyDefinition.DisplayName = Localization.ResourceStrings.TransferStationNameDisplayName();
            laStationNamePropertyDefinition.Description = Localization.ResourceStrings.TransferStationNameDescription();
            laStationNamePropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            laStationNamePropertyDefinition.DefaultString = string.Empty;
            laStationNamePropertyDefinition.SwitchProperty = laToTypePropertyDefinition;
            ((Properties2.PropertyDefinition)(laStationNamePropertyDefinition)).SetSwitchValue(1d);
            laStationNamePropertyDefinition.RequiredValue = false;

            // The property is stored as ContainerName even though the local variable is named
            // laTransferBatchContainer; only the string name is what the model uses.
            LogExpressions.ElementReferenceProperty laTransferBatchContainer = new LogExpressions.ElementReferenceProperty("ContainerName", typeof(Storage.ContainerDefinition));
            laTransferBatchContainer.DisplayName = Localization.ResourceStrings.TransferContainerNameDisplayName();
            laTransferBatchContainer.Description = Localization.ResourceStrings.TransferContainerNameDescription();
            laTransferBatchContainer.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            laTransferBatchContainer.DefaultString = string.Empty;
            laTransferBatchContainer.SwitchProperty = laToTypePropertyDefinition;
            ((Properties2.PropertyDefinition)(laTransferBatchContainer)).SetSwitchValue(6d);
            laTransferBatchContainer.RequiredValue = false;

            ModelElements.ObjectReferenceProperty laFacilityPropertyDefinition = new ModelElements.ObjectReferenceProperty("FacilityName");
            laFacilityPropertyDefinition.DisplayName = Localization.ResourceStrings.TransferFacilityNameDisplayName();
            laFacilityPropertyDefinition.Description = Localization.ResourceStrings.TransferFacilityNameDescription();
            laFacilityPropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            laFacilityPropertyDefinition.DefaultString = string.Empty;
            laFacilityPropertyDefinition.SwitchProperty = laToTypePropertyDefinition;
            ((Properties2.PropertyDefinition)(laFacilityPropertyDefinition)).SetSwitchValue(0d);
            laFacilityPropertyDefinition.RequiredValue = false;

            // Defaults to BestSLack and is switched on ToType with value 5, with no explicit
            // numeric condition; OutboundLinkRule, OutboundLinkName and RandomNumberStream each
            // depend on this preference in turn.
            Storage.EnumProperty laOutboundLinkPreferencePropertyDefinition = new Storage.EnumProperty("OutboundLinkPreference", typeof(LinkSelectionPreference));
            laOutboundLinkPreferencePropertyDefinition.DisplayName = Localization.ResourceStrings.TransferOutboundLinkPreferenceDisplayName();
            laOutboundLinkPreferencePropertyDefinition.Description = Localization.ResourceStrings.TransferOutboundLinkPreferenceDescription();
            laOutboundLinkPreferencePropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            laOutboundLinkPreferencePropertyDefinition.DefaultString = LinkSelectionPreference.BestSLack.ToString();
            laOutboundLinkPreferencePropertyDefinition.SwitchProperty = laToTypePropertyDefinition;
            ((Properties2.PropertyDefinition)(laOutboundLinkPreferencePropertyDefinition)).SetSwitchValue(5d);

            // Defaults to SpecificOnly and is switched by member names instead of a number:
            // SwitchValues lists RandomNumber and RandomPercent, built with ToString so the text
            // follows any rename of those members.
            Storage.EnumProperty laOutboundLinkRulePropertyDefinition = new Storage.EnumProperty("OutboundLinkRule", typeof(LinkSelectionRule));
            laOutboundLinkRulePropertyDefinition.DisplayName = Localization.ResourceStrings.TransferOutboundLinkRuleDisplayName();
            laOutboundLinkRulePropertyDefinition.Description = Localization.ResourceStrings.TransferOutboundLinkRuleDescription();
            laOutboundLinkRulePropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            laOutboundLinkRulePropertyDefinition.DefaultString = LinkSelectionRule.SpecificOnly.ToString();
            laOutboundLinkRulePropertyDefinition.SwitchProperty = laOutboundLinkPreferencePropertyDefinition;
            laOutboundLinkRulePropertyDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
            laOutboundLinkRulePropertyDefinition.SwitchValues = (LinkSelectionPreference.RandomNumber.ToString() + "," + LinkSelectionPreference.RandomPercent.ToString());

            // OutboundLinkName sits under the preference with an explicit Equal condition and
            // numeric value 3, unlike the rule and stream properties, which match by member name.
            Storage.LinkPropertyDefinition laOutboundLinkPropertyDefinition = new Storage.LinkPropertyDefinition("OutboundLinkName");
            laOutboundLinkPropertyDefinition.DisplayName = Localization.ResourceStrings.TransferOutboundLinkNameDisplayName();
            laOutboundLinkPropertyDefinition.Description = Localization.ResourceStrings.TransferOutboundLinkNameDescription();
            laOutboundLinkPropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            laOutboundLinkPropertyDefinition.DefaultString = string.Empty;
            laOutboundLinkPropertyDefinition.SwitchProperty = laOutboundLinkPreferencePropertyDefinition;
            laOutboundLinkPropertyDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
            ((Properties2.PropertyDefinition)(laOutboundLinkPropertyDefinition)).SetSwitchValue(3d);
            laOutboundLinkPropertyDefinition.RequiredValue = false;

            // FlowRegulatorName accepts only RegulatorElement2 references and lists three ToType
            // members by name, FlowRegulatorBank, FlowRegulator and FlowRegulatorBankSet, with an
            // Equal condition.
            LogExpressions.ElementReferenceProperty laFlowRegulatorName = new LogExpressions.ElementReferenceProperty("FlowRegulatorName", typeof(Resources2.RegulatorElement2));
            laFlowRegulatorName.DisplayName = Localization.ResourceStrings.TransferFlowRegulatorNameDisplayName();
            laFlowRegulatorName.Description = Localization.ResourceStrings.TransferFlowRegulatorNameDescription();
            laFlowRegulatorName.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            laFlowRegulatorName.DefaultString = string.Empty;
            laFlowRegulatorName.SwitchProperty = laToTypePropertyDefinition;
            laFlowRegulatorName.SwitchValues = TransferToType.FlowRegulatorBank.ToString() + "," + 
                                                        TransferToType.FlowRegulator.ToString()+ "," +
                                                        TransferToType.FlowRegulatorBankSet.ToString();
            laFlowRegulatorName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            laFlowRegulatorName.RequiredValue = false;

            // PathPlannerName shares switch value 5 on ToType with OutboundLinkPreference, but
            // sets Equal explicitly, whereas the preference leaves its condition unset.
            LogExpressions.ElementReferenceProperty laPathPlannerPropertyDefinition = new LogExpressions.ElementReferenceProperty("PathPlannerName", typeof(App.Inventory.PathPlannerInstance));
            laPathPlannerPropertyDefinition.DisplayName = Localization.ResourceStrings.TransferPathPlannerNameDisplayName();
            laPathPlannerPropertyDefinition.Description = Localization.ResourceStrings.TransferPathPlannerNameDescription();
            laPathPlannerPropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic;
            laPathPlannerPropertyDefinition.DefaultString = string.Empty;
            laPathPlannerPropertyDefinition.SwitchProperty = laToTypePropertyDefinition;
            ((Properties2.PropertyDefinition)(laPathPlannerPropertyDefinition)).SetSwitchValue(5d);
            laPathPlannerPropertyDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
            laPathPlannerPropertyDefinition.RequiredValue = false;

            // The random number stream defaults to 0 and uses the same two preference member names
            // as OutboundLinkRule, with no numeric condition set.
            Storage.ExpressionProperty laRandomPropertyDefinition = new Storage.ExpressionProperty("RandomNumberStream");
            laRandomPropertyDefinition.DisplayName = Localization.ResourceStrings.TransferRandomNumberStreamDisplayName();
            laRandomPropertyDefinition.Description = Localization.ResourceStrings.TransferRandomNumberStreamDescription();
            laRandomPropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_AdvancedOptions;
            laRandomPropertyDefinition.DefaultString = "0";
            laRandomPropertyDefinition.SwitchProperty = laOutboundLinkPreferencePropertyDefinition;
            laRandomPropertyDefinition.SwitchValues = (LinkSelectionPreference.RandomNumber.ToString() + "," + LinkSelectionPreference.RandomPercent.ToString());

            // FailIfBlocked uses the BooleanType enum, so its default is the member name text
            // False rather than a bool value.
            Storage.EnumProperty laFailIfBlockedPropertyDefinition = new Storage.EnumProperty("FailIfBlocked", typeof(BooleanType));
            laFailIfBlockedPropertyDefinition.DisplayName = Localization.ResourceStrings.TransferFailIfBlockedDisplayName();
            laFailIfBlockedPropertyDefinition.Description = Localization.ResourceStrings.TransferFailIfBlockedDescription();
            laFailIfBlockedPropertyDefinition.CategoryName = Localization.ResourceStrings.CategoryName_AdvancedOptions;
            laFailIfBlockedPropertyDefinition.DefaultString = "False";

            // TokenWaitAction defaults to KeepSeekingMore and sits in the advanced options.
            Storage.EnumProperty laTokenWaitActionProperty = new Storage.EnumProperty("TokenWaitAction", typeof(TransferTokenWaitAction));
            laTokenWaitActionProperty.DisplayName = Localization.ResourceStrings.TransferTokenWaitActionDisplayName();
            laTokenWaitActionProperty.Description = Localization.ResourceStrings.TransferTokenWaitActionDescription();
            laTokenWaitActionProperty.CategoryName = Localization.ResourceStrings.CategoryName_AdvancedOptions;
            laTokenWaitActionProperty.DefaultString = TransferTokenWaitAction.KeepSeekingMore.ToString();
            laTokenWaitActionProperty.HideForFixedLogic(false, true, true);

            // Each switch source is added before the properties that depend on it: EntityType
            // before EntityObject, FromType before ToType, ToType before the destinations, and the
            // link preference before the rule, link and stream.
            GetRootPropertyGroup().Add(entityTypePropertyDefinition);
            GetRootPropertyGroup().Add(lapEntityPropertyPropertyDefinition);
            GetRootPropertyGroup().Add(laFromTypePropertyDefinition);
            GetRootPropertyGroup().Add(laToTypePropertyDefinition);
            GetRootPropertyGroup().Add(laNodeNamePropertyDefinition);
            GetRootPropertyGroup().Add(laExternalNodeNamePropertyDefinition);
            GetRootPropertyGroup().Add(laStationNamePropertyDefinition);
            GetRootPropertyGroup().Add(laTransferBatchContainer);
            GetRootPropertyGroup().Add(laFacilityPropertyDefinition);
            GetRootPropertyGroup().Add(laOutboundLinkPreferencePropertyDefinition);
            GetRootPropertyGroup().Add(laOutboundLinkRulePropertyDefinition);
            GetRootPropertyGroup().Add(laOutboundLinkPropertyDefinition);
            GetRootPropertyGroup().Add(laFlowRegulatorName);
            GetRootPropertyGroup().Add(laPathPlannerPropertyDefinition);
            GetRootPropertyGroup().Add(laRandomPropertyDefinition);
            GetRootPropertyGroup().Add(laFailIfBlockedPropertyDefinition);
            GetRootPropertyGroup().Add(laTokenWaitActionProperty);
        }

        /// <summary>
        /// Each named step becomes a new TransferStep2 built with this definition's context.
        /// </summary>
        public override Bindings.ObjectInstance CreateInstance(string name) { return new TransferStep2(name, Context); } 
    }
}
