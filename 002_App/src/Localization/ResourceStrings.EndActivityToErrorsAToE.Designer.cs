namespace Localization
{
    internal partial class ResourceStrings
    {

        public static string EndActivityNextBatchExitDisplayName()
        {
            return Manager.GetString("EndActivity_NextBatchExit_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EndOperationBadExitDescription()
        {
            return Manager.GetString("EndOperation_BadExit_Description", ResourceStrings.resourceCulture);
        }

        public static string EndOperationBadExitDisplayName()
        {
            return Manager.GetString("EndOperation_BadExit_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EndOperationGoodExitDescription()
        {
            return Manager.GetString("EndOperation_GoodExit_Description", ResourceStrings.resourceCulture);
        }

        public static string EndOperationGoodExitDisplayName()
        {
            return Manager.GetString("EndOperation_GoodExit_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EndTransferEntityObjectDescription()
        {
            return Manager.GetString("EndTransfer_EntityObject_Description", ResourceStrings.resourceCulture);
        }

        public static string EndTransferEntityObjectDisplayName()
        {
            return Manager.GetString("EndTransfer_EntityObject_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EndTransferEntityTypeDescription()
        {
            return Manager.GetString("EndTransfer_EntityType_Description", ResourceStrings.resourceCulture);
        }

        public static string EndTransferEntityTypeDisplayName()
        {
            return Manager.GetString("EndTransfer_EntityType_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EngageMinimumCellsBeforeEngagingDescription()
        {
            return Manager.GetString("Engage_MinimumCellsBeforeEngaging_Description", ResourceStrings.resourceCulture);
        }

        public static string EngageMinimumCellsBeforeEngagingDisplayName()
        {
            return Manager.GetString("Engage_MinimumCellsBeforeEngaging_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EnterpriseEdition()
        {
            return Manager.GetString("EnterpriseEdition", ResourceStrings.resourceCulture);
        }

        public static string EnterpriseEditionShort()
        {
            return Manager.GetString("EnterpriseEditionShort", ResourceStrings.resourceCulture);
        }

        public static string EntityBatchMembersDescription()
        {
            return Manager.GetString("Entity_BatchMembers_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityBatchParentDescription()
        {
            return Manager.GetString("Entity_BatchParent_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityCanTransferInAndOutOfObjectsDescription()
        {
            return Manager.GetString("Entity_CanTransferInAndOutOfObjects_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityCanTransferInAndOutOfObjectsDisplayName()
        {
            return Manager.GetString("Entity_CanTransferInAndOutOfObjects_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EntityCellRangeDescription()
        {
            return Manager.GetString("Entity_CellRange_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityCurrentConnectorLinkDescription()
        {
            return Manager.GetString("Entity_CurrentConnectorLink_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityCurrentLinkDescription()
        {
            return Manager.GetString("Entity_CurrentLink_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityCurrentNetworkDescription()
        {
            return Manager.GetString("Entity_CurrentNetwork_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityCurrentNodeDescription()
        {
            return Manager.GetString("Entity_CurrentNode_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityCurrentRoutingGroupDescription()
        {
            return Manager.GetString("Entity_CurrentRoutingGroup_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityCurrentStationDescription()
        {
            return Manager.GetString("Entity_CurrentStation_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityCurrentTransporterDescription()
        {
            return Manager.GetString("Entity_CurrentTransporter_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityCurrentTravelModeDescription()
        {
            return Manager.GetString("Entity_CurrentTravelMode_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityDescription()
        {
            return Manager.GetString("Entity_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityDestinationNodeDescription()
        {
            return Manager.GetString("Entity_DestinationNode_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityDueDateExpressionDescription()
        {
            return Manager.GetString("Entity_DueDateExpression_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityDueDateExpressionDisplayName()
        {
            return Manager.GetString("Entity_DueDateExpression_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EntityEngagedEventDescription()
        {
            return Manager.GetString("Entity_EngagedEvent_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityEntityTypeDescription()
        {
            return Manager.GetString("Entity_EntityType_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityCurrentSizeIndexStateDescription()
        {
            return Manager.GetString("Entity_CurrentSizeIndexState_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityCustomStateDescription()
        {
            return Manager.GetString("Entity_CustomState_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityFreeSpaceSteeringAvoidCollisionsDescription()
        {
            return Manager.GetString("Entity_FreeSpaceSteeringAvoidCollisions_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityFreeSpaceSteeringAvoidCollisionsDisplayName()
        {
            return Manager.GetString("Entity_FreeSpaceSteeringAvoidCollisions_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EntityFreeSpaceSteeringBehaviorDescription()
        {
            return Manager.GetString("Entity_FreeSpaceSteeringBehavior_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityFreeSpaceSteeringBehaviorDisplayName()
        {
            return Manager.GetString("Entity_FreeSpaceSteeringBehavior_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EntityFreeSpaceSteeringUpdateIntervalDescription()
        {
            return Manager.GetString("Entity_FreeSpaceSteeringUpdateInterval_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityFreeSpaceSteeringUpdateIntervalDisplayName()
        {
            return Manager.GetString("Entity_FreeSpaceSteeringUpdateInterval_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EntityGanttVisibilityExpressionDescription()
        {
            return Manager.GetString("Entity_GanttVisibilityExpression_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityGanttVisibilityExpressionDisplayName()
        {
            return Manager.GetString("Entity_GanttVisibilityExpression_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EntityInitialNetworkDescription()
        {
            return Manager.GetString("Entity_InitialNetwork_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityInitialNetworkDisplayName()
        {
            return Manager.GetString("Entity_InitialNetwork_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EntityInitialPriorityDescription()
        {
            return Manager.GetString("Entity_InitialPriority_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityInitialPriorityDisplayName()
        {
            return Manager.GetString("Entity_InitialPriority_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EntityInitialSequenceDescription()
        {
            return Manager.GetString("Entity_InitialSequence_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityInitialSequenceDisplayName()
        {
            return Manager.GetString("Entity_InitialSequence_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EntityInitialTravelModeDescription()
        {
            return Manager.GetString("Entity_InitialTravelMode_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityInitialTravelModeDisplayName()
        {
            return Manager.GetString("Entity_InitialTravelMode_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EntityIsBatchMemberDescription()
        {
            return Manager.GetString("Entity_IsBatchMember_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityIsParkedDescription()
        {
            return Manager.GetString("Entity_IsParked_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityIsRidingDescription()
        {
            return Manager.GetString("Entity_IsRiding_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityIsTravelingInReverseDescription()
        {
            return Manager.GetString("Entity_IsTravelingInReverse_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityLastLinkUsedDescription()
        {
            return Manager.GetString("Entity_LastLinkUsed_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityLastStationBalkedEnteringDescription()
        {
            return Manager.GetString("Entity_LastStationBalkedEntering_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityLastStationRenegedDescription()
        {
            return Manager.GetString("Entity_LastStationReneged_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityNetworkDistanceToDescription()
        {
            return Manager.GetString("Entity_NetworkDistanceTo_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityNetworkDistanceToNextEntityAheadOnLinkDescription()
        {
            return Manager.GetString("Entity_NetworkDistanceTo_NextEntityAheadOnLink_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityNetworkDistanceToNextEntityBehindOnLinkDescription()
        {
            return Manager.GetString("Entity_NetworkDistanceTo_NextEntityBehindOnLink_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityNetworkDistanceToNodeDescription()
        {
            return Manager.GetString("Entity_NetworkDistanceTo_Node_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityNetworkTurnaroundMethodDescription()
        {
            return Manager.GetString("Entity_NetworkTurnaroundMethod_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityNetworkTurnaroundMethodDisplayName()
        {
            return Manager.GetString("Entity_NetworkTurnaroundMethod_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string EntityNextEntityAheadOnLinkDescription()
        {
            return Manager.GetString("Entity_NextEntityAheadOnLink_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityNextEntityBehindOnLinkDescription()
        {
            return Manager.GetString("Entity_NextEntityBehindOnLink_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityPlannedPathLinksContainsDescription()
        {
            return Manager.GetString("Entity_PlannedPath_Links_Contains_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityPlannedPathLinksDescription()
        {
            return Manager.GetString("Entity_PlannedPath_Links_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityPlannedPathLinksFirstItemDescription()
        {
            return Manager.GetString("Entity_PlannedPath_Links_FirstItem_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityPlannedPathLinksIndexOfItemDescription()
        {
            return Manager.GetString("Entity_PlannedPath_Links_IndexOfItem_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityPlannedPathLinksItemAtIndexDescription()
        {
            return Manager.GetString("Entity_PlannedPath_Links_ItemAtIndex_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityPlannedPathLinksLastItemDescription()
        {
            return Manager.GetString("Entity_PlannedPath_Links_LastItem_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityPlannedPathLinksNumberItemsDescription()
        {
            return Manager.GetString("Entity_PlannedPath_Links_NumberItems_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityPreviousNodeDescription()
        {
            return Manager.GetString("Entity_PreviousNode_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityPriorityDescription()
        {
            return Manager.GetString("Entity_Priority_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityQueuingDescription()
        {
            return Manager.GetString("Entity_Queuing_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityQueuingIsWaitingBatchLogicMemberQueueDescription()
        {
            return Manager.GetString("Entity_Queuing_IsWaitingBatchLogicMemberQueue_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityQueuingIsWaitingBatchLogicParentQueueDescription()
        {
            return Manager.GetString("Entity_Queuing_IsWaitingBatchLogicParentQueue_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityQueuingIsWaitingLinkEntryQueueDescription()
        {
            return Manager.GetString("Entity_Queuing_IsWaitingLinkEntryQueue_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityQueuingIsWaitingMaterialAllocationQueueDescription()
        {
            return Manager.GetString("Entity_Queuing_IsWaitingMaterialAllocationQueue_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityQueuingIsWaitingNodeEntryQueueDescription()
        {
            return Manager.GetString("Entity_Queuing_IsWaitingNodeEntryQueue_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityQueuingIsWaitingResourceAllocationQueueDescription()
        {
            return Manager.GetString("Entity_Queuing_IsWaitingResourceAllocationQueue_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityQueuingIsWaitingRidePickupQueueDescription()
        {
            return Manager.GetString("Entity_Queuing_IsWaitingRidePickupQueue_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityQueuingIsWaitingRouteRequestQueueDescription()
        {
            return Manager.GetString("Entity_Queuing_IsWaitingRouteRequestQueue_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityQueuingIsWaitingStationEntryQueueDescription()
        {
            return Manager.GetString("Entity_Queuing_IsWaitingStationEntryQueue_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityReservedTransporterDescription()
        {
            return Manager.GetString("Entity_ReservedTransporter_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceCriticalRatioDescription()
        {
            return Manager.GetString("Entity_Sequence_CriticalRatio_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceCurrentJobStepDescription()
        {
            return Manager.GetString("Entity_Sequence_CurrentJobStep_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceDescription()
        {
            return Manager.GetString("Entity_Sequence_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceDestinationNodesContainsDescription()
        {
            return Manager.GetString("Entity_Sequence_DestinationNodes_Contains_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceDestinationNodesDescription()
        {
            return Manager.GetString("Entity_Sequence_DestinationNodes_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceDestinationNodesFirstItemDescription()
        {
            return Manager.GetString("Entity_Sequence_DestinationNodes_FirstItem_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceDestinationNodesIndexOfItemDescription()
        {
            return Manager.GetString("Entity_Sequence_DestinationNodes_IndexOfItem_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceDestinationNodesItemAtIndexDescription()
        {
            return Manager.GetString("Entity_Sequence_DestinationNodes_ItemAtIndex_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceDestinationNodesLastItemDescription()
        {
            return Manager.GetString("Entity_Sequence_DestinationNodes_LastItem_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceDestinationNodesNumberItemsDescription()
        {
            return Manager.GetString("Entity_Sequence_DestinationNodes_NumberItems_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceDueDateDescription()
        {
            return Manager.GetString("Entity_Sequence_DueDate_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceExpectedOperationTimeRemainingDescription()
        {
            return Manager.GetString("Entity_Sequence_ExpectedOperationTimeRemaining_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceModifiedDueDateDescription()
        {
            return Manager.GetString("Entity_Sequence_ModifiedDueDate_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceNumberJobStepsDescription()
        {
            return Manager.GetString("Entity_Sequence_NumberJobSteps_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceNumberJobStepsRemainingDescription()
        {
            return Manager.GetString("Entity_Sequence_NumberJobStepsRemaining_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceSlackTimeDescription()
        {
            return Manager.GetString("Entity_Sequence_SlackTime_Description", ResourceStrings.resourceCulture);
        }

        public static string EntitySequenceSlackTimePerOperationDescription()
        {
            return Manager.GetString("Entity_Sequence_SlackTimePerOperation_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityStockRequirementsDescription()
        {
            return Manager.GetString("Entity_StockRequirements_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityStockRequirementsFirstItemDescription()
        {
            return Manager.GetString("Entity_StockRequirements_FirstItem_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityStockRequirementsHitCountDescription()
        {
            return Manager.GetString("Entity_StockRequirements_HitCount_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityStockRequirementsIndexOfItemDescription()
        {
            return Manager.GetString("Entity_StockRequirements_IndexOfItem_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityStockRequirementsItemAtIndexDescription()
        {
            return Manager.GetString("Entity_StockRequirements_ItemAtIndex_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityStockRequirementsLastItemDescription()
        {
            return Manager.GetString("Entity_StockRequirements_LastItem_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityStockRequirementsNumberItemsDescription()
        {
            return Manager.GetString("Entity_StockRequirements_NumberItems_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityStockRequirementsQuantityDescription()
        {
            return Manager.GetString("Entity_StockRequirements_Quantity_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityStockRequirementsReservedDescription()
        {
            return Manager.GetString("Entity_StockRequirements_Reserved_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityStockRequirementsUnreservedQuantityDescription()
        {
            return Manager.GetString("Entity_StockRequirements_UnreservedQuantity_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityTrailingLinkDescription()
        {
            return Manager.GetString("Entity_TrailingLink_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityTransferredEventDescription()
        {
            return Manager.GetString("Entity_TransferredEvent_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityTransferringEventDescription()
        {
            return Manager.GetString("Entity_TransferringEvent_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityVisitRequestQueueDescription()
        {
            return Manager.GetString("Entity_VisitRequestQueue_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityVolumeDescription()
        {
            return Manager.GetString("Entity_Volume_Description", ResourceStrings.resourceCulture);
        }

        public static string EntityWeightDescription()
        {
            return Manager.GetString("Entity_Weight_Description", ResourceStrings.resourceCulture);
        }

        public static global::System.Drawing.Bitmap EntityModelLarge()
        {
            return ((global::System.Drawing.Bitmap)(Manager.GetObject("EntityModelLarge", ResourceStrings.resourceCulture)));
        }

        public static string EnumCaptionDescription()
        {
            return Manager.GetString("EnumCaptionDescription", ResourceStrings.resourceCulture);
        }

        public static string EnumCaptionsCategoryDescription()
        {
            return Manager.GetString("EnumCaptionsCategoryDescription", ResourceStrings.resourceCulture);
        }

        public static string EnumPropertyClassName()
        {
            return Manager.GetString("EnumProperty_ClassName", ResourceStrings.resourceCulture);
        }

        public static string EnumPropertyEnumTypeDescription()
        {
            return Manager.GetString("EnumProperty_EnumTypeDescription", ResourceStrings.resourceCulture);
        }

        public static string EnumPropertyEnumTypeName()
        {
            return Manager.GetString("EnumProperty_EnumTypeName", ResourceStrings.resourceCulture);
        }

        public static string EnumPropertyLongDescription()
        {
            return Manager.GetString("EnumProperty_LongDescription", ResourceStrings.resourceCulture);
        }

        public static string EnumPropertyShortDescription()
        {
            return Manager.GetString("EnumProperty_ShortDescription", ResourceStrings.resourceCulture);
        }

        public static string ErrorAddRowStepInvalidOutputTableReference()
        {
            return Manager.GetString("Error_AddRowStep_InvalidOutputTableReference", ResourceStrings.resourceCulture);
        }

        public static string ErrorAddRowStepKeyColumnValueNotProvided()
        {
            return Manager.GetString("Error_AddRowStep_KeyColumnValueNotProvided", ResourceStrings.resourceCulture);
        }

        public static string ErrorAddRowStepKeyColumnValueNotUnique()
        {
            return Manager.GetString("Error_AddRowStep_KeyColumnValueNotUnique", ResourceStrings.resourceCulture);
        }

        public static string ErrorAddStockStepInvalidStockReservationType()
        {
            return Manager.GetString("Error_AddStockStep_InvalidStockReservationType", ResourceStrings.resourceCulture);
        }

        public static string ErrorArrayTooBig()
        {
            return Manager.GetString("Error_ArrayTooBig", ResourceStrings.resourceCulture);
        }

        public static string ErrorArrayTooBigFor32Bit()
        {
            return Manager.GetString("Error_ArrayTooBig_For32Bit", ResourceStrings.resourceCulture);
        }

        public static string ErrorArrayTooBigOutOfMemory()
        {
            return Manager.GetString("Error_ArrayTooBig_OutOfMemory", ResourceStrings.resourceCulture);
        }

        public static string ErrorAssignStepAssignmentDataTypeMismatch()
        {
            return Manager.GetString("Error_AssignStep_AssignmentDataTypeMismatch", ResourceStrings.resourceCulture);
        }

        public static string ErrorBadListReference()
        {
            return Manager.GetString("Error_BadListReference", ResourceStrings.resourceCulture);
        }

        public static string ErrorBadTableOrRepeatGroupReference()
        {
            return Manager.GetString("Error_BadTableOrRepeatGroupReference", ResourceStrings.resourceCulture);
        }

        public static string ErrorBatchStepInvalidEntityCurrentLocationTransitionState()
        {
            return Manager.GetString("Error_BatchStep_InvalidEntityCurrentLocationTransitionState", ResourceStrings.resourceCulture);
        }

        public static string ErrorBatchStepInvalidEntityCurrentLocationType()
        {
            return Manager.GetString("Error_BatchStep_InvalidEntityCurrentLocationType", ResourceStrings.resourceCulture);
        }

        public static string ErrorBooleanStateAssigningNonBoolean()
        {
            return Manager.GetString("Error_BooleanState_AssigningNonBoolean", ResourceStrings.resourceCulture);
        }

        public static string ErrorCannotFindFileToOpenForLoad()
        {
            return Manager.GetString("Error_CannotFindFileToOpenForLoad", ResourceStrings.resourceCulture);
        }

        public static string ErrorCantGetValueForUninitializedStateArray()
        {
            return Manager.GetString("Error_CantGetValueForUninitializedStateArray", ResourceStrings.resourceCulture);
        }

        public static string ErrorCantReferenceDynamicObject()
        {
            return Manager.GetString("Error_CantReferenceDynamicObject", ResourceStrings.resourceCulture);
        }

        public static string ErrorCantSetValueForUninitializedStateArray()
        {
            return Manager.GetString("Error_CantSetValueForUninitializedStateArray", ResourceStrings.resourceCulture);
        }

        public static string ErrorChangeoverMatrixColumnIndexOutOfRangeException()
        {
            return Manager.GetString("Error_ChangeoverMatrix_ColumnIndexOutOfRangeException", ResourceStrings.resourceCulture);
        }

        public static string ErrorChangeoverMatrixInvalidOrUndefinedStringList()
        {
            return Manager.GetString("Error_ChangeoverMatrix_InvalidOrUndefinedStringList", ResourceStrings.resourceCulture);
        }

        public static string ErrorChangeoverMatrixNegativeValueException()
        {
            return Manager.GetString("Error_ChangeoverMatrix_NegativeValueException", ResourceStrings.resourceCulture);
        }

        public static string ErrorChangeoverMatrixRowIndexOutOfRangeException()
        {
            return Manager.GetString("Error_ChangeoverMatrix_RowIndexOutOfRangeException", ResourceStrings.resourceCulture);
        }

        public static string ErrorCloseToOutOfx86ProcessAddressSpace()
        {
            return Manager.GetString("Error_CloseToOutOfx86ProcessAddressSpace", ResourceStrings.resourceCulture);
        }

        public static string ErrorCostCenterElementCircularReferenceInCostCenterHierarchyDetected()
        {
            return Manager.GetString("Error_CostCenterElement_CircularReferenceInCostCenterHierarchyDetected", ResourceStrings.resourceCulture);
        }

        public static string ErrorCouldNotFindProperty()
        {
            return Manager.GetString("Error_CouldNotFindProperty", ResourceStrings.resourceCulture);
        }

        public static string ErrorCouldNotResolveRepeatGroupParent()
        {
            return Manager.GetString("Error_CouldNotResolveRepeatGroupParent", ResourceStrings.resourceCulture);
        }

        public static string ErrorCouldNotResolveRepeatGroupReference()
        {
            return Manager.GetString("Error_CouldNotResolveRepeatGroupReference", ResourceStrings.resourceCulture);
        }

        public static string ErrorCouldNotResolveTableParent()
        {
            return Manager.GetString("Error_CouldNotResolveTableParent", ResourceStrings.resourceCulture);
        }

        public static string ErrorCouldNotResolveTableReference()
        {
            return Manager.GetString("Error_CouldNotResolveTableReference", ResourceStrings.resourceCulture);
        }

        public static string ErrorCouldNotResolveToNumberOrNumericPropertyReference()
        {
            return Manager.GetString("Error_CouldNotResolveToNumberOrNumericPropertyReference", ResourceStrings.resourceCulture);
        }

        public static string ErrorDataScriptDuplicateParameterKeys()
        {
            return Manager.GetString("Error_DataScript_DuplicateParameterKeys", ResourceStrings.resourceCulture);
        }

        public static string ErrorDataScriptValuelessParameterKey()
        {
            return Manager.GetString("Error_DataScript_ValuelessParameterKey", ResourceStrings.resourceCulture);
        }

        public static string ErrorDateTimeStateAssigningNonDateTime()
        {
            return Manager.GetString("Error_DateTimeState_AssigningNonDateTime", ResourceStrings.resourceCulture);
        }

        public static string ErrorDateTimeStateAssigningOutOfRangeDateTime()
        {
            return Manager.GetString("Error_DateTimeState_AssigningOutOfRangeDateTime", ResourceStrings.resourceCulture);
        }

        public static string ErrorDecisionProcessDelayedTokenDetected()
        {
            return Manager.GetString("Error_DecisionProcess_DelayedTokenDetected", ResourceStrings.resourceCulture);
        }

        public static string ErrorDecisionProcessTokenAssociatedObjectDestroying()
        {
            return Manager.GetString("Error_DecisionProcess_TokenAssociatedObjectDestroying", ResourceStrings.resourceCulture);
        }

        public static string ErrorDivisionByZeroError()
        {
            return Manager.GetString("Error_DivisionByZeroError", ResourceStrings.resourceCulture);
        }

        public static string ErrorDuplicateIdentifier2()
        {
            return Manager.GetString("Error_DuplicateIdentifier", ResourceStrings.resourceCulture);
        }

        public static string ErrorDuplicateKeyValue()
        {
            return Manager.GetString("Error_DuplicateKeyValue", ResourceStrings.resourceCulture);
        }

        public static string ErrorDuplicateLogExpressionName()
        {
            return Manager.GetString("Error_DuplicateLogExpressionName", ResourceStrings.resourceCulture);
        }

        public static string ErrorEndActivityStepEntityNotPerformingAnOperationActivity()
        {
            return Manager.GetString("Error_EndActivityStep_EntityNotPerformingAnOperationActivity", ResourceStrings.resourceCulture);
        }

        public static string ErrorEndOperationStepEntityHasNotCompletedAllOperations()
        {
            return Manager.GetString("Error_EndOperationStep_EntityHasNotCompletedAllOperations", ResourceStrings.resourceCulture);
        }

        public static string ErrorEndOperationStepEntityNotPerformingAnOperation()
        {
            return Manager.GetString("Error_EndOperationStep_EntityNotPerformingAnOperation", ResourceStrings.resourceCulture);
        }

        public static string ErrorEntityCurrentLocationStateIsInvalidToDestroyEntity()
        {
            return Manager.GetString("Error_Entity_CurrentLocationStateIsInvalidToDestroyEntity", ResourceStrings.resourceCulture);
        }

        public static string ErrorEntityInvalidMovementRateAssignment()
        {
            return Manager.GetString("Error_Entity_InvalidMovementRateAssignment", ResourceStrings.resourceCulture);
        }

        public static string ErrorEntityInvalidTravelModeAssignment()
        {
            return Manager.GetString("Error_Entity_InvalidTravelModeAssignment", ResourceStrings.resourceCulture);
        }

        public static string ErrorEntityNotPerformingOperationActivity()
        {
            return Manager.GetString("Error_EntityNotPerformingOperationActivity", ResourceStrings.resourceCulture);
        }

        public static string ErrorExportScriptHasErrors()
        {
            return Manager.GetString("Error_ExportScriptHasErrors", ResourceStrings.resourceCulture);
        }

        public static string ErrorExpressionCompilationCannotUseIdentifierWithCandidateTable()
        {
            return Manager.GetString("Error_ExpressionCompilation_CannotUseIdentifierWithCandidateTable", ResourceStrings.resourceCulture);
        }

        public static string ErrorExpressionCompilationInvalidSyntaxErrorChangeoverMatrixValue()
        {
            return Manager.GetString("Error_ExpressionCompilation_InvalidSyntaxError_ChangeoverMatrixValue", ResourceStrings.resourceCulture);
        }

        public static string ErrorExpressionCompilationNoPropertyGivenForExplicitRowReference()
        {
            return Manager.GetString("Error_ExpressionCompilation_NoPropertyGivenForExplicitRowReference", ResourceStrings.resourceCulture);
        }

        public static string ErrorExpressionCompilationRepeatGroupIndexUsingBrackets()
        {
            return Manager.GetString("Error_ExpressionCompilation_RepeatGroupIndexUsingBrackets", ResourceStrings.resourceCulture);
        }

        public static string ErrorExpressionCompilationTableIndexUsingBrackets()
        {
            return Manager.GetString("Error_ExpressionCompilation_TableIndexUsingBrackets", ResourceStrings.resourceCulture);
        }

        public static string ErrorExpressionCompilationUnableToResolveFunctionAsMemberOfEntityTypeReference()
        {
            return Manager.GetString("Error_ExpressionCompilation_UnableToResolveFunction_AsMemberOfEntityTypeReference", ResourceStrings.resourceCulture);
        }

        public static string ErrorExpressionCompilationUnableToResolveIdentifierAsMemberOfElementDefinition()
        {
            return Manager.GetString("Error_ExpressionCompilation_UnableToResolveIdentifier_AsMemberOfElementDefinition", ResourceStrings.resourceCulture);
        }

        public static string ErrorExpressionCompilationUnableToResolveIdentifierAsMemberOfObjectDefinition()
        {
            return Manager.GetString("Error_ExpressionCompilation_UnableToResolveIdentifier_AsMemberOfObjectDefinition", ResourceStrings.resourceCulture);
        }

        public static string ErrorExpressionCompilationUnableToResolveStateAsMemberOfEntityTypeReference()
        {
            return Manager.GetString("Error_ExpressionCompilation_UnableToResolveState_AsMemberOfEntityTypeReference", ResourceStrings.resourceCulture);
        }

        public static string ErrorExpressionDoesNotResolveToTable()
        {
            return Manager.GetString("Error_ExpressionDoesNotResolveToTable", ResourceStrings.resourceCulture);
        }

        public static string ErrorExpressionEvaluationStackOverflowError()
        {
            return Manager.GetString("Error_ExpressionEvaluation_StackOverflowError", ResourceStrings.resourceCulture);
        }

        public static string ErrorExpressionNotNumberForWorkSchedule()
        {
            return Manager.GetString("Error_ExpressionNotNumberForWorkSchedule", ResourceStrings.resourceCulture);
        }

        public static string ErrorExpressionResultDataTypeMismatchException()
        {
            return Manager.GetString("Error_ExpressionResult_DataTypeMismatchException", ResourceStrings.resourceCulture);
        }

        public static string ErrorExternalNodeResolvesToItself()
        {
            return Manager.GetString("Error_ExternalNode_ResolvesToItself", ResourceStrings.resourceCulture);
        }
    }
}
