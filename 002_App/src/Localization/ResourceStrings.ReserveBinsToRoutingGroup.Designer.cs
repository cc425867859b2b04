namespace Localization
{
    internal partial class ResourceStrings {

        public static string ReserveBins_RuleType_DisplayName {
            get {
                return Manager.GetString("ReserveBins_RuleType_DisplayName", resourceCulture);
            }
        }

        public static string ReserveBins_SavePhaseNumber_Description {
            get {
                return Manager.GetString("ReserveBins_SavePhaseNumber_Description", resourceCulture);
            }
        }

        public static string ReserveBins_SavePhaseNumber_DisplayName {
            get {
                return Manager.GetString("ReserveBins_SavePhaseNumber_DisplayName", resourceCulture);
            }
        }

        public static string ReserveBins_SaveStartingStorageAreaReference_Description {
            get {
                return Manager.GetString("ReserveBins_SaveStartingStorageAreaReference_Description", resourceCulture);
            }
        }

        public static string ReserveBins_SaveStartingStorageAreaReference_DisplayName {
            get {
                return Manager.GetString("ReserveBins_SaveStartingStorageAreaReference_DisplayName", resourceCulture);
            }
        }

        public static string ReserveBins_SaveStockReservationReference_Description {
            get {
                return Manager.GetString("ReserveBins_SaveStockReservationReference_Description", resourceCulture);
            }
        }

        public static string ReserveBins_SaveStockReservationReference_DisplayName {
            get {
                return Manager.GetString("ReserveBins_SaveStockReservationReference_DisplayName", resourceCulture);
            }
        }

        public static string ReserveBins_SelectionCondition_Description {
            get {
                return Manager.GetString("ReserveBins_SelectionCondition_Description", resourceCulture);
            }
        }

        public static string ReserveBins_SelectionCondition_DisplayName {
            get {
                return Manager.GetString("ReserveBins_SelectionCondition_DisplayName", resourceCulture);
            }
        }

        public static string ReserveBins_SelectionRules_Description {
            get {
                return Manager.GetString("ReserveBins_SelectionRules_Description", resourceCulture);
            }
        }

        public static string ReserveBins_SelectionRules_DisplayName {
            get {
                return Manager.GetString("ReserveBins_SelectionRules_DisplayName", resourceCulture);
            }
        }

        public static string ReserveBins_SkipSelectionRuleCondition_Description {
            get {
                return Manager.GetString("ReserveBins_SkipSelectionRuleCondition_Description", resourceCulture);
            }
        }

        public static string ReserveBins_SkipSelectionRuleCondition_DisplayName {
            get {
                return Manager.GetString("ReserveBins_SkipSelectionRuleCondition_DisplayName", resourceCulture);
            }
        }

        public static string ReserveBins_SortOrder_Description {
            get {
                return Manager.GetString("ReserveBins_SortOrder_Description", resourceCulture);
            }
        }

        public static string ReserveBins_SortOrder_DisplayName {
            get {
                return Manager.GetString("ReserveBins_SortOrder_DisplayName", resourceCulture);
            }
        }

        public static string ReserveBins_SortValueExpression_Description {
            get {
                return Manager.GetString("ReserveBins_SortValueExpression_Description", resourceCulture);
            }
        }

        public static string ReserveBins_SortValueExpression_DisplayName {
            get {
                return Manager.GetString("ReserveBins_SortValueExpression_DisplayName", resourceCulture);
            }
        }

        public static string ReserveBins_StartingStorageAreaName_Description {
            get {
                return Manager.GetString("ReserveBins_StartingStorageAreaName_Description", resourceCulture);
            }
        }

        public static string ReserveBins_StartingStorageAreaName_DisplayName {
            get {
                return Manager.GetString("ReserveBins_StartingStorageAreaName_DisplayName", resourceCulture);
            }
        }

        public static string ReserveBins_StockRequirementCondition_Description {
            get {
                return Manager.GetString("ReserveBins_StockRequirementCondition_Description", resourceCulture);
            }
        }

        public static string ReserveBins_StockRequirementCondition_DisplayName {
            get {
                return Manager.GetString("ReserveBins_StockRequirementCondition_DisplayName", resourceCulture);
            }
        }

        public static string ReserveBins_SubRuleType_Description {
            get {
                return Manager.GetString("ReserveBins_SubRuleType_Description", resourceCulture);
            }
        }

        public static string ReserveBins_SubRuleType_DisplayName {
            get {
                return Manager.GetString("ReserveBins_SubRuleType_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_EntityObject_Description {
            get {
                return Manager.GetString("ReserveStock_EntityObject_Description", resourceCulture);
            }
        }

        public static string ReserveStock_EntityObject_DisplayName {
            get {
                return Manager.GetString("ReserveStock_EntityObject_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_EntityType_Description {
            get {
                return Manager.GetString("ReserveStock_EntityType_Description", resourceCulture);
            }
        }

        public static string ReserveStock_EntityType_DisplayName {
            get {
                return Manager.GetString("ReserveStock_EntityType_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_MaximumStockReservationQuantity_Description {
            get {
                return Manager.GetString("ReserveStock_MaximumStockReservationQuantity_Description", resourceCulture);
            }
        }

        public static string ReserveStock_MaximumStockReservationQuantity_DisplayName {
            get {
                return Manager.GetString("ReserveStock_MaximumStockReservationQuantity_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_MinimumStockReservationQuantity_Description {
            get {
                return Manager.GetString("ReserveStock_MinimumStockReservationQuantity_Description", resourceCulture);
            }
        }

        public static string ReserveStock_MinimumStockReservationQuantity_DisplayName {
            get {
                return Manager.GetString("ReserveStock_MinimumStockReservationQuantity_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_ParentStorageAreaCondition_Description {
            get {
                return Manager.GetString("ReserveStock_ParentStorageAreaCondition_Description", resourceCulture);
            }
        }

        public static string ReserveStock_ParentStorageAreaCondition_DisplayName {
            get {
                return Manager.GetString("ReserveStock_ParentStorageAreaCondition_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_PhaseNumber_Description {
            get {
                return Manager.GetString("ReserveStock_PhaseNumber_Description", resourceCulture);
            }
        }

        public static string ReserveStock_PhaseNumber_DisplayName {
            get {
                return Manager.GetString("ReserveStock_PhaseNumber_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_RuleType_Description {
            get {
                return Manager.GetString("ReserveStock_RuleType_Description", resourceCulture);
            }
        }

        public static string ReserveStock_RuleType_DisplayName {
            get {
                return Manager.GetString("ReserveStock_RuleType_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_SavePhaseNumber_Description {
            get {
                return Manager.GetString("ReserveStock_SavePhaseNumber_Description", resourceCulture);
            }
        }

        public static string ReserveStock_SavePhaseNumber_DisplayName {
            get {
                return Manager.GetString("ReserveStock_SavePhaseNumber_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_SaveStartingStorageAreaReference_Description {
            get {
                return Manager.GetString("ReserveStock_SaveStartingStorageAreaReference_Description", resourceCulture);
            }
        }

        public static string ReserveStock_SaveStartingStorageAreaReference_DisplayName {
            get {
                return Manager.GetString("ReserveStock_SaveStartingStorageAreaReference_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_SaveStockReservationReference_Description {
            get {
                return Manager.GetString("ReserveStock_SaveStockReservationReference_Description", resourceCulture);
            }
        }

        public static string ReserveStock_SaveStockReservationReference_DisplayName {
            get {
                return Manager.GetString("ReserveStock_SaveStockReservationReference_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_SelectionCondition_Description {
            get {
                return Manager.GetString("ReserveStock_SelectionCondition_Description", resourceCulture);
            }
        }

        public static string ReserveStock_SelectionCondition_DisplayName {
            get {
                return Manager.GetString("ReserveStock_SelectionCondition_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_SelectionRules_Description {
            get {
                return Manager.GetString("ReserveStock_SelectionRules_Description", resourceCulture);
            }
        }

        public static string ReserveStock_SelectionRules_DisplayName {
            get {
                return Manager.GetString("ReserveStock_SelectionRules_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_SkipSelectionRuleCondition_Description {
            get {
                return Manager.GetString("ReserveStock_SkipSelectionRuleCondition_Description", resourceCulture);
            }
        }

        public static string ReserveStock_SkipSelectionRuleCondition_DisplayName {
            get {
                return Manager.GetString("ReserveStock_SkipSelectionRuleCondition_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_SortOrder_Description {
            get {
                return Manager.GetString("ReserveStock_SortOrder_Description", resourceCulture);
            }
        }

        public static string ReserveStock_SortOrder_DisplayName {
            get {
                return Manager.GetString("ReserveStock_SortOrder_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_SortValueExpression_Description {
            get {
                return Manager.GetString("ReserveStock_SortValueExpression_Description", resourceCulture);
            }
        }

        public static string ReserveStock_SortValueExpression_DisplayName {
            get {
                return Manager.GetString("ReserveStock_SortValueExpression_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_StartingStorageAreaName_Description {
            get {
                return Manager.GetString("ReserveStock_StartingStorageAreaName_Description", resourceCulture);
            }
        }

        public static string ReserveStock_StartingStorageAreaName_DisplayName {
            get {
                return Manager.GetString("ReserveStock_StartingStorageAreaName_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_StockRequirementCondition_Description {
            get {
                return Manager.GetString("ReserveStock_StockRequirementCondition_Description", resourceCulture);
            }
        }

        public static string ReserveStock_StockRequirementCondition_DisplayName {
            get {
                return Manager.GetString("ReserveStock_StockRequirementCondition_DisplayName", resourceCulture);
            }
        }

        public static string ReserveStock_SubRuleType_Description {
            get {
                return Manager.GetString("ReserveStock_SubRuleType_Description", resourceCulture);
            }
        }

        public static string ReserveStock_SubRuleType_DisplayName {
            get {
                return Manager.GetString("ReserveStock_SubRuleType_DisplayName", resourceCulture);
            }
        }

        public static string ResourceCapacityLogExpression_PropertyDescription_Expression {
            get {
                return Manager.GetString("ResourceCapacityLogExpression_PropertyDescription_Expression", resourceCulture);
            }
        }

        public static string ResourceCapacityLogExpressionWarningContent {
            get {
                return Manager.GetString("ResourceCapacityLogExpressionWarningContent", resourceCulture);
            }
        }

        public static string ResourceCapacityLogExpressionWarningHeading {
            get {
                return Manager.GetString("ResourceCapacityLogExpressionWarningHeading", resourceCulture);
            }
        }

        public static string ResourceInfoLogExpression_PropertyDescription_Expression {
            get {
                return Manager.GetString("ResourceInfoLogExpression_PropertyDescription_Expression", resourceCulture);
            }
        }

        public static string ResourceInfoLogExpressionWarningContent {
            get {
                return Manager.GetString("ResourceInfoLogExpressionWarningContent", resourceCulture);
            }
        }

        public static string ResourceInfoLogExpressionWarningHeading {
            get {
                return Manager.GetString("ResourceInfoLogExpressionWarningHeading", resourceCulture);
            }
        }

        public static string ResourceObjectProp {
            get {
                return Manager.GetString("ResourceObjectProp", resourceCulture);
            }
        }

        public static string ResourceObjectPropDescription {
            get {
                return Manager.GetString("ResourceObjectPropDescription", resourceCulture);
            }
        }

        public static string ResourcePlanGenerationComplete {
            get {
                return Manager.GetString("ResourcePlanGenerationComplete", resourceCulture);
            }
        }

        public static string ResourcePlanGenerationInterrupted {
            get {
                return Manager.GetString("ResourcePlanGenerationInterrupted", resourceCulture);
            }
        }

        public static string ResourceStateLogExpression_PropertyDescription_Expression {
            get {
                return Manager.GetString("ResourceStateLogExpression_PropertyDescription_Expression", resourceCulture);
            }
        }

        public static string ResourceStateLogExpressionWarningContent {
            get {
                return Manager.GetString("ResourceStateLogExpressionWarningContent", resourceCulture);
            }
        }

        public static string ResourceStateLogExpressionWarningHeading {
            get {
                return Manager.GetString("ResourceStateLogExpressionWarningHeading", resourceCulture);
            }
        }

        public static string ResourceUsageLogExpression_PropertyDescription_Expression {
            get {
                return Manager.GetString("ResourceUsageLogExpression_PropertyDescription_Expression", resourceCulture);
            }
        }

        public static string ResourceUsageLogExpressionWarningContent {
            get {
                return Manager.GetString("ResourceUsageLogExpressionWarningContent", resourceCulture);
            }
        }

        public static string ResourceUsageLogExpressionWarningHeading {
            get {
                return Manager.GetString("ResourceUsageLogExpressionWarningHeading", resourceCulture);
            }
        }

        public static string ResourceUsageRecord_ClassDescription {
            get {
                return Manager.GetString("ResourceUsageRecord_ClassDescription", resourceCulture);
            }
        }

        public static string ResourceUsageRecord_ClassName {
            get {
                return Manager.GetString("ResourceUsageRecord_ClassName", resourceCulture);
            }
        }

        public static string ResourceUsageRecord_InstanceNameFormat {
            get {
                return Manager.GetString("ResourceUsageRecord_InstanceNameFormat", resourceCulture);
            }
        }

        public static string ResultDataItem_NumberTargetResultStatus {
            get {
                return Manager.GetString("ResultDataItem_NumberTargetResultStatus", resourceCulture);
            }
        }

        public static string Resume_BatchLogicName_Description {
            get {
                return Manager.GetString("Resume_BatchLogicName_Description", resourceCulture);
            }
        }

        public static string Resume_BatchLogicName_DisplayName {
            get {
                return Manager.GetString("Resume_BatchLogicName_DisplayName", resourceCulture);
            }
        }

        public static string Resume_FlowRegulatorName_Description {
            get {
                return Manager.GetString("Resume_FlowRegulatorName_Description", resourceCulture);
            }
        }

        public static string Resume_FlowRegulatorName_DisplayName {
            get {
                return Manager.GetString("Resume_FlowRegulatorName_DisplayName", resourceCulture);
            }
        }

        public static string Resume_Object_Description {
            get {
                return Manager.GetString("Resume_Object_Description", resourceCulture);
            }
        }

        public static string Resume_Object_DisplayName {
            get {
                return Manager.GetString("Resume_Object_DisplayName", resourceCulture);
            }
        }

        public static string Resume_ObjectType_Description {
            get {
                return Manager.GetString("Resume_ObjectType_Description", resourceCulture);
            }
        }

        public static string Resume_ObjectType_DisplayName {
            get {
                return Manager.GetString("Resume_ObjectType_DisplayName", resourceCulture);
            }
        }

        public static string Resume_ProcessName_Description {
            get {
                return Manager.GetString("Resume_ProcessName_Description", resourceCulture);
            }
        }

        public static string Resume_ProcessName_DisplayName {
            get {
                return Manager.GetString("Resume_ProcessName_DisplayName", resourceCulture);
            }
        }

        public static string Resume_ResumeActions_Description {
            get {
                return Manager.GetString("Resume_ResumeActions_Description", resourceCulture);
            }
        }

        public static string Resume_ResumeActions_DisplayName {
            get {
                return Manager.GetString("Resume_ResumeActions_DisplayName", resourceCulture);
            }
        }

        public static string Resume_ResumeType_Description {
            get {
                return Manager.GetString("Resume_ResumeType_Description", resourceCulture);
            }
        }

        public static string Resume_ResumeType_DisplayName {
            get {
                return Manager.GetString("Resume_ResumeType_DisplayName", resourceCulture);
            }
        }

        public static string Resume_SkipResumeCondition_Description {
            get {
                return Manager.GetString("Resume_SkipResumeCondition_Description", resourceCulture);
            }
        }

        public static string Resume_SkipResumeCondition_DisplayName {
            get {
                return Manager.GetString("Resume_SkipResumeCondition_DisplayName", resourceCulture);
            }
        }

        public static string Resume_TokenMatchCondition_Description {
            get {
                return Manager.GetString("Resume_TokenMatchCondition_Description", resourceCulture);
            }
        }

        public static string Resume_TokenMatchCondition_DisplayName {
            get {
                return Manager.GetString("Resume_TokenMatchCondition_DisplayName", resourceCulture);
            }
        }

        public static string Ride_ReservationMethod_Description {
            get {
                return Manager.GetString("Ride_ReservationMethod_Description", resourceCulture);
            }
        }

        public static string Ride_ReservationMethod_DisplayName {
            get {
                return Manager.GetString("Ride_ReservationMethod_DisplayName", resourceCulture);
            }
        }

        public static string Ride_SelectionCondition_Description {
            get {
                return Manager.GetString("Ride_SelectionCondition_Description", resourceCulture);
            }
        }

        public static string Ride_SelectionCondition_DisplayName {
            get {
                return Manager.GetString("Ride_SelectionCondition_DisplayName", resourceCulture);
            }
        }

        public static string Ride_SelectionGoal_Description {
            get {
                return Manager.GetString("Ride_SelectionGoal_Description", resourceCulture);
            }
        }

        public static string Ride_SelectionGoal_DisplayName {
            get {
                return Manager.GetString("Ride_SelectionGoal_DisplayName", resourceCulture);
            }
        }

        public static string Ride_SelectionValueExpression_Description {
            get {
                return Manager.GetString("Ride_SelectionValueExpression_Description", resourceCulture);
            }
        }

        public static string Ride_SelectionValueExpression_DisplayName {
            get {
                return Manager.GetString("Ride_SelectionValueExpression_DisplayName", resourceCulture);
            }
        }

        public static string Ride_TokenWaitAction_Description {
            get {
                return Manager.GetString("Ride_TokenWaitAction_Description", resourceCulture);
            }
        }

        public static string Ride_TokenWaitAction_DisplayName {
            get {
                return Manager.GetString("Ride_TokenWaitAction_DisplayName", resourceCulture);
            }
        }

        public static string Ride_TransporterListName_Description {
            get {
                return Manager.GetString("Ride_TransporterListName_Description", resourceCulture);
            }
        }

        public static string Ride_TransporterListName_DisplayName {
            get {
                return Manager.GetString("Ride_TransporterListName_DisplayName", resourceCulture);
            }
        }

        public static string Ride_TransporterName_Description {
            get {
                return Manager.GetString("Ride_TransporterName_Description", resourceCulture);
            }
        }

        public static string Ride_TransporterName_DisplayName {
            get {
                return Manager.GetString("Ride_TransporterName_DisplayName", resourceCulture);
            }
        }

        public static string Ride_TransporterType_Description {
            get {
                return Manager.GetString("Ride_TransporterType_Description", resourceCulture);
            }
        }

        public static string Ride_TransporterType_DisplayName {
            get {
                return Manager.GetString("Ride_TransporterType_DisplayName", resourceCulture);
            }
        }

        public static string RiskAnalysisResultsOutOfDate {
            get {
                return Manager.GetString("RiskAnalysisResultsOutOfDate", resourceCulture);
            }
        }

        public static string RiskAnalysisRunEndedAdditionalFailuresMessage {
            get {
                return Manager.GetString("RiskAnalysisRunEndedAdditionalFailuresMessage", resourceCulture);
            }
        }

        public static string RiskAnalysisRunEndedMessage {
            get {
                return Manager.GetString("RiskAnalysisRunEndedMessage", resourceCulture);
            }
        }

        public static string RiskAnalysisRunStarted {
            get {
                return Manager.GetString("RiskAnalysisRunStarted", resourceCulture);
            }
        }

        public static string Route_BlockedDestinationRule_Description {
            get {
                return Manager.GetString("Route_BlockedDestinationRule_Description", resourceCulture);
            }
        }

        public static string Route_BlockedDestinationRule_DisplayName {
            get {
                return Manager.GetString("Route_BlockedDestinationRule_DisplayName", resourceCulture);
            }
        }

        public static string Route_ConstraintLogicName_Description {
            get {
                return Manager.GetString("Route_ConstraintLogicName_Description", resourceCulture);
            }
        }

        public static string Route_ConstraintLogicName_DisplayName {
            get {
                return Manager.GetString("Route_ConstraintLogicName_DisplayName", resourceCulture);
            }
        }

        public static string Route_EntityObject_Description {
            get {
                return Manager.GetString("Route_EntityObject_Description", resourceCulture);
            }
        }

        public static string Route_EntityObject_DisplayName {
            get {
                return Manager.GetString("Route_EntityObject_DisplayName", resourceCulture);
            }
        }

        public static string Route_EntityType_Description {
            get {
                return Manager.GetString("Route_EntityType_Description", resourceCulture);
            }
        }

        public static string Route_EntityType_DisplayName {
            get {
                return Manager.GetString("Route_EntityType_DisplayName", resourceCulture);
            }
        }

        public static string Route_RandomNumberStream_Description {
            get {
                return Manager.GetString("Route_RandomNumberStream_Description", resourceCulture);
            }
        }

        public static string Route_RandomNumberStream_DisplayName {
            get {
                return Manager.GetString("Route_RandomNumberStream_DisplayName", resourceCulture);
            }
        }

        public static string Route_RequiredMaterialConsumptionType_Description {
            get {
                return Manager.GetString("Route_RequiredMaterialConsumptionType_Description", resourceCulture);
            }
        }

        public static string Route_RequiredMaterialConsumptionType_DisplayName {
            get {
                return Manager.GetString("Route_RequiredMaterialConsumptionType_DisplayName", resourceCulture);
            }
        }

        public static string Route_RequiredMaterialInventorySiteType_Description {
            get {
                return Manager.GetString("Route_RequiredMaterialInventorySiteType_Description", resourceCulture);
            }
        }

        public static string Route_RequiredMaterialInventorySiteType_DisplayName {
            get {
                return Manager.GetString("Route_RequiredMaterialInventorySiteType_DisplayName", resourceCulture);
            }
        }

        public static string Route_RequiredMaterialLotID_Description {
            get {
                return Manager.GetString("Route_RequiredMaterialLotID_Description", resourceCulture);
            }
        }

        public static string Route_RequiredMaterialLotID_DisplayName {
            get {
                return Manager.GetString("Route_RequiredMaterialLotID_DisplayName", resourceCulture);
            }
        }

        public static string Route_RequiredMaterialName_Description {
            get {
                return Manager.GetString("Route_RequiredMaterialName_Description", resourceCulture);
            }
        }

        public static string Route_RequiredMaterialName_DisplayName {
            get {
                return Manager.GetString("Route_RequiredMaterialName_DisplayName", resourceCulture);
            }
        }

        public static string Route_RequiredMaterialQuantity_Description {
            get {
                return Manager.GetString("Route_RequiredMaterialQuantity_Description", resourceCulture);
            }
        }

        public static string Route_RequiredMaterialQuantity_DisplayName {
            get {
                return Manager.GetString("Route_RequiredMaterialQuantity_DisplayName", resourceCulture);
            }
        }

        public static string Route_RequiredMaterials_Description {
            get {
                return Manager.GetString("Route_RequiredMaterials_Description", resourceCulture);
            }
        }

        public static string Route_RequiredMaterials_DisplayName {
            get {
                return Manager.GetString("Route_RequiredMaterials_DisplayName", resourceCulture);
            }
        }

        public static string Route_RequiredMaterialSiteObjectName_Description {
            get {
                return Manager.GetString("Route_RequiredMaterialSiteObjectName_Description", resourceCulture);
            }
        }

        public static string Route_RequiredMaterialSiteObjectName_DisplayName {
            get {
                return Manager.GetString("Route_RequiredMaterialSiteObjectName_DisplayName", resourceCulture);
            }
        }

        public static string Route_RouteConstraintLogic_Description {
            get {
                return Manager.GetString("Route_RouteConstraintLogic_Description", resourceCulture);
            }
        }

        public static string Route_RouteConstraintLogic_DisplayName {
            get {
                return Manager.GetString("Route_RouteConstraintLogic_DisplayName", resourceCulture);
            }
        }

        public static string Route_RoutingGroupName_Description {
            get {
                return Manager.GetString("Route_RoutingGroupName_Description", resourceCulture);
            }
        }

        public static string Route_RoutingGroupName_DisplayName {
            get {
                return Manager.GetString("Route_RoutingGroupName_DisplayName", resourceCulture);
            }
        }

        public static string Route_SelectionCondition_Description {
            get {
                return Manager.GetString("Route_SelectionCondition_Description", resourceCulture);
            }
        }

        public static string Route_SelectionCondition_DisplayName {
            get {
                return Manager.GetString("Route_SelectionCondition_DisplayName", resourceCulture);
            }
        }

        public static string Route_SelectionGoal_Description {
            get {
                return Manager.GetString("Route_SelectionGoal_Description", resourceCulture);
            }
        }

        public static string Route_SelectionGoal_DisplayName {
            get {
                return Manager.GetString("Route_SelectionGoal_DisplayName", resourceCulture);
            }
        }

        public static string Route_SelectionValueExpression_Description {
            get {
                return Manager.GetString("Route_SelectionValueExpression_Description", resourceCulture);
            }
        }

        public static string Route_SelectionValueExpression_DisplayName {
            get {
                return Manager.GetString("Route_SelectionValueExpression_DisplayName", resourceCulture);
            }
        }

        public static string Route_SourceNode_Description {
            get {
                return Manager.GetString("Route_SourceNode_Description", resourceCulture);
            }
        }

        public static string Route_SourceNode_DisplayName {
            get {
                return Manager.GetString("Route_SourceNode_DisplayName", resourceCulture);
            }
        }

        public static string RoutingGroup_AssigningDestination_Event_Description {
            get {
                return Manager.GetString("RoutingGroup_AssigningDestination_Event_Description", resourceCulture);
            }
        }

        public static string RoutingGroup_DestinationBlockedCondition_Description {
            get {
                return Manager.GetString("RoutingGroup_DestinationBlockedCondition_Description", resourceCulture);
            }
        }

        public static string RoutingGroup_DestinationBlockedCondition_DisplayName {
            get {
                return Manager.GetString("RoutingGroup_DestinationBlockedCondition_DisplayName", resourceCulture);
            }
        }

        public static string RoutingGroup_DestinationNodeListName_Description {
            get {
                return Manager.GetString("RoutingGroup_DestinationNodeListName_Description", resourceCulture);
            }
        }

        public static string RoutingGroup_DestinationNodeListName_DisplayName {
            get {
                return Manager.GetString("RoutingGroup_DestinationNodeListName_DisplayName", resourceCulture);
            }
        }

        public static string RoutingGroup_EvaluateRouteRequestsTriggerCondition_Description {
            get {
                return Manager.GetString("RoutingGroup_EvaluateRouteRequestsTriggerCondition_Description", resourceCulture);
            }
        }

        public static string RoutingGroup_EvaluateRouteRequestsTriggerCondition_DisplayName {
            get {
                return Manager.GetString("RoutingGroup_EvaluateRouteRequestsTriggerCondition_DisplayName", resourceCulture);
            }
        }

        public static string RoutingGroup_EvaluateRouteRequestsTriggeringEventName_Description {
            get {
                return Manager.GetString("RoutingGroup_EvaluateRouteRequestsTriggeringEventName_Description", resourceCulture);
            }
        }

        public static string RoutingGroup_EvaluateRouteRequestsTriggeringEventName_DisplayName {
            get {
                return Manager.GetString("RoutingGroup_EvaluateRouteRequestsTriggeringEventName_DisplayName", resourceCulture);
            }
        }

        public static string RoutingGroup_EvaluateRouteRequestsTriggers_Description {
            get {
                return Manager.GetString("RoutingGroup_EvaluateRouteRequestsTriggers_Description", resourceCulture);
            }
        }

        public static string RoutingGroup_EvaluateRouteRequestsTriggers_DisplayName {
            get {
                return Manager.GetString("RoutingGroup_EvaluateRouteRequestsTriggers_DisplayName", resourceCulture);
            }
        }

        public static string RoutingGroup_OnAssignedDestinationProcess_Description {
            get {
                return Manager.GetString("RoutingGroup_OnAssignedDestinationProcess_Description", resourceCulture);
            }
        }

        public static string RoutingGroup_OnAssignedDestinationProcess_DisplayName {
            get {
                return Manager.GetString("RoutingGroup_OnAssignedDestinationProcess_DisplayName", resourceCulture);
            }
        }

        public static string RoutingGroup_OnConfirmingDestinationAssignmentProcess_Description {
            get {
                return Manager.GetString("RoutingGroup_OnConfirmingDestinationAssignmentProcess_Description", resourceCulture);
            }
        }

        public static string RoutingGroup_OnConfirmingDestinationAssignmentProcess_DisplayName {
            get {
                return Manager.GetString("RoutingGroup_OnConfirmingDestinationAssignmentProcess_DisplayName", resourceCulture);
            }
        }

        public static string RoutingGroup_OnEvaluatingRouteRequestProcess_Description {
            get {
                return Manager.GetString("RoutingGroup_OnEvaluatingRouteRequestProcess_Description", resourceCulture);
            }
        }

        public static string RoutingGroup_OnEvaluatingRouteRequestProcess_DisplayName {
            get {
                return Manager.GetString("RoutingGroup_OnEvaluatingRouteRequestProcess_DisplayName", resourceCulture);
            }
        }

        public static string RoutingGroup_OnStartingRouteRequestQueueSearchProcess_Description {
            get {
                return Manager.GetString("RoutingGroup_OnStartingRouteRequestQueueSearchProcess_Description", resourceCulture);
            }
        }

        public static string RoutingGroup_OnStartingRouteRequestQueueSearchProcess_DisplayName {
            get {
                return Manager.GetString("RoutingGroup_OnStartingRouteRequestQueueSearchProcess_DisplayName", resourceCulture);
            }
        }

        public static string RoutingGroup_RouteRequestDynamicSelectionRule_Description {
            get {
                return Manager.GetString("RoutingGroup_RouteRequestDynamicSelectionRule_Description", resourceCulture);
            }
        }

        public static string RoutingGroup_RouteRequestDynamicSelectionRule_DisplayName {
            get {
                return Manager.GetString("RoutingGroup_RouteRequestDynamicSelectionRule_DisplayName", resourceCulture);
            }
        }

        public static string RoutingGroup_RouteRequestQueue_Description {
            get {
                return Manager.GetString("RoutingGroup_RouteRequestQueue_Description", resourceCulture);
            }
        }

        public static string RoutingGroup_RouteRequestRankingExpression_Description {
            get {
                return Manager.GetString("RoutingGroup_RouteRequestRankingExpression_Description", resourceCulture);
            }
        }

        public static string RoutingGroup_RouteRequestRankingExpression_DisplayName {
            get {
                return Manager.GetString("RoutingGroup_RouteRequestRankingExpression_DisplayName", resourceCulture);
            }
        }

        public static string RoutingGroup_RouteRequestRankingRule_Description {
            get {
                return Manager.GetString("RoutingGroup_RouteRequestRankingRule_Description", resourceCulture);
            }
        }

        public static string RoutingGroup_RouteRequestRankingRule_DisplayName {
            get {
                return Manager.GetString("RoutingGroup_RouteRequestRankingRule_DisplayName", resourceCulture);
            }
        }

        public static string RowProperty {
            get {
                return Manager.GetString("RowProperty", resourceCulture);
            }
        }

        public static string RowPropertyDesc {
            get {
                return Manager.GetString("RowPropertyDesc", resourceCulture);
            }
        }

        public static string Rows {
            get {
                return Manager.GetString("Rows", resourceCulture);
            }
        }

        public static string RPSEdition {
            get {
                return Manager.GetString("RPSEdition", resourceCulture);
            }
        }

        public static string RPSEditionShort {
            get {
                return Manager.GetString("RPSEditionShort", resourceCulture);
            }
        }

        public static string RPSRuntimeEdition {
            get {
                return Manager.GetString("RPSRuntimeEdition", resourceCulture);
            }
        }

        public static string RPSRuntimeEditionShort {
            get {
                return Manager.GetString("RPSRuntimeEditionShort", resourceCulture);
            }
        }

        public static string RPSRuntimeVersionFailOpen {
            get {
                return Manager.GetString("RPSRuntimeVersionFailOpen", resourceCulture);
            }
        }
    }
}
