/*
 * Exposes localized text for monitor, move, movement state, name-value pair, network, neural
 * network and node settings as static parameterless methods. Each method looks up one fixed
 * resource key through Manager.GetString with the shared resourceCulture and returns what that
 * call gives. No method keeps state of its own, and every call repeats the lookup, so the text
 * follows whatever resourceCulture holds at that moment. Most keys come in Description and
 * DisplayName pairs named Type_Member_Suffix, and the method names are those keys with the
 * underscores removed. Several keys break that pattern, so a key must be read from its string
 * literal rather than inferred from the method name.
 */
namespace Localization {
    internal partial class ResourceStrings {
        
        /// <summary>
        /// Pairs with MonitorInitialThresholdValueDisplayName below: the two keys share the
        /// Monitor_InitialThresholdValue stem and differ only in the suffix, so renaming the member
        /// means editing both literals.
        /// </summary>
        public static string MonitorInitialThresholdValueDescription() {
            return Manager.GetString("Monitor_InitialThresholdValue_Description", resourceCulture);
        }
        
        /// <summary>
        /// The key is a plain string literal, so nothing at build time checks that
        /// Monitor_InitialThresholdValue_DisplayName exists among the resources; a misspelt key
        /// only shows up when the lookup runs. Manager and resourceCulture are used from a static
        /// method, so all callers share them.
        /// </summary>
        public static string MonitorInitialThresholdValueDisplayName() {
            return Manager.GetString("Monitor_InitialThresholdValue_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Monitor_MonitoredStateVariables is the stem for this pair and also for the nested
        /// InitialThresholdValue and ThresholdStateVariableName keys that follow, which therefore
        /// carry three underscore-separated segments before the suffix.
        /// </summary>
        public static string MonitorMonitoredStateVariablesDescription() {
            return Manager.GetString("Monitor_MonitoredStateVariables_Description", resourceCulture);
        }
        
        /// <summary>
        /// The DisplayName half of the MonitoredStateVariables pair; its key differs from the
        /// Description key above only in the last segment.
        /// </summary>
        public static string MonitorMonitoredStateVariablesDisplayName() {
            return Manager.GetString("Monitor_MonitoredStateVariables_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The literal is split across two lines but is looked up as the single name
        /// Monitor_MonitoredStateVariables_InitialThresholdValue_Description. That entry is
        /// separate from Monitor_InitialThresholdValue_Description used by
        /// MonitorInitialThresholdValueDescription, even though both carry the
        /// InitialThresholdValue words.
        /// </summary>
        public static string MonitorMonitoredStateVariablesInitialThresholdValueDescription() {
            return Manager.GetString("Monitor_MonitoredStateVariables_InitialThresholdValue_Description" +
                    "", resourceCulture);
        }
        
        /// <summary>
        /// Same split-literal form as the Description above; the lookup uses the full joined name,
        /// so searching the source for the whole key may miss this line even though the resource
        /// entry carries it.
        /// </summary>
        public static string MonitorMonitoredStateVariablesInitialThresholdValueDisplayName() {
            return Manager.GetString("Monitor_MonitoredStateVariables_InitialThresholdValue_DisplayName" +
                    "", resourceCulture);
        }
        
        /// <summary>
        /// The literal breaks mid-word: Descript and ion join into
        /// Monitor_MonitoredStateVariables_ThresholdStateVariableName_Description, so a text search
        /// of this source for that full key will not find this line.
        /// </summary>
        public static string MonitorMonitoredStateVariablesThresholdStateVariableNameDescription() {
            return Manager.GetString("Monitor_MonitoredStateVariables_ThresholdStateVariableName_Descript" +
                    "ion", resourceCulture);
        }
        
        /// <summary>
        /// Here the break falls between Display and Name, giving
        /// Monitor_MonitoredStateVariables_ThresholdStateVariableName_DisplayName; when renaming,
        /// both halves of the literal have to change together.
        /// </summary>
        public static string MonitorMonitoredStateVariablesThresholdStateVariableNameDisplayName() {
            return Manager.GetString("Monitor_MonitoredStateVariables_ThresholdStateVariableName_Display" +
                    "Name", resourceCulture);
        }
        
        /// <summary>
        /// Monitor_MonitorType repeats the type name inside the member segment, and the method name
        /// MonitorMonitorTypeDescription keeps that repetition rather than shortening it.
        /// </summary>
        public static string MonitorMonitorTypeDescription() {
            return Manager.GetString("Monitor_MonitorType_Description", resourceCulture);
        }
        
        public static string MonitorMonitorTypeDisplayName() {
            return Manager.GetString("Monitor_MonitorType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Monitor_StateVariableName is a top-level Monitor key, distinct from
        /// Monitor_MonitoredStateVariables_ThresholdStateVariableName above even though both name a
        /// state variable.
        /// </summary>
        public static string MonitorStateVariableNameDescription() {
            return Manager.GetString("Monitor_StateVariableName_Description", resourceCulture);
        }
        
        public static string MonitorStateVariableNameDisplayName() {
            return Manager.GetString("Monitor_StateVariableName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// TriggerCondition and TriggeredProcessName below form two separate Description and
        /// DisplayName pairs; the keys differ in the member segment, not only in the suffix.
        /// </summary>
        public static string MonitorTriggerConditionDescription() {
            return Manager.GetString("Monitor_TriggerCondition_Description", resourceCulture);
        }
        
        public static string MonitorTriggerConditionDisplayName() {
            return Manager.GetString("Monitor_TriggerCondition_DisplayName", resourceCulture);
        }
        
        public static string MonitorTriggeredProcessNameDescription() {
            return Manager.GetString("Monitor_TriggeredProcessName_Description", resourceCulture);
        }
        
        public static string MonitorTriggeredProcessNameDisplayName() {
            return Manager.GetString("Monitor_TriggeredProcessName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The Move keys start here and follow the same Type_Member_Suffix pattern, with Move as
        /// the type segment, through MoveSkipMoveConditionDisplayName; every Move stem has both a
        /// Description and a DisplayName method.
        /// </summary>
        public static string MoveDestinationNodeDescription() {
            return Manager.GetString("Move_DestinationNode_Description", resourceCulture);
        }
        
        public static string MoveDestinationNodeDisplayName() {
            return Manager.GetString("Move_DestinationNode_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Move_MovePriority repeats Move in the member segment, as do Move_MoveRequestOrder and
        /// Move_SkipMoveCondition below; the method names keep the doubled word.
        /// </summary>
        public static string MoveMovePriorityDescription() {
            return Manager.GetString("Move_MovePriority_Description", resourceCulture);
        }
        
        public static string MoveMovePriorityDisplayName() {
            return Manager.GetString("Move_MovePriority_DisplayName", resourceCulture);
        }
        
        public static string MoveMoveRequestOrderDescription() {
            return Manager.GetString("Move_MoveRequestOrder_Description", resourceCulture);
        }
        
        public static string MoveMoveRequestOrderDisplayName() {
            return Manager.GetString("Move_MoveRequestOrder_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The NumberOfResources member segment is spelled out in full in both the key and the
        /// method name, with no abbreviation.
        /// </summary>
        public static string MoveNumberOfResourcesDescription() {
            return Manager.GetString("Move_NumberOfResources_Description", resourceCulture);
        }
        
        public static string MoveNumberOfResourcesDisplayName() {
            return Manager.GetString("Move_NumberOfResources_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// OwnerObject and OwnerType below are separate key stems; the method names differ only in
        /// their second word, so a caller has to pick by that word to get the intended text.
        /// </summary>
        public static string MoveOwnerObjectDescription() {
            return Manager.GetString("Move_OwnerObject_Description", resourceCulture);
        }
        
        public static string MoveOwnerObjectDisplayName() {
            return Manager.GetString("Move_OwnerObject_DisplayName", resourceCulture);
        }
        
        public static string MoveOwnerTypeDescription() {
            return Manager.GetString("Move_OwnerType_Description", resourceCulture);
        }
        
        public static string MoveOwnerTypeDisplayName() {
            return Manager.GetString("Move_OwnerType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Move_ResourceListName, Move_ResourceMoveRequests, Move_ResourceName and
        /// Move_ResourceType are four distinct stems sharing the Resource prefix, each with its own
        /// Description and DisplayName entry.
        /// </summary>
        public static string MoveResourceListNameDescription() {
            return Manager.GetString("Move_ResourceListName_Description", resourceCulture);
        }
        
        public static string MoveResourceListNameDisplayName() {
            return Manager.GetString("Move_ResourceListName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// ResourceMoveRequests is a separate stem from Move_MoveRequestOrder above, even though
        /// both concern move requests.
        /// </summary>
        public static string MoveResourceMoveRequestsDescription() {
            return Manager.GetString("Move_ResourceMoveRequests_Description", resourceCulture);
        }
        
        public static string MoveResourceMoveRequestsDisplayName() {
            return Manager.GetString("Move_ResourceMoveRequests_DisplayName", resourceCulture);
        }
        
        public static string MoveResourceNameDescription() {
            return Manager.GetString("Move_ResourceName_Description", resourceCulture);
        }
        
        public static string MoveResourceNameDisplayName() {
            return Manager.GetString("Move_ResourceName_DisplayName", resourceCulture);
        }
        
        public static string MoveResourceTypeDescription() {
            return Manager.GetString("Move_ResourceType_Description", resourceCulture);
        }
        
        public static string MoveResourceTypeDisplayName() {
            return Manager.GetString("Move_ResourceType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// SelectionCondition and SkipMoveCondition, the last two Move pairs, both end their member
        /// segment in Condition but are looked up under unrelated keys.
        /// </summary>
        public static string MoveSelectionConditionDescription() {
            return Manager.GetString("Move_SelectionCondition_Description", resourceCulture);
        }
        
        public static string MoveSelectionConditionDisplayName() {
            return Manager.GetString("Move_SelectionCondition_DisplayName", resourceCulture);
        }
        
        public static string MoveSkipMoveConditionDescription() {
            return Manager.GetString("Move_SkipMoveCondition_Description", resourceCulture);
        }
        
        public static string MoveSkipMoveConditionDisplayName() {
            return Manager.GetString("Move_SkipMoveCondition_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The MovementState keys use a different shape: ClassDescription and ClassName sit
        /// directly after the type segment with no Description or DisplayName suffix.
        /// </summary>
        public static string MovementStateClassDescription() {
            return Manager.GetString("MovementState_ClassDescription", resourceCulture);
        }
        
        /// <summary>
        /// MovementState_ClassName has no Description or DisplayName suffix, so it is matched to
        /// MovementState_ClassDescription by the Class prefix, not by the usual suffix rule.
        /// </summary>
        public static string MovementStateClassName() {
            return Manager.GetString("MovementState_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// The PropertyDescription keys put the kind first and the property last, Heading, Pitch,
        /// Roll, X, Y, Z, the reverse of the Type_Member_Suffix order used by the Monitor and Move
        /// keys.
        /// </summary>
        public static string MovementStatePropertyDescriptionHeading() {
            return Manager.GetString("MovementState_PropertyDescription_Heading", resourceCulture);
        }
        
        public static string MovementStatePropertyDescriptionPitch() {
            return Manager.GetString("MovementState_PropertyDescription_Pitch", resourceCulture);
        }
        
        public static string MovementStatePropertyDescriptionRoll() {
            return Manager.GetString("MovementState_PropertyDescription_Roll", resourceCulture);
        }
        
        /// <summary>
        /// The X, Y and Z description keys follow Heading, Pitch and Roll; for example the method
        /// for X passes MovementState_PropertyDescription_X, one final segment per axis letter.
        /// </summary>
        public static string MovementStatePropertyDescriptionX() {
            return Manager.GetString("MovementState_PropertyDescription_X", resourceCulture);
        }
        
        public static string MovementStatePropertyDescriptionY() {
            return Manager.GetString("MovementState_PropertyDescription_Y", resourceCulture);
        }
        
        public static string MovementStatePropertyDescriptionZ() {
            return Manager.GetString("MovementState_PropertyDescription_Z", resourceCulture);
        }
        
        /// <summary>
        /// The PropertyName keys mirror the six PropertyDescription keys one for one, so the two
        /// sets stay matched only while each property has a method and key in both.
        /// </summary>
        public static string MovementStatePropertyNameHeading() {
            return Manager.GetString("MovementState_PropertyName_Heading", resourceCulture);
        }
        
        public static string MovementStatePropertyNamePitch() {
            return Manager.GetString("MovementState_PropertyName_Pitch", resourceCulture);
        }
        
        public static string MovementStatePropertyNameRoll() {
            return Manager.GetString("MovementState_PropertyName_Roll", resourceCulture);
        }
        
        /// <summary>
        /// MovementStatePropertyNameX passes MovementState_PropertyName_X, so the calls for X's
        /// name and X's description differ only in the PropertyName versus PropertyDescription
        /// segment.
        /// </summary>
        public static string MovementStatePropertyNameX() {
            return Manager.GetString("MovementState_PropertyName_X", resourceCulture);
        }
        
        public static string MovementStatePropertyNameY() {
            return Manager.GetString("MovementState_PropertyName_Y", resourceCulture);
        }
        
        public static string MovementStatePropertyNameZ() {
            return Manager.GetString("MovementState_PropertyName_Z", resourceCulture);
        }
        
        /// <summary>
        /// MultipleObjectClassName and MultipleObjectDescription use keys with no underscores at
        /// all, so here the key equals the method name exactly.
        /// </summary>
        public static string MultipleObjectClassName() {
            return Manager.GetString("MultipleObjectClassName", resourceCulture);
        }
        
        public static string MultipleObjectDescription() {
            return Manager.GetString("MultipleObjectDescription", resourceCulture);
        }
        
        /// <summary>
        /// MustProvideListDataForChangeoverMatrix and the ListName method below also pass their own
        /// method names as keys; they differ only in Data versus Name.
        /// </summary>
        public static string MustProvideListDataForChangeoverMatrix() {
            return Manager.GetString("MustProvideListDataForChangeoverMatrix", resourceCulture);
        }
        
        public static string MustProvideListNameForChangeoverMatrix() {
            return Manager.GetString("MustProvideListNameForChangeoverMatrix", resourceCulture);
        }
        
        /// <summary>
        /// The key is the method name itself, and the method returns the raw entry with no
        /// formatting applied; any substitution into the text happens in the caller.
        /// </summary>
        public static string MyModelSubclassFormat() {
            return Manager.GetString("MyModelSubclassFormat", resourceCulture);
        }
        
        /// <summary>
        /// The NameValuePair keys are abbreviated unevenly: NameValuePair_ClassName and
        /// NameValuePair_Description keep full words, but the property keys below use Prop and
        /// PropDesc.
        /// </summary>
        public static string NameValuePairClassName() {
            return Manager.GetString("NameValuePair_ClassName", resourceCulture);
        }
        
        public static string NameValuePairDescription() {
            return Manager.GetString("NameValuePair_Description", resourceCulture);
        }
        
        /// <summary>
        /// The method says NameProperty but the key is NameValuePair_NameProp; renaming the method
        /// does not rename the key, and searching the resources for NameProperty will not find it.
        /// </summary>
        public static string NameValuePairNameProperty() {
            return Manager.GetString("NameValuePair_NameProp", resourceCulture);
        }
        
        /// <summary>
        /// Likewise the key here is NameValuePair_NamePropDesc, one final segment, not a NameProp
        /// segment followed by a Description suffix.
        /// </summary>
        public static string NameValuePairNamePropertyDescription() {
            return Manager.GetString("NameValuePair_NamePropDesc", resourceCulture);
        }
        
        /// <summary>
        /// ValueProperty maps to NameValuePair_ValueProp, matching the abbreviation used for the
        /// name property above.
        /// </summary>
        public static string NameValuePairValueProperty() {
            return Manager.GetString("NameValuePair_ValueProp", resourceCulture);
        }
        
        /// <summary>
        /// ValuePropertyDescription maps to NameValuePair_ValuePropDesc, the last of the four
        /// abbreviated NameValuePair keys.
        /// </summary>
        public static string NameValuePairValuePropertyDescription() {
            return Manager.GetString("NameValuePair_ValuePropDesc", resourceCulture);
        }
        
        /// <summary>
        /// The Network keys begin with AutoUpdateShortestPaths; its Description and DisplayName
        /// keys follow the usual Type_Member_Suffix order.
        /// </summary>
        public static string NetworkAutoUpdateShortestPathsDescription() {
            return Manager.GetString("Network_AutoUpdateShortestPaths_Description", resourceCulture);
        }
        
        public static string NetworkAutoUpdateShortestPathsDisplayName() {
            return Manager.GetString("Network_AutoUpdateShortestPaths_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Network_Distance has only a Description method here, with no DisplayName counterpart,
        /// unlike the pairs above.
        /// </summary>
        public static string NetworkDistanceDescription() {
            return Manager.GetString("Network_Distance_Description", resourceCulture);
        }
        
        /// <summary>
        /// The Network_Links keys put an operation name, Contains, FirstItem, IndexOfItem,
        /// ItemAtIndex, LastItem or NumberItems, between the member and the suffix, giving four
        /// segments; the same six operations appear for Node_InboundLinks below.
        /// </summary>
        public static string NetworkLinksContainsDescription() {
            return Manager.GetString("Network_Links_Contains_Description", resourceCulture);
        }
        
        /// <summary>
        /// Network_Links_Description is the three-segment key for the Links member itself, separate
        /// from the six operation keys around it.
        /// </summary>
        public static string NetworkLinksDescription() {
            return Manager.GetString("Network_Links_Description", resourceCulture);
        }
        
        public static string NetworkLinksFirstItemDescription() {
            return Manager.GetString("Network_Links_FirstItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// IndexOfItem and ItemAtIndex are distinct keys with the same words in opposite order;
        /// calling one in place of the other returns the other operation's text.
        /// </summary>
        public static string NetworkLinksIndexOfItemDescription() {
            return Manager.GetString("Network_Links_IndexOfItem_Description", resourceCulture);
        }
        
        public static string NetworkLinksItemAtIndexDescription() {
            return Manager.GetString("Network_Links_ItemAtIndex_Description", resourceCulture);
        }
        
        public static string NetworkLinksLastItemDescription() {
            return Manager.GetString("Network_Links_LastItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// NumberItems is the last of the six Links operation keys; NetworkLinksTypeDescription
        /// below is not one of them.
        /// </summary>
        public static string NetworkLinksNumberItemsDescription() {
            return Manager.GetString("Network_Links_NumberItems_Description", resourceCulture);
        }
        
        /// <summary>
        /// The key is Network_LinksType_Description, with LinksType as one segment, not
        /// Network_Links_Type_Description; the method name alone cannot show which form the key
        /// uses.
        /// </summary>
        public static string NetworkLinksTypeDescription() {
            return Manager.GetString("Network_LinksType_Description", resourceCulture);
        }
        
        public static string NetworkLinksTypeDisplayName() {
            return Manager.GetString("Network_LinksType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// MemberLinkName and MemberLinks below are two stems; the singular key ending in Name and
        /// the plural key each have their own pair.
        /// </summary>
        public static string NetworkMemberLinkNameDescription() {
            return Manager.GetString("Network_MemberLinkName_Description", resourceCulture);
        }
        
        public static string NetworkMemberLinkNameDisplayName() {
            return Manager.GetString("Network_MemberLinkName_DisplayName", resourceCulture);
        }
        
        public static string NetworkMemberLinksDescription() {
            return Manager.GetString("Network_MemberLinks_Description", resourceCulture);
        }
        
        public static string NetworkMemberLinksDisplayName() {
            return Manager.GetString("Network_MemberLinks_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// NextLink, NextNode and PathExists each have only a Description method, no DisplayName.
        /// </summary>
        public static string NetworkNextLinkDescription() {
            return Manager.GetString("Network_NextLink_Description", resourceCulture);
        }
        
        public static string NetworkNextNodeDescription() {
            return Manager.GetString("Network_NextNode_Description", resourceCulture);
        }
        
        public static string NetworkPathExistsDescription() {
            return Manager.GetString("Network_PathExists_Description", resourceCulture);
        }
        
        /// <summary>
        /// Four ShortestPaths keys follow, ExclusionCondition, GraphType, TieBreakerRule and
        /// WeightMultiplier, each joined to ShortestPaths inside one member segment rather than
        /// split off by an underscore.
        /// </summary>
        public static string NetworkShortestPathsExclusionConditionDescription() {
            return Manager.GetString("Network_ShortestPathsExclusionCondition_Description", resourceCulture);
        }
        
        public static string NetworkShortestPathsExclusionConditionDisplayName() {
            return Manager.GetString("Network_ShortestPathsExclusionCondition_DisplayName", resourceCulture);
        }
        
        public static string NetworkShortestPathsGraphTypeDescription() {
            return Manager.GetString("Network_ShortestPathsGraphType_Description", resourceCulture);
        }
        
        public static string NetworkShortestPathsGraphTypeDisplayName() {
            return Manager.GetString("Network_ShortestPathsGraphType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// For example TieBreakerRule gives Network_ShortestPathsTieBreakerRule_Description, three
        /// segments, whereas Network_Links_FirstItem_Description above has four.
        /// </summary>
        public static string NetworkShortestPathsTieBreakerRuleDescription() {
            return Manager.GetString("Network_ShortestPathsTieBreakerRule_Description", resourceCulture);
        }
        
        public static string NetworkShortestPathsTieBreakerRuleDisplayName() {
            return Manager.GetString("Network_ShortestPathsTieBreakerRule_DisplayName", resourceCulture);
        }
        
        public static string NetworkShortestPathsWeightMultiplierDescription() {
            return Manager.GetString("Network_ShortestPathsWeightMultiplier_Description", resourceCulture);
        }
        
        public static string NetworkShortestPathsWeightMultiplierDisplayName() {
            return Manager.GetString("Network_ShortestPathsWeightMultiplier_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// TurnaroundMethod is a plain Network pair sitting between the ShortestPaths keys and the
        /// UpdateShortestPaths keys.
        /// </summary>
        public static string NetworkTurnaroundMethodDescription() {
            return Manager.GetString("Network_TurnaroundMethod_Description", resourceCulture);
        }
        
        public static string NetworkTurnaroundMethodDisplayName() {
            return Manager.GetString("Network_TurnaroundMethod_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Five UpdateShortestPaths stems follow, Event, TriggerCondition, TriggeringEventName,
        /// Triggers and UpdateType, each a separate Description and DisplayName pair and each a
        /// different key from Network_AutoUpdateShortestPaths above.
        /// </summary>
        public static string NetworkUpdateShortestPathsEventDescription() {
            return Manager.GetString("Network_UpdateShortestPathsEvent_Description", resourceCulture);
        }
        
        public static string NetworkUpdateShortestPathsEventDisplayName() {
            return Manager.GetString("Network_UpdateShortestPathsEvent_DisplayName", resourceCulture);
        }
        
        public static string NetworkUpdateShortestPathsTriggerConditionDescription() {
            return Manager.GetString("Network_UpdateShortestPathsTriggerCondition_Description", resourceCulture);
        }
        
        public static string NetworkUpdateShortestPathsTriggerConditionDisplayName() {
            return Manager.GetString("Network_UpdateShortestPathsTriggerCondition_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// TriggeringEventName and TriggerCondition above differ in more than the suffix, so the
        /// method names must be matched word for word to get the intended text.
        /// </summary>
        public static string NetworkUpdateShortestPathsTriggeringEventNameDescription() {
            return Manager.GetString("Network_UpdateShortestPathsTriggeringEventName_Description", resourceCulture);
        }
        
        public static string NetworkUpdateShortestPathsTriggeringEventNameDisplayName() {
            return Manager.GetString("Network_UpdateShortestPathsTriggeringEventName_DisplayName", resourceCulture);
        }
        
        public static string NetworkUpdateShortestPathsTriggersDescription() {
            return Manager.GetString("Network_UpdateShortestPathsTriggers_Description", resourceCulture);
        }
        
        public static string NetworkUpdateShortestPathsTriggersDisplayName() {
            return Manager.GetString("Network_UpdateShortestPathsTriggers_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The key doubles Update, Network_UpdateShortestPathsUpdateType, and the method name keeps
        /// both.
        /// </summary>
        public static string NetworkUpdateShortestPathsUpdateTypeDescription() {
            return Manager.GetString("Network_UpdateShortestPathsUpdateType_Description", resourceCulture);
        }
        
        public static string NetworkUpdateShortestPathsUpdateTypeDisplayName() {
            return Manager.GetString("Network_UpdateShortestPathsUpdateType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// VisitRequestQueue is the last Network key and, like Distance, has only a Description
        /// method.
        /// </summary>
        public static string NetworkVisitRequestQueueDescription() {
            return Manager.GetString("Network_VisitRequestQueue_Description", resourceCulture);
        }
        
        /// <summary>
        /// The NeuralNetwork keys start here under the NeuralNetwork type segment, while the
        /// NeuralNetworkModel keys further down use a separate type segment even where the member
        /// words match.
        /// </summary>
        public static string NeuralNetworkActualValueExpressionDescription() {
            return Manager.GetString("NeuralNetwork_ActualValueExpression_Description", resourceCulture);
        }
        
        public static string NeuralNetworkActualValueExpressionDisplayName() {
            return Manager.GetString("NeuralNetwork_ActualValueExpression_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// InputValueExpressions, plural, and InputValueExpression, singular, below are different
        /// keys; the method names differ by one letter and so do the keys.
        /// </summary>
        public static string NeuralNetworkInputValueExpressionsDescription() {
            return Manager.GetString("NeuralNetwork_InputValueExpressions_Description", resourceCulture);
        }
        
        public static string NeuralNetworkInputValueExpressionsDisplayName() {
            return Manager.GetString("NeuralNetwork_InputValueExpressions_DisplayName", resourceCulture);
        }
        
        public static string NeuralNetworkInputValueExpressionDescription() {
            return Manager.GetString("NeuralNetwork_InputValueExpression_Description", resourceCulture);
        }
        
        public static string NeuralNetworkInputValueExpressionDisplayName() {
            return Manager.GetString("NeuralNetwork_InputValueExpression_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// NeuralNetwork_IsTrained has only a Description method here, while
        /// NeuralNetworkModel_IsTrained below has both, so the two are separate entries.
        /// </summary>
        public static string NeuralNetworkIsTrainedDescription() {
            return Manager.GetString("NeuralNetwork_IsTrained_Description", resourceCulture);
        }
        
        /// <summary>
        /// NeuralNetworkModelName inside the NeuralNetwork type segment doubles the word, giving
        /// NeuralNetwork_NeuralNetworkModelName; this is a NeuralNetwork key, not a
        /// NeuralNetworkModel key.
        /// </summary>
        public static string NeuralNetworkNeuralNetworkModelNameDescription() {
            return Manager.GetString("NeuralNetwork_NeuralNetworkModelName_Description", resourceCulture);
        }
        
        public static string NeuralNetworkNeuralNetworkModelNameDisplayName() {
            return Manager.GetString("NeuralNetwork_NeuralNetworkModelName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// PredictedValue has only a Description method, no DisplayName.
        /// </summary>
        public static string NeuralNetworkPredictedValueDescription() {
            return Manager.GetString("NeuralNetwork_PredictedValue_Description", resourceCulture);
        }
        
        /// <summary>
        /// SaveActual and SaveInputs each have three stems, TriggerCondition, TriggeringEventName
        /// and Triggers, for six pairs in all; the two sets mirror each other one for one.
        /// </summary>
        public static string NeuralNetworkSaveActualTriggerConditionDescription() {
            return Manager.GetString("NeuralNetwork_SaveActualTriggerCondition_Description", resourceCulture);
        }
        
        public static string NeuralNetworkSaveActualTriggerConditionDisplayName() {
            return Manager.GetString("NeuralNetwork_SaveActualTriggerCondition_DisplayName", resourceCulture);
        }
        
        public static string NeuralNetworkSaveActualTriggeringEventNameDescription() {
            return Manager.GetString("NeuralNetwork_SaveActualTriggeringEventName_Description", resourceCulture);
        }
        
        public static string NeuralNetworkSaveActualTriggeringEventNameDisplayName() {
            return Manager.GetString("NeuralNetwork_SaveActualTriggeringEventName_DisplayName", resourceCulture);
        }
        
        public static string NeuralNetworkSaveActualTriggersDescription() {
            return Manager.GetString("NeuralNetwork_SaveActualTriggers_Description", resourceCulture);
        }
        
        public static string NeuralNetworkSaveActualTriggersDisplayName() {
            return Manager.GetString("NeuralNetwork_SaveActualTriggers_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The SaveInputs set starts here, matching the three SaveActual stems above in the same
        /// order.
        /// </summary>
        public static string NeuralNetworkSaveInputsTriggerConditionDescription() {
            return Manager.GetString("NeuralNetwork_SaveInputsTriggerCondition_Description", resourceCulture);
        }
        
        public static string NeuralNetworkSaveInputsTriggerConditionDisplayName() {
            return Manager.GetString("NeuralNetwork_SaveInputsTriggerCondition_DisplayName", resourceCulture);
        }
        
        public static string NeuralNetworkSaveInputsTriggeringEventNameDescription() {
            return Manager.GetString("NeuralNetwork_SaveInputsTriggeringEventName_Description", resourceCulture);
        }
        
        public static string NeuralNetworkSaveInputsTriggeringEventNameDisplayName() {
            return Manager.GetString("NeuralNetwork_SaveInputsTriggeringEventName_DisplayName", resourceCulture);
        }
        
        public static string NeuralNetworkSaveInputsTriggersDescription() {
            return Manager.GetString("NeuralNetwork_SaveInputsTriggers_Description", resourceCulture);
        }
        
        public static string NeuralNetworkSaveInputsTriggersDisplayName() {
            return Manager.GetString("NeuralNetwork_SaveInputsTriggers_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// TrainingKeyExpression is a single NeuralNetwork pair between the SaveInputs set and
        /// UntrainedPredictedValueExpression.
        /// </summary>
        public static string NeuralNetworkTrainingKeyExpressionDescription() {
            return Manager.GetString("NeuralNetwork_TrainingKeyExpression_Description", resourceCulture);
        }
        
        public static string NeuralNetworkTrainingKeyExpressionDisplayName() {
            return Manager.GetString("NeuralNetwork_TrainingKeyExpression_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// UntrainedPredictedValueExpression is distinct from PredictedValue above: that one is
        /// Description-only, while this one has a full pair.
        /// </summary>
        public static string NeuralNetworkUntrainedPredictedValueExpressionDescription() {
            return Manager.GetString("NeuralNetwork_UntrainedPredictedValueExpression_Description", resourceCulture);
        }
        
        public static string NeuralNetworkUntrainedPredictedValueExpressionDisplayName() {
            return Manager.GetString("NeuralNetwork_UntrainedPredictedValueExpression_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The NeuralNetworkModel keys start here with AutomaticTrainingDataRecording, under their
        /// own type segment separate from NeuralNetwork.
        /// </summary>
        public static string NeuralNetworkModelAutomaticTrainingDataRecordingDescription() {
            return Manager.GetString("NeuralNetworkModel_AutomaticTrainingDataRecording_Description", resourceCulture);
        }
        
        public static string NeuralNetworkModelAutomaticTrainingDataRecordingDisplayName() {
            return Manager.GetString("NeuralNetworkModel_AutomaticTrainingDataRecording_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// NeuralNetworkModel_ClassName_PluralForm is a three-segment key with PluralForm as its
        /// last part instead of Description or DisplayName.
        /// </summary>
        public static string NeuralNetworkModelClassNamePluralForm() {
            return Manager.GetString("NeuralNetworkModel_ClassName_PluralForm", resourceCulture);
        }
        
        /// <summary>
        /// ForceNegativeOutputsToZero is a regular pair; the method only fetches the text and
        /// changes no value.
        /// </summary>
        public static string NeuralNetworkModelForceNegativeOutputsToZeroDescription() {
            return Manager.GetString("NeuralNetworkModel_ForceNegativeOutputsToZero_Description", resourceCulture);
        }
        
        public static string NeuralNetworkModelForceNegativeOutputsToZeroDisplayName() {
            return Manager.GetString("NeuralNetworkModel_ForceNegativeOutputsToZero_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// This is the NeuralNetworkModel_IsTrained pair, not the Description-only
        /// NeuralNetwork_IsTrained above.
        /// </summary>
        public static string NeuralNetworkModelIsTrainedDescription() {
            return Manager.GetString("NeuralNetworkModel_IsTrained_Description", resourceCulture);
        }
        
        public static string NeuralNetworkModelIsTrainedDisplayName() {
            return Manager.GetString("NeuralNetworkModel_IsTrained_DisplayName", resourceCulture);
        }
        
        public static string NeuralNetworkModelLastUpdateTimeDescription() {
            return Manager.GetString("NeuralNetworkModel_LastUpdateTime_Description", resourceCulture);
        }
        
        public static string NeuralNetworkModelLastUpdateTimeDisplayName() {
            return Manager.GetString("NeuralNetworkModel_LastUpdateTime_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// MaximumTrainingDataRecordsLimit and TrainingDataRecordsCount below are separate stems;
        /// both contain TrainingDataRecords but at different positions in the segment.
        /// </summary>
        public static string NeuralNetworkModelMaximumTrainingDataRecordsLimitDescription() {
            return Manager.GetString("NeuralNetworkModel_MaximumTrainingDataRecordsLimit_Description", resourceCulture);
        }
        
        public static string NeuralNetworkModelMaximumTrainingDataRecordsLimitDisplayName() {
            return Manager.GetString("NeuralNetworkModel_MaximumTrainingDataRecordsLimit_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// NumberInputNodes is a plain pair; the method returns text only and reads no node count.
        /// </summary>
        public static string NeuralNetworkModelNumberInputNodesDescription() {
            return Manager.GetString("NeuralNetworkModel_NumberInputNodes_Description", resourceCulture);
        }
        
        public static string NeuralNetworkModelNumberInputNodesDisplayName() {
            return Manager.GetString("NeuralNetworkModel_NumberInputNodes_DisplayName", resourceCulture);
        }
        
        public static string NeuralNetworkModelTrainingDataRecordsCountDescription() {
            return Manager.GetString("NeuralNetworkModel_TrainingDataRecordsCount_Description", resourceCulture);
        }
        
        public static string NeuralNetworkModelTrainingDataRecordsCountDisplayName() {
            return Manager.GetString("NeuralNetworkModel_TrainingDataRecordsCount_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The four NeuralNetworkModelException keys put Exception in the type segment and a reason
        /// after one underscore, with no Description or DisplayName suffix.
        /// </summary>
        public static string NeuralNetworkModelExceptionNumberOutputNodesNotOne() {
            return Manager.GetString("NeuralNetworkModelException_NumberOutputNodesNotOne", resourceCulture);
        }
        
        /// <summary>
        /// The exception keys run NumberOutputNodesNotOne, OnnxRuntimeException,
        /// UnexpectedNumberInputs and UnsupportedDataType; none shares a stem with the
        /// NeuralNetworkModel pairs above.
        /// </summary>
        public static string NeuralNetworkModelExceptionOnnxRuntimeException() {
            return Manager.GetString("NeuralNetworkModelException_OnnxRuntimeException", resourceCulture);
        }
        
        public static string NeuralNetworkModelExceptionUnexpectedNumberInputs() {
            return Manager.GetString("NeuralNetworkModelException_UnexpectedNumberInputs", resourceCulture);
        }
        
        public static string NeuralNetworkModelExceptionUnsupportedDataType() {
            return Manager.GetString("NeuralNetworkModelException_UnsupportedDataType", resourceCulture);
        }
        
        /// <summary>
        /// NeuralNetworkModelProperty uses ClassName, LongDescription and ShortDescription, a third
        /// key shape in which Long and Short stand where Description and DisplayName would be.
        /// </summary>
        public static string NeuralNetworkModelPropertyClassName() {
            return Manager.GetString("NeuralNetworkModelProperty_ClassName", resourceCulture);
        }
        
        public static string NeuralNetworkModelPropertyLongDescription() {
            return Manager.GetString("NeuralNetworkModelProperty_LongDescription", resourceCulture);
        }
        
        public static string NeuralNetworkModelPropertyShortDescription() {
            return Manager.GetString("NeuralNetworkModelProperty_ShortDescription", resourceCulture);
        }
        
        /// <summary>
        /// NMoreProperty passes its own method name as the key, like the MultipleObject and
        /// MustProvide methods above.
        /// </summary>
        public static string NMoreProperty() {
            return Manager.GetString("NMoreProperty", resourceCulture);
        }
        
        /// <summary>
        /// The Node keys begin here; AssociatedObject and AssociatedStation have Description
        /// methods only.
        /// </summary>
        public static string NodeAssociatedObjectDescription() {
            return Manager.GetString("Node_AssociatedObject_Description", resourceCulture);
        }
        
        public static string NodeAssociatedStationDescription() {
            return Manager.GetString("Node_AssociatedStation_Description", resourceCulture);
        }
        
        /// <summary>
        /// HasSpaceFor, Load and Overload are joined onto AssociatedStation in one member segment,
        /// for example Node_AssociatedStationLoad_Description, not
        /// Node_AssociatedStation_Load_Description.
        /// </summary>
        public static string NodeAssociatedStationHasSpaceForDescription() {
            return Manager.GetString("Node_AssociatedStationHasSpaceFor_Description", resourceCulture);
        }
        
        public static string NodeAssociatedStationLoadDescription() {
            return Manager.GetString("Node_AssociatedStationLoad_Description", resourceCulture);
        }
        
        public static string NodeAssociatedStationOverloadDescription() {
            return Manager.GetString("Node_AssociatedStationOverload_Description", resourceCulture);
        }
        
        public static string NodeCurrentTravelerCapacityDescription() {
            return Manager.GetString("Node_CurrentTravelerCapacity_Description", resourceCulture);
        }
        
        /// <summary>
        /// Node_Description has no member segment: it is the two-part key for the Node type itself,
        /// unlike the three-part member keys around it.
        /// </summary>
        public static string NodeDescription() {
            return Manager.GetString("Node_Description", resourceCulture);
        }
        
        /// <summary>
        /// EntryExemptionCondition, EntryRankingExpression and EntryRankingRule are full pairs,
        /// while EntryQueue between them has only a Description.
        /// </summary>
        public static string NodeEntryExemptionConditionDescription() {
            return Manager.GetString("Node_EntryExemptionCondition_Description", resourceCulture);
        }
        
        public static string NodeEntryExemptionConditionDisplayName() {
            return Manager.GetString("Node_EntryExemptionCondition_DisplayName", resourceCulture);
        }
        
        public static string NodeEntryQueueDescription() {
            return Manager.GetString("Node_EntryQueue_Description", resourceCulture);
        }
        
        /// <summary>
        /// EntryRankingExpression and EntryRankingRule below share EntryRanking and differ only in
        /// the last word of the member segment.
        /// </summary>
        public static string NodeEntryRankingExpressionDescription() {
            return Manager.GetString("Node_EntryRankingExpression_Description", resourceCulture);
        }
        
        public static string NodeEntryRankingExpressionDisplayName() {
            return Manager.GetString("Node_EntryRankingExpression_DisplayName", resourceCulture);
        }
        
        public static string NodeEntryRankingRuleDescription() {
            return Manager.GetString("Node_EntryRankingRule_Description", resourceCulture);
        }
        
        public static string NodeEntryRankingRuleDisplayName() {
            return Manager.GetString("Node_EntryRankingRule_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// FlowSplitAllocationRule is a regular pair, placed between the Entry keys and the
        /// InboundLinks operation keys.
        /// </summary>
        public static string NodeFlowSplitAllocationRuleDescription() {
            return Manager.GetString("Node_FlowSplitAllocationRule_Description", resourceCulture);
        }
        
        public static string NodeFlowSplitAllocationRuleDisplayName() {
            return Manager.GetString("Node_FlowSplitAllocationRule_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// As with Network_Links, the member's own Description key sits between the Contains and
        /// FirstItem keys in this listing; here the stem is Node_InboundLinks.
        /// </summary>
        public static string NodeInboundLinksContainsDescription() {
            return Manager.GetString("Node_InboundLinks_Contains_Description", resourceCulture);
        }
        
        public static string NodeInboundLinksDescription() {
            return Manager.GetString("Node_InboundLinks_Description", resourceCulture);
        }
        
        public static string NodeInboundLinksFirstItemDescription() {
            return Manager.GetString("Node_InboundLinks_FirstItem_Description", resourceCulture);
        }
        
        public static string NodeInboundLinksIndexOfItemDescription() {
            return Manager.GetString("Node_InboundLinks_IndexOfItem_Description", resourceCulture);
        }
        
        /// <summary>
        /// Node_InboundLinks_ItemAtIndex_Description and Network_Links_ItemAtIndex_Description are
        /// separate entries, so editing one text leaves the other unchanged.
        /// </summary>
        public static string NodeInboundLinksItemAtIndexDescription() {
            return Manager.GetString("Node_InboundLinks_ItemAtIndex_Description", resourceCulture);
        }
        
        public static string NodeInboundLinksLastItemDescription() {
            return Manager.GetString("Node_InboundLinks_LastItem_Description", resourceCulture);
        }
        
        public static string NodeInboundLinksNumberItemsDescription() {
            return Manager.GetString("Node_InboundLinks_NumberItems_Description", resourceCulture);
        }
        
        /// <summary>
        /// InitialTravelerCapacity has a full pair, whereas CurrentTravelerCapacity above has only
        /// a Description.
        /// </summary>
        public static string NodeInitialTravelerCapacityDescription() {
            return Manager.GetString("Node_InitialTravelerCapacity_Description", resourceCulture);
        }
        
        public static string NodeInitialTravelerCapacityDisplayName() {
            return Manager.GetString("Node_InitialTravelerCapacity_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// IsExternalNode, IsInputNode and IsOutputNode have Description methods only.
        /// </summary>
        public static string NodeIsExternalNodeDescription() {
            return Manager.GetString("Node_IsExternalNode_Description", resourceCulture);
        }
        
        public static string NodeIsInputNodeDescription() {
            return Manager.GetString("Node_IsInputNode_Description", resourceCulture);
        }
        
        public static string NodeIsOutputNodeDescription() {
            return Manager.GetString("Node_IsOutputNode_Description", resourceCulture);
        }
        
        /// <summary>
        /// Node_Nearest_Description is the three-segment key for Nearest; the InputNode, Node and
        /// OutputNode keys below add a fourth segment after Nearest.
        /// </summary>
        public static string NodeNearestDescription() {
            return Manager.GetString("Node_Nearest_Description", resourceCulture);
        }
        
        /// <summary>
        /// The method name NodeNearestInputNodeDescription hides the underscore between Nearest and
        /// InputNode, giving Node_Nearest_InputNode_Description.
        /// </summary>
        public static string NodeNearestInputNodeDescription() {
            return Manager.GetString("Node_Nearest_InputNode_Description", resourceCulture);
        }
        
        /// <summary>
        /// Node_Nearest_Node_Description repeats Node as the type and as the fourth segment; the
        /// method name NodeNearestNodeDescription keeps both.
        /// </summary>
        public static string NodeNearestNodeDescription() {
            return Manager.GetString("Node_Nearest_Node_Description", resourceCulture);
        }
        
        public static string NodeNearestOutputNodeDescription() {
            return Manager.GetString("Node_Nearest_OutputNode_Description", resourceCulture);
        }
        
        /// <summary>
        /// NodeColor and NodeShape end the Node keys as regular pairs; their member segments repeat
        /// the word Node, so the keys read Node_NodeColor and Node_NodeShape.
        /// </summary>
        public static string NodeNodeColorDescription() {
            return Manager.GetString("Node_NodeColor_Description", resourceCulture);
        }
        
        public static string NodeNodeColorDisplayName() {
            return Manager.GetString("Node_NodeColor_DisplayName", resourceCulture);
        }
        
        public static string NodeNodeShapeDescription() {
            return Manager.GetString("Node_NodeShape_Description", resourceCulture);
        }
        
        /// <summary>
        /// Like every method above, it passes resourceCulture rather than leaving the culture out,
        /// so this text is resolved for the same culture as the rest.
        /// </summary>
        public static string NodeNodeShapeDisplayName() {
            return Manager.GetString("Node_NodeShape_DisplayName", resourceCulture);
        }
    }
}
