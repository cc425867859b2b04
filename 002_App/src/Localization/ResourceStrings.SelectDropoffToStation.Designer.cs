namespace Localization {
    internal partial class ResourceStrings {

        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SeizeUseStrictListReferencingDisplayName() {
            return Manager.GetString("Seize_UseStrictListReferencing_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectDropoffFailedExitDescription() {
            return Manager.GetString("SelectDropoff_FailedExit_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectDropoffFailedExitDisplayName() {
            return Manager.GetString("SelectDropoff_FailedExit_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectDropoffOkExitDescription() {
            return Manager.GetString("SelectDropoff_OkExit_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectDropoffOkExitDisplayName() {
            return Manager.GetString("SelectDropoff_OkExit_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectDropoffSelectionGoalDescription() {
            return Manager.GetString("SelectDropoff_SelectionGoal_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectDropoffSelectionGoalDisplayName() {
            return Manager.GetString("SelectDropoff_SelectionGoal_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectDropoffTransporterObjectDescription() {
            return Manager.GetString("SelectDropoff_TransporterObject_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectDropoffTransporterObjectDisplayName() {
            return Manager.GetString("SelectDropoff_TransporterObject_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectDropoffTransporterTypeDescription() {
            return Manager.GetString("SelectDropoff_TransporterType_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectDropoffTransporterTypeDisplayName() {
            return Manager.GetString("SelectDropoff_TransporterType_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectionRulePropertyClassName() {
            return Manager.GetString("SelectionRuleProperty_ClassName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectionRulePropertyDefaultSubPropertyValuesDefaultValueDescription() {
            return Manager.GetString("SelectionRuleProperty_DefaultSubPropertyValues_DefaultValue_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectionRulePropertyDefaultSubPropertyValuesDefaultValueDisplayName() {
            return Manager.GetString("SelectionRuleProperty_DefaultSubPropertyValues_DefaultValue_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectionRulePropertyDefaultSubPropertyValuesDescription() {
            return Manager.GetString("SelectionRuleProperty_DefaultSubPropertyValues_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectionRulePropertyDefaultSubPropertyValuesDisplayName() {
            return Manager.GetString("SelectionRuleProperty_DefaultSubPropertyValues_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectionRulePropertyDefaultSubPropertyValuesSubPropertyNameDescription() {
            return Manager.GetString("SelectionRuleProperty_DefaultSubPropertyValues_SubPropertyName_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectionRulePropertyDefaultSubPropertyValuesSubPropertyNameDisplayName() {
            return Manager.GetString("SelectionRuleProperty_DefaultSubPropertyValues_SubPropertyName_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectionRulePropertyLongDescription() {
            return Manager.GetString("SelectionRuleProperty_LongDescription", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectionRulePropertyShortDescription() {
            return Manager.GetString("SelectionRuleProperty_ShortDescription", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectVisitEntityObjectDescription() {
            return Manager.GetString("SelectVisit_EntityObject_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectVisitEntityObjectDisplayName() {
            return Manager.GetString("SelectVisit_EntityObject_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectVisitEntityTypeDescription() {
            return Manager.GetString("SelectVisit_EntityType_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectVisitEntityTypeDisplayName() {
            return Manager.GetString("SelectVisit_EntityType_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectVisitFailedExitDescription() {
            return Manager.GetString("SelectVisit_FailedExit_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectVisitFailedExitDisplayName() {
            return Manager.GetString("SelectVisit_FailedExit_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectVisitOkExitDescription() {
            return Manager.GetString("SelectVisit_OkExit_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectVisitOkExitDisplayName() {
            return Manager.GetString("SelectVisit_OkExit_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectVisitSelectionGoalDescription() {
            return Manager.GetString("SelectVisit_SelectionGoal_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SelectVisitSelectionGoalDisplayName() {
            return Manager.GetString("SelectVisit_SelectionGoal_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SequenceDestinationPropertyAcceptsAnyNodeDescription() {
            return Manager.GetString("SequenceDestinationProperty_AcceptsAnyNodeDescription", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SequenceDestinationPropertyAcceptsAnyNodeName() {
            return Manager.GetString("SequenceDestinationProperty_AcceptsAnyNodeName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SequenceDestinationPropertyClassDescription() {
            return Manager.GetString("SequenceDestinationProperty_ClassDescription", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SequenceDestinationPropertyClassName() {
            return Manager.GetString("SequenceDestinationProperty_ClassName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SequenceDestinationPropertyShortDescription() {
            return Manager.GetString("SequenceDestinationProperty_ShortDescription", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SequenceNumberPropertyClassName() {
            return Manager.GetString("SequenceNumberProperty_ClassName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SequenceNumberPropertyLongDescription() {
            return Manager.GetString("SequenceNumberProperty_LongDescription", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SequenceNumberPropertyShortDescription() {
            return Manager.GetString("SequenceNumberProperty_ShortDescription", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SequencePropertyClassName() {
            return Manager.GetString("SequenceProperty_ClassName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SequencePropertyLongDescription() {
            return Manager.GetString("SequenceProperty_LongDescription", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SequencePropertyShortDescription() {
            return Manager.GetString("SequenceProperty_ShortDescription", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNetworkEntityObjectDescription() {
            return Manager.GetString("SetNetwork_EntityObject_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNetworkEntityObjectDisplayName() {
            return Manager.GetString("SetNetwork_EntityObject_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNetworkEntityTypeDescription() {
            return Manager.GetString("SetNetwork_EntityType_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNetworkEntityTypeDisplayName() {
            return Manager.GetString("SetNetwork_EntityType_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNetworkNewNetworkNameDescription() {
            return Manager.GetString("SetNetwork_NewNetworkName_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNetworkNewNetworkNameDisplayName() {
            return Manager.GetString("SetNetwork_NewNetworkName_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeAutoClearIfVisitDifferentNodeDescription() {
            return Manager.GetString("SetNode_AutoClearIfVisitDifferentNode_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeAutoClearIfVisitDifferentNodeDisplayName() {
            return Manager.GetString("SetNode_AutoClearIfVisitDifferentNode_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeConstraintLogicNameDescription() {
            return Manager.GetString("SetNode_ConstraintLogicName_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeConstraintLogicNameDisplayName() {
            return Manager.GetString("SetNode_ConstraintLogicName_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeDestinationTypeDescription() {
            return Manager.GetString("SetNode_DestinationType_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeDestinationTypeDisplayName() {
            return Manager.GetString("SetNode_DestinationType_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeEntityObjectDescription() {
            return Manager.GetString("SetNode_EntityObject_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeEntityObjectDisplayName() {
            return Manager.GetString("SetNode_EntityObject_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeEntityTypeDescription() {
            return Manager.GetString("SetNode_EntityType_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeEntityTypeDisplayName() {
            return Manager.GetString("SetNode_EntityType_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeMatchConditionDescription() {
            return Manager.GetString("SetNode_MatchCondition_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeMatchConditionDisplayName() {
            return Manager.GetString("SetNode_MatchCondition_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeNodeIDNumberDescription() {
            return Manager.GetString("SetNode_NodeIDNumber_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeNodeIDNumberDisplayName() {
            return Manager.GetString("SetNode_NodeIDNumber_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeNodeNameDescription() {
            return Manager.GetString("SetNode_NodeName_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeNodeNameDisplayName() {
            return Manager.GetString("SetNode_NodeName_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeRouteConstraintLogicDescription() {
            return Manager.GetString("SetNode_RouteConstraintLogic_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetNodeRouteConstraintLogicDisplayName() {
            return Manager.GetString("SetNode_RouteConstraintLogic_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetRowObjectOrElementDescription() {
            return Manager.GetString("SetRow_ObjectOrElement_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetRowObjectOrElementDisplayName() {
            return Manager.GetString("SetRow_ObjectOrElement_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetRowObjectTypeDescription() {
            return Manager.GetString("SetRow_ObjectType_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetRowObjectTypeDisplayName() {
            return Manager.GetString("SetRow_ObjectType_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetRowRowNumberDescription() {
            return Manager.GetString("SetRow_RowNumber_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetRowRowNumberDisplayName() {
            return Manager.GetString("SetRow_RowNumber_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetRowSetRowConditionDescription() {
            return Manager.GetString("SetRow_SetRowCondition_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetRowSetRowConditionDisplayName() {
            return Manager.GetString("SetRow_SetRowCondition_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetRowTableNameDescription() {
            return Manager.GetString("SetRow_TableName_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetRowTableNameDisplayName() {
            return Manager.GetString("SetRow_TableName_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetRowUnsetAllRowsFirstDescription() {
            return Manager.GetString("SetRow_UnsetAllRowsFirst_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetRowUnsetAllRowsFirstDisplayName() {
            return Manager.GetString("SetRow_UnsetAllRowsFirst_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetWorkScheduleNewWorkScheduleNameDescription() {
            return Manager.GetString("SetWorkSchedule_NewWorkScheduleName_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetWorkScheduleNewWorkScheduleNameDisplayName() {
            return Manager.GetString("SetWorkSchedule_NewWorkScheduleName_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetWorkScheduleResourceObjectDescription() {
            return Manager.GetString("SetWorkSchedule_ResourceObject_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetWorkScheduleResourceObjectDisplayName() {
            return Manager.GetString("SetWorkSchedule_ResourceObject_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetWorkScheduleResourceTypeDescription() {
            return Manager.GetString("SetWorkSchedule_ResourceType_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SetWorkScheduleResourceTypeDisplayName() {
            return Manager.GetString("SetWorkSchedule_ResourceType_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string ApplicationName() {
            return Manager.GetString("DorvetecName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string OrganizationName() {
            return Manager.GetString("DorvetecOrganizationName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SizeStateClassDescription() {
            return Manager.GetString("SizeState_ClassDescription", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SizeStateClassName() {
            return Manager.GetString("SizeState_ClassName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SizeStateHeightDescription() {
            return Manager.GetString("SizeState_Height_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SizeStateHeightName() {
            return Manager.GetString("SizeState_Height_Name", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SizeStateLengthDescription() {
            return Manager.GetString("SizeState_Length_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SizeStateLengthName() {
            return Manager.GetString("SizeState_Length_Name", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SizeStateWidthDescription() {
            return Manager.GetString("SizeState_Width_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string SizeStateWidthName() {
            return Manager.GetString("SizeState_Width_Name", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartActivityFailedExitDescription() {
            return Manager.GetString("StartActivity_FailedExit_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartActivityFailedExitDisplayName() {
            return Manager.GetString("StartActivity_FailedExit_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartActivityOkExitDescription() {
            return Manager.GetString("StartActivity_OkExit_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartActivityOkExitDisplayName() {
            return Manager.GetString("StartActivity_OkExit_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartOperationOperationNameDescription() {
            return Manager.GetString("StartOperation_OperationName_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartOperationOperationNameDisplayName() {
            return Manager.GetString("StartOperation_OperationName_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartTasksObjectDescription() {
            return Manager.GetString("StartTasks_Object_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartTasksObjectDisplayName() {
            return Manager.GetString("StartTasks_Object_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartTasksObjectTypeDescription() {
            return Manager.GetString("StartTasks_ObjectType_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartTasksObjectTypeDisplayName() {
            return Manager.GetString("StartTasks_ObjectType_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartTasksRandomNumberStreamDescription() {
            return Manager.GetString("StartTasks_RandomNumberStream_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartTasksRandomNumberStreamDisplayName() {
            return Manager.GetString("StartTasks_RandomNumberStream_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartTasksTaskSequenceNameDescription() {
            return Manager.GetString("StartTasks_TaskSequenceName_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartTasksTaskSequenceNameDisplayName() {
            return Manager.GetString("StartTasks_TaskSequenceName_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartTasksTokenWaitActionDescription() {
            return Manager.GetString("StartTasks_TokenWaitAction_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StartTasksTokenWaitActionDisplayName() {
            return Manager.GetString("StartTasks_TokenWaitAction_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateAutoResetWhenStatisticsClearedPropertyDescription() {
            return Manager.GetString("State_AutoResetWhenStatisticsClearedProperty_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateAutoResetWhenStatisticsClearedPropertyName() {
            return Manager.GetString("State_AutoResetWhenStatisticsClearedProperty_Name", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateClassDescription() {
            return Manager.GetString("State_ClassDescription", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateClassName() {
            return Manager.GetString("State_ClassName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateClassNamePluralForm() {
            return Manager.GetString("State_ClassName_PluralForm", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDimensionTypeDescription() {
            return Manager.GetString("State_DimensionType_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDimensionTypeDisplayName() {
            return Manager.GetString("State_DimensionType_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDimensionTypeEightDimensionalArrayKeyword() {
            return Manager.GetString("State_DimensionType_EightDimensionalArrayKeyword", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDimensionTypeFiveDimensionalArrayKeyword() {
            return Manager.GetString("State_DimensionType_FiveDimensionalArrayKeyword", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDimensionTypeFourDimensionalArrayKeyword() {
            return Manager.GetString("State_DimensionType_FourDimensionalArrayKeyword", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDimensionTypeMatrixFromTableOrRepeatGroupKeyword() {
            return Manager.GetString("State_DimensionType_MatrixFromTableOrRepeatGroupKeyword", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDimensionTypeMatrixKeyword() {
            return Manager.GetString("State_DimensionType_MatrixKeyword", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDimensionTypeNineDimensionalArrayKeyword() {
            return Manager.GetString("State_DimensionType_NineDimensionalArrayKeyword", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDimensionTypeScalarKeyword() {
            return Manager.GetString("State_DimensionType_ScalarKeyword", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDimensionTypeSevenDimensionalArrayKeyword() {
            return Manager.GetString("State_DimensionType_SevenDimensionalArrayKeyword", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDimensionTypeSixDimensionalArrayKeyword() {
            return Manager.GetString("State_DimensionType_SixDimensionalArrayKeyword", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDimensionTypeTenDimensionalArrayKeyword() {
            return Manager.GetString("State_DimensionType_TenDimensionalArrayKeyword", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDimensionTypeThreeDimensionalArrayKeyword() {
            return Manager.GetString("State_DimensionType_ThreeDimensionalArrayKeyword", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDimensionTypeVectorKeyword() {
            return Manager.GetString("State_DimensionType_VectorKeyword", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDisplayFormatDescription() {
            return Manager.GetString("State_DisplayFormat_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateDisplayFormatName() {
            return Manager.GetString("State_DisplayFormat_Name", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateErrorInvalidPropertyReference() {
            return Manager.GetString("State_Error_InvalidPropertyReference", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateErrorPropertyNameNotFound() {
            return Manager.GetString("State_Error_PropertyNameNotFound", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateInitialValueDescription() {
            return Manager.GetString("State_InitialValue_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyDescriptionDescription() {
            return Manager.GetString("State_PropertyDescription_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyDescriptionInitialStateValue() {
            return Manager.GetString("State_PropertyDescription_InitialStateValue", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyDescriptionName() {
            return Manager.GetString("State_PropertyDescription_Name", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyDescriptionPublic() {
            return Manager.GetString("State_PropertyDescription_Public", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyDescriptionUnitType() {
            return Manager.GetString("State_PropertyDescription_UnitType", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyDescriptionUnitTypePropertyyName() {
            return Manager.GetString("State_PropertyDescription_UnitTypePropertyyName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyNameDescription() {
            return Manager.GetString("State_PropertyName_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyNameInitialStateValue() {
            return Manager.GetString("State_PropertyName_InitialStateValue", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyNameName() {
            return Manager.GetString("State_PropertyName_Name", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyNamePublic() {
            return Manager.GetString("State_PropertyName_Public", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyNameUnitType() {
            return Manager.GetString("State_PropertyName_UnitType", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateName() {
            return Manager.GetString("StateName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateObservationLogExpressionPropertyDescriptionExpression() {
            return Manager.GetString("StateObservationLogExpression_PropertyDescription_Expression", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateObservationLogExpressionWarningContent() {
            return Manager.GetString("StateObservationLogExpressionWarningContent", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateObservationLogExpressionWarningHeading() {
            return Manager.GetString("StateObservationLogExpressionWarningHeading", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyClassName() {
            return Manager.GetString("StateProperty_ClassName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyLongDescription() {
            return Manager.GetString("StateProperty_LongDescription", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyReferenceTypeDescription() {
            return Manager.GetString("StateProperty_ReferenceTypeDescription", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyReferenceTypeName() {
            return Manager.GetString("StateProperty_ReferenceTypeName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StatePropertyShortDescription() {
            return Manager.GetString("StateProperty_ShortDescription", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticAverageDescription() {
            return Manager.GetString("StateStatistic_Average_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticCategoryDescription() {
            return Manager.GetString("StateStatistic_Category_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticCategoryDisplayName() {
            return Manager.GetString("StateStatistic_Category_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticConfidenceLevelDescription() {
            return Manager.GetString("StateStatistic_ConfidenceLevel_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticConfidenceLevelDisplayName() {
            return Manager.GetString("StateStatistic_ConfidenceLevel_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticDataItemDescription() {
            return Manager.GetString("StateStatistic_DataItem_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticDataItemDisplayName() {
            return Manager.GetString("StateStatistic_DataItem_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticDataSourceDescription() {
            return Manager.GetString("StateStatistic_DataSource_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticDataSourceDisplayName() {
            return Manager.GetString("StateStatistic_DataSource_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticDisplayCategoryDescription() {
            return Manager.GetString("StateStatistic_DisplayCategory_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticDisplayCategoryDisplayName() {
            return Manager.GetString("StateStatistic_DisplayCategory_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticHalfWidthDescription() {
            return Manager.GetString("StateStatistic_HalfWidth_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticLastRecordedValueDescription() {
            return Manager.GetString("StateStatistic_LastRecordedValue_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticLogObservationsDescription() {
            return Manager.GetString("StateStatistic_LogObservations_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticLogObservationsDisplayName() {
            return Manager.GetString("StateStatistic_LogObservations_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticMaximumDescription() {
            return Manager.GetString("StateStatistic_Maximum_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticMinimumDescription() {
            return Manager.GetString("StateStatistic_Minimum_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticStateVariableNameDescription() {
            return Manager.GetString("StateStatistic_StateVariableName_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticStateVariableNameDisplayName() {
            return Manager.GetString("StateStatistic_StateVariableName_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticStoppingConditionDescription() {
            return Manager.GetString("StateStatistic_StoppingCondition_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateStatisticStoppingConditionDisplayName() {
            return Manager.GetString("StateStatistic_StoppingCondition_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateTableName() {
            return Manager.GetString("StateTableName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StateTableNameDesc() {
            return Manager.GetString("StateTableNameDesc", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationBalkConditionOrProbabilityDescription() {
            return Manager.GetString("Station_BalkConditionOrProbability_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationBalkConditionOrProbabilityDisplayName() {
            return Manager.GetString("Station_BalkConditionOrProbability_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationBalkEnteringDecisionTypeDescription() {
            return Manager.GetString("Station_BalkEnteringDecisionType_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationBalkEnteringDecisionTypeDisplayName() {
            return Manager.GetString("Station_BalkEnteringDecisionType_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationCapacityAverageDescription() {
            return Manager.GetString("Station_Capacity_Average_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationCapacityDescription() {
            return Manager.GetString("Station_Capacity_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationCapacityInitialDescription() {
            return Manager.GetString("Station_Capacity_Initial_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationCapacityMaximumDescription() {
            return Manager.GetString("Station_Capacity_Maximum_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationCapacityMinimumDescription() {
            return Manager.GetString("Station_Capacity_Minimum_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationCapacityPreviousDescription() {
            return Manager.GetString("Station_Capacity_Previous_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationCapacityRemainingDescription() {
            return Manager.GetString("Station_Capacity_Remaining_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationCapacityChangedDescription() {
            return Manager.GetString("Station_CapacityChanged_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationContentsQueueDescription() {
            return Manager.GetString("Station_ContentsQueue_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationContentsRankingExpressionDescription() {
            return Manager.GetString("Station_ContentsRankingExpression_Description", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationContentsRankingExpressionDisplayName() {
            return Manager.GetString("Station_ContentsRankingExpression_DisplayName", resourceCulture);
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public static string StationContentsRankingRuleDescription() {
            return Manager.GetString("Station_ContentsRankingRule_Description", resourceCulture);
        }
    }
}
