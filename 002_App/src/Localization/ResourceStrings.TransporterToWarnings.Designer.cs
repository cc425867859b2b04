namespace Localization {
    
    
    internal partial class ResourceStrings {
        
        public static string TransporterTransportCostRateDisplayName() {
            return Manager.GetString("Transporter_TransportCostRate_DisplayName", resourceCulture);
        }
        
        public static string TransporterListPropertyClassDescription() {
            return Manager.GetString("TransporterListProperty_ClassDescription", resourceCulture);
        }
        
        public static string TransporterListPropertyClassName() {
            return Manager.GetString("TransporterListProperty_ClassName", resourceCulture);
        }
        
        public static global::System.Drawing.Bitmap TransporterModelLargeImage() {
            return ((global::System.Drawing.Bitmap)(Manager.GetObject("TransporterModelLarge", resourceCulture)));
        }
        
        public static string TransporterPropertyClassDescription() {
            return Manager.GetString("TransporterProperty_ClassDescription", resourceCulture);
        }
        
        public static string TransporterPropertyClassName() {
            return Manager.GetString("TransporterProperty_ClassName", resourceCulture);
        }
        
        public static string TransporterUsageLogExpressionPropertyDescriptionExpression() {
            return Manager.GetString("TransporterUsageLogExpression_PropertyDescription_Expression", resourceCulture);
        }
        
        public static string TransporterUsageLogExpressionWarningContent() {
            return Manager.GetString("TransporterUsageLogExpressionWarningContent", resourceCulture);
        }
        
        public static string TransporterUsageLogExpressionWarningHeading() {
            return Manager.GetString("TransporterUsageLogExpressionWarningHeading", resourceCulture);
        }
        
        public static string TransporterUsageRecordClassDescription() {
            return Manager.GetString("TransporterUsageRecord_ClassDescription", resourceCulture);
        }
        
        public static string TransporterUsageRecordInstanceNameFormat() {
            return Manager.GetString("TransporterUsageRecord_InstanceNameFormat", resourceCulture);
        }
        
        public static string TravelAccelerationDescription() {
            return Manager.GetString("Travel_Acceleration_Description", resourceCulture);
        }
        
        public static string TravelAccelerationDisplayName() {
            return Manager.GetString("Travel_Acceleration_DisplayName", resourceCulture);
        }
        
        public static string TravelAutoOrientTowardsDestinationDescription() {
            return Manager.GetString("Travel_AutoOrientTowardsDestination_Description", resourceCulture);
        }
        
        public static string TravelAutoOrientTowardsDestinationDisplayName() {
            return Manager.GetString("Travel_AutoOrientTowardsDestination_DisplayName", resourceCulture);
        }
        
        public static string TravelDecelerationDescription() {
            return Manager.GetString("Travel_Deceleration_Description", resourceCulture);
        }
        
        public static string TravelDecelerationDisplayName() {
            return Manager.GetString("Travel_Deceleration_DisplayName", resourceCulture);
        }
        
        public static string TravelDestinationObjectDescription() {
            return Manager.GetString("Travel_DestinationObject_Description", resourceCulture);
        }
        
        public static string TravelDestinationObjectDisplayName() {
            return Manager.GetString("Travel_DestinationObject_DisplayName", resourceCulture);
        }
        
        public static string TravelDestinationTypeDescription() {
            return Manager.GetString("Travel_DestinationType_Description", resourceCulture);
        }
        
        public static string TravelDestinationTypeDisplayName() {
            return Manager.GetString("Travel_DestinationType_DisplayName", resourceCulture);
        }
        
        public static string TravelEndingMovementRateDescription() {
            return Manager.GetString("Travel_EndingMovementRate_Description", resourceCulture);
        }
        
        public static string TravelEndingMovementRateDisplayName() {
            return Manager.GetString("Travel_EndingMovementRate_DisplayName", resourceCulture);
        }
        
        public static string TravelEntityObjectDescription() {
            return Manager.GetString("Travel_EntityObject_Description", resourceCulture);
        }
        
        public static string TravelEntityObjectDisplayName() {
            return Manager.GetString("Travel_EntityObject_DisplayName", resourceCulture);
        }
        
        public static string TravelEntityTypeDescription() {
            return Manager.GetString("Travel_EntityType_Description", resourceCulture);
        }
        
        public static string TravelEntityTypeDisplayName() {
            return Manager.GetString("Travel_EntityType_DisplayName", resourceCulture);
        }
        
        public static string TravelMaximumMovementRateDescription() {
            return Manager.GetString("Travel_MaximumMovementRate_Description", resourceCulture);
        }
        
        public static string TravelMaximumMovementRateDisplayName() {
            return Manager.GetString("Travel_MaximumMovementRate_DisplayName", resourceCulture);
        }
        
        public static string TravelSteeringBehaviorDescription() {
            return Manager.GetString("Travel_SteeringBehavior_Description", resourceCulture);
        }
        
        public static string TravelSteeringBehaviorDisplayName() {
            return Manager.GetString("Travel_SteeringBehavior_DisplayName", resourceCulture);
        }
        
        public static string TravelTokenWaitActionDescription() {
            return Manager.GetString("Travel_TokenWaitAction_Description", resourceCulture);
        }
        
        public static string TravelTokenWaitActionDisplayName() {
            return Manager.GetString("Travel_TokenWaitAction_DisplayName", resourceCulture);
        }
        
        public static string TravelXLocationDescription() {
            return Manager.GetString("Travel_XLocation_Description", resourceCulture);
        }
        
        public static string TravelXLocationDisplayName() {
            return Manager.GetString("Travel_XLocation_DisplayName", resourceCulture);
        }
        
        public static string TravelXOffsetDescription() {
            return Manager.GetString("Travel_XOffset_Description", resourceCulture);
        }
        
        public static string TravelXOffsetDisplayName() {
            return Manager.GetString("Travel_XOffset_DisplayName", resourceCulture);
        }
        
        public static string TravelYLocationDescription() {
            return Manager.GetString("Travel_YLocation_Description", resourceCulture);
        }
        
        public static string TravelYLocationDisplayName() {
            return Manager.GetString("Travel_YLocation_DisplayName", resourceCulture);
        }
        
        public static string TravelYOffsetDescription() {
            return Manager.GetString("Travel_YOffset_Description", resourceCulture);
        }
        
        public static string TravelYOffsetDisplayName() {
            return Manager.GetString("Travel_YOffset_DisplayName", resourceCulture);
        }
        
        public static string TravelZLocationDescription() {
            return Manager.GetString("Travel_ZLocation_Description", resourceCulture);
        }
        
        public static string TravelZLocationDisplayName() {
            return Manager.GetString("Travel_ZLocation_DisplayName", resourceCulture);
        }
        
        public static string TravelZOffsetDescription() {
            return Manager.GetString("Travel_ZOffset_Description", resourceCulture);
        }
        
        public static string TravelZOffsetDisplayName() {
            return Manager.GetString("Travel_ZOffset_DisplayName", resourceCulture);
        }
        
        public static string TrialEdition() {
            return Manager.GetString("TrialEdition", resourceCulture);
        }
        
        public static string TrialGlobalLicenseMessage() {
            return Manager.GetString("TrialGlobalLicenseMessage", resourceCulture);
        }
        
        public static string TrialNotification() {
            return Manager.GetString("TrialNotification", resourceCulture);
        }
        
        public static string TrialStartupMessage() {
            return Manager.GetString("TrialStartupMessage", resourceCulture);
        }
        
        public static string TrialStrShort() {
            return Manager.GetString("TrialStrShort", resourceCulture);
        }
        
        public static string TrialTeaseSchedulerMessage() {
            return Manager.GetString("TrialTeaseSchedulerMessage", resourceCulture);
        }
        
        public static string TrialVersionFailOpen() {
            return Manager.GetString("TrialVersionFailOpen", resourceCulture);
        }
        
        public static string TrialVersionFileFailOpen() {
            return Manager.GetString("TrialVersionFileFailOpen", resourceCulture);
        }
        
        public static string TypedElementReferenceStateClassName() {
            return Manager.GetString("TypedElementReferenceState_ClassName", resourceCulture);
        }
        
        public static string UnBatchDesiredQuantityDescription() {
            return Manager.GetString("UnBatch_DesiredQuantity_Description", resourceCulture);
        }
        
        public static string UnBatchDesiredQuantityDisplayName() {
            return Manager.GetString("UnBatch_DesiredQuantity_DisplayName", resourceCulture);
        }
        
        public static string UnBatchMatchConditionDescription() {
            return Manager.GetString("UnBatch_MatchCondition_Description", resourceCulture);
        }
        
        public static string UnBatchMatchConditionDisplayName() {
            return Manager.GetString("UnBatch_MatchCondition_DisplayName", resourceCulture);
        }
        
        public static string UnBatchMemberDescription() {
            return Manager.GetString("UnBatch_Member_Description", resourceCulture);
        }
        
        public static string UnBatchMemberDisplayName() {
            return Manager.GetString("UnBatch_Member_DisplayName", resourceCulture);
        }
        
        public static string UnBatchOnEnteredFreeSpaceProcessDescription() {
            return Manager.GetString("UnBatch_OnEnteredFreeSpaceProcess_Description", resourceCulture);
        }
        
        public static string UnBatchOnEnteredFreeSpaceProcessDisplayName() {
            return Manager.GetString("UnBatch_OnEnteredFreeSpaceProcess_DisplayName", resourceCulture);
        }
        
        public static string UnBatchParentDescription() {
            return Manager.GetString("UnBatch_Parent_Description", resourceCulture);
        }
        
        public static string UnBatchParentDisplayName() {
            return Manager.GetString("UnBatch_Parent_DisplayName", resourceCulture);
        }
        
        public static string UnBatchParentEntityObjectDescription() {
            return Manager.GetString("UnBatch_ParentEntityObject_Description", resourceCulture);
        }
        
        public static string UnBatchParentEntityObjectDisplayName() {
            return Manager.GetString("UnBatch_ParentEntityObject_DisplayName", resourceCulture);
        }
        
        public static string UnBatchParentEntityTypeDescription() {
            return Manager.GetString("UnBatch_ParentEntityType_Description", resourceCulture);
        }
        
        public static string UnBatchParentEntityTypeDisplayName() {
            return Manager.GetString("UnBatch_ParentEntityType_DisplayName", resourceCulture);
        }
        
        public static string UnBatchRemovalOrderDescription() {
            return Manager.GetString("UnBatch_RemovalOrder_Description", resourceCulture);
        }
        
        public static string UnBatchRemovalOrderDisplayName() {
            return Manager.GetString("UnBatch_RemovalOrder_DisplayName", resourceCulture);
        }
        
        public static string UnBatchTokenWaitActionDescription() {
            return Manager.GetString("UnBatch_TokenWaitAction_Description", resourceCulture);
        }
        
        public static string UnBatchTokenWaitActionDisplayName() {
            return Manager.GetString("UnBatch_TokenWaitAction_DisplayName", resourceCulture);
        }
        
        public static string UndoableTableImportsProp() {
            return Manager.GetString("UndoableTableImportsProp", resourceCulture);
        }
        
        public static string UndoableTableImportsPropDescription() {
            return Manager.GetString("UndoableTableImportsPropDescription", resourceCulture);
        }
        
        public static string Units() {
            return Manager.GetString("Units", resourceCulture);
        }
        
        public static string UnitsDescription() {
            return Manager.GetString("UnitsDescription", resourceCulture);
        }
        
        public static string UnitTypeProp() {
            return Manager.GetString("UnitTypeProp", resourceCulture);
        }
        
        public static string UnitTypePropDesc() {
            return Manager.GetString("UnitTypePropDesc", resourceCulture);
        }
        
        public static string UnitTypePropertyDesc() {
            return Manager.GetString("UnitTypePropertyDesc", resourceCulture);
        }
        
        public static string UnitTypePropertyName() {
            return Manager.GetString("UnitTypePropertyName", resourceCulture);
        }
        
        public static string UniversityDesignEdition() {
            return Manager.GetString("UniversityDesignEdition", resourceCulture);
        }
        
        public static string UniversityDesignEditionShort() {
            return Manager.GetString("UniversityDesignEditionShort", resourceCulture);
        }
        
        public static string UniversityEnterpriseEdition() {
            return Manager.GetString("UniversityEnterpriseEdition", resourceCulture);
        }
        
        public static string UniversityEnterpriseEditionShort() {
            return Manager.GetString("UniversityEnterpriseEditionShort", resourceCulture);
        }
        
        public static string UniversityLimitedStartupMessage() {
            return Manager.GetString("UniversityLimitedStartupMessage", resourceCulture);
        }
        
        public static string UniversityUnlimitedStartupMessage() {
            return Manager.GetString("UniversityUnlimitedStartupMessage", resourceCulture);
        }
        
        public static string UnknownEdition() {
            return Manager.GetString("UnknownEdition", resourceCulture);
        }
        
        public static string UnknownEditionShort() {
            return Manager.GetString("UnknownEditionShort", resourceCulture);
        }
        
        public static string UnlicensedFailOpen() {
            return Manager.GetString("UnlicensedFailOpen", resourceCulture);
        }
        
        public static string UnlicensedGlobalLicenseMessage() {
            return Manager.GetString("UnlicensedGlobalLicenseMessage", resourceCulture);
        }
        
        public static string UnlicensedStartupMessage() {
            return Manager.GetString("UnlicensedStartupMessage", resourceCulture);
        }
        
        public static string UnParkEntityObjectDescription() {
            return Manager.GetString("UnPark_EntityObject_Description", resourceCulture);
        }
        
        public static string UnParkEntityObjectDisplayName() {
            return Manager.GetString("UnPark_EntityObject_DisplayName", resourceCulture);
        }
        
        public static string UnParkEntityTypeDescription() {
            return Manager.GetString("UnPark_EntityType_Description", resourceCulture);
        }
        
        public static string UnParkEntityTypeDisplayName() {
            return Manager.GetString("UnPark_EntityType_DisplayName", resourceCulture);
        }
        
        public static string UnParkTokenWaitActionDescription() {
            return Manager.GetString("UnPark_TokenWaitAction_Description", resourceCulture);
        }
        
        public static string UnParkTokenWaitActionDisplayName() {
            return Manager.GetString("UnPark_TokenWaitAction_DisplayName", resourceCulture);
        }
        
        public static string UnReserveBOMGroupNameDescription() {
            return Manager.GetString("UnReserve_BOMGroupName_Description", resourceCulture);
        }
        
        public static string UnReserveBOMGroupNameDisplayName() {
            return Manager.GetString("UnReserve_BOMGroupName_DisplayName", resourceCulture);
        }
        
        public static string UnReserveBOMNameDescription() {
            return Manager.GetString("UnReserve_BOMName_Description", resourceCulture);
        }
        
        public static string UnReserveBOMNameDisplayName() {
            return Manager.GetString("UnReserve_BOMName_DisplayName", resourceCulture);
        }
        
        public static string UnReserveInventorySiteObjectNameDescription() {
            return Manager.GetString("UnReserve_InventorySiteObjectName_Description", resourceCulture);
        }
        
        public static string UnReserveInventorySiteObjectNameDisplayName() {
            return Manager.GetString("UnReserve_InventorySiteObjectName_DisplayName", resourceCulture);
        }
        
        public static string UnReserveInventorySiteTypeDescription() {
            return Manager.GetString("UnReserve_InventorySiteType_Description", resourceCulture);
        }
        
        public static string UnReserveInventorySiteTypeDisplayName() {
            return Manager.GetString("UnReserve_InventorySiteType_DisplayName", resourceCulture);
        }
        
        public static string UnReserveMaterialConsumptionTypeDescription() {
            return Manager.GetString("UnReserve_MaterialConsumptionType_Description", resourceCulture);
        }
        
        public static string UnReserveMaterialConsumptionTypeDisplayName() {
            return Manager.GetString("UnReserve_MaterialConsumptionType_DisplayName", resourceCulture);
        }
        
        public static string UnReserveMaterialLotIDDescription() {
            return Manager.GetString("UnReserve_MaterialLotID_Description", resourceCulture);
        }
        
        public static string UnReserveMaterialLotIDDisplayName() {
            return Manager.GetString("UnReserve_MaterialLotID_DisplayName", resourceCulture);
        }
        
        public static string UnReserveMaterialNameDescription() {
            return Manager.GetString("UnReserve_MaterialName_Description", resourceCulture);
        }
        
        public static string UnReserveMaterialNameDisplayName() {
            return Manager.GetString("UnReserve_MaterialName_DisplayName", resourceCulture);
        }
        
        public static string UnReserveMaterialQuantityDescription() {
            return Manager.GetString("UnReserve_MaterialQuantity_Description", resourceCulture);
        }
        
        public static string UnReserveMaterialQuantityDisplayName() {
            return Manager.GetString("UnReserve_MaterialQuantity_DisplayName", resourceCulture);
        }
        
        public static string UnReserveNumberCapacityUnitsDescription() {
            return Manager.GetString("UnReserve_NumberCapacityUnits_Description", resourceCulture);
        }
        
        public static string UnReserveNumberCapacityUnitsDisplayName() {
            return Manager.GetString("UnReserve_NumberCapacityUnits_DisplayName", resourceCulture);
        }
        
        public static string UnReserveOwnerObjectDescription() {
            return Manager.GetString("UnReserve_OwnerObject_Description", resourceCulture);
        }
        
        public static string UnReserveOwnerObjectDisplayName() {
            return Manager.GetString("UnReserve_OwnerObject_DisplayName", resourceCulture);
        }
        
        public static string UnReserveOwnerTypeDescription() {
            return Manager.GetString("UnReserve_OwnerType_Description", resourceCulture);
        }
        
        public static string UnReserveOwnerTypeDisplayName() {
            return Manager.GetString("UnReserve_OwnerType_DisplayName", resourceCulture);
        }
        
        public static string UnReserveReservationsDescription() {
            return Manager.GetString("UnReserve_Reservations_Description", resourceCulture);
        }
        
        public static string UnReserveReservationsDisplayName() {
            return Manager.GetString("UnReserve_Reservations_DisplayName", resourceCulture);
        }
        
        public static string UnReserveReservationTypeDescription() {
            return Manager.GetString("UnReserve_ReservationType_Description", resourceCulture);
        }
        
        public static string UnReserveReservationTypeDisplayName() {
            return Manager.GetString("UnReserve_ReservationType_DisplayName", resourceCulture);
        }
        
        public static string UnReserveResourceNameDescription() {
            return Manager.GetString("UnReserve_ResourceName_Description", resourceCulture);
        }
        
        public static string UnReserveResourceNameDisplayName() {
            return Manager.GetString("UnReserve_ResourceName_DisplayName", resourceCulture);
        }
        
        public static string UnSetRowObjectOrElementDescription() {
            return Manager.GetString("UnSetRow_ObjectOrElement_Description", resourceCulture);
        }
        
        public static string UnSetRowObjectOrElementDisplayName() {
            return Manager.GetString("UnSetRow_ObjectOrElement_DisplayName", resourceCulture);
        }
        
        public static string UnSetRowObjectTypeDescription() {
            return Manager.GetString("UnSetRow_ObjectType_Description", resourceCulture);
        }
        
        public static string UnSetRowObjectTypeDisplayName() {
            return Manager.GetString("UnSetRow_ObjectType_DisplayName", resourceCulture);
        }
        
        public static string UnSetRowTableNameDescription() {
            return Manager.GetString("UnSetRow_TableName_Description", resourceCulture);
        }
        
        public static string UnSetRowTableNameDisplayName() {
            return Manager.GetString("UnSetRow_TableName_DisplayName", resourceCulture);
        }
        
        public static string UnSetRowTableNamesDescription() {
            return Manager.GetString("UnSetRow_TableNames_Description", resourceCulture);
        }
        
        public static string UnSetRowTableNamesDisplayName() {
            return Manager.GetString("UnSetRow_TableNames_DisplayName", resourceCulture);
        }
        
        public static string UnSetRowTableTypeDescription() {
            return Manager.GetString("UnSetRow_TableType_Description", resourceCulture);
        }
        
        public static string UnSetRowTableTypeDisplayName() {
            return Manager.GetString("UnSetRow_TableType_DisplayName", resourceCulture);
        }
        
        public static string UnSetRowUnSetRowConditionDescription() {
            return Manager.GetString("UnSetRow_UnSetRowCondition_Description", resourceCulture);
        }
        
        public static string UnSetRowUnSetRowConditionDisplayName() {
            return Manager.GetString("UnSetRow_UnSetRowCondition_DisplayName", resourceCulture);
        }
        
        public static string UnSubscribeEventNameDescription() {
            return Manager.GetString("UnSubscribe_EventName_Description", resourceCulture);
        }
        
        public static string UnSubscribeEventNameDisplayName() {
            return Manager.GetString("UnSubscribe_EventName_DisplayName", resourceCulture);
        }
        
        public static string UnSubscribeEventsDescription() {
            return Manager.GetString("UnSubscribe_Events_Description", resourceCulture);
        }
        
        public static string UnSubscribeEventsDisplayName() {
            return Manager.GetString("UnSubscribe_Events_DisplayName", resourceCulture);
        }
        
        public static string UnSubscribeEventTypeDescription() {
            return Manager.GetString("UnSubscribe_EventType_Description", resourceCulture);
        }
        
        public static string UnSubscribeEventTypeDisplayName() {
            return Manager.GetString("UnSubscribe_EventType_DisplayName", resourceCulture);
        }
        
        public static string UnSubscribeProcessNameDescription() {
            return Manager.GetString("UnSubscribe_ProcessName_Description", resourceCulture);
        }
        
        public static string UnSubscribeProcessNameDisplayName() {
            return Manager.GetString("UnSubscribe_ProcessName_DisplayName", resourceCulture);
        }
        
        public static string UpdateIntervalPropertyDescription() {
            return Manager.GetString("UpdateInterval_PropertyDescription", resourceCulture);
        }
        
        public static string UpdateIntervalTimeUnitsPropertyDescription() {
            return Manager.GetString("UpdateIntervalTimeUnits_PropertyDescription", resourceCulture);
        }
        
        public static string UserDefinedNameValuesCollectionName() {
            return Manager.GetString("UserDefinedNameValuesCollectionName", resourceCulture);
        }
        
        public static string VersionProp() {
            return Manager.GetString("VersionProp", resourceCulture);
        }
        
        public static string VersionPropDescription() {
            return Manager.GetString("VersionPropDescription", resourceCulture);
        }
        
        public static string VertexPositionPropDesc() {
            return Manager.GetString("VertexPositionPropDesc", resourceCulture);
        }
        
        public static string VertexPositionPropFormat() {
            return Manager.GetString("VertexPositionPropFormat", resourceCulture);
        }
        
        public static string VertexPositionsProp() {
            return Manager.GetString("VertexPositionsProp", resourceCulture);
        }
        
        public static string VertexPositionsPropDesc() {
            return Manager.GetString("VertexPositionsPropDesc", resourceCulture);
        }
        
        public static string VolumePropertyDescription() {
            return Manager.GetString("VolumePropertyDescription", resourceCulture);
        }
        
        public static string VolumePropertyDisplayName() {
            return Manager.GetString("VolumePropertyDisplayName", resourceCulture);
        }
        
        public static string WaitEventConditionDescription() {
            return Manager.GetString("Wait_EventCondition_Description", resourceCulture);
        }
        
        public static string WaitEventConditionDisplayName() {
            return Manager.GetString("Wait_EventCondition_DisplayName", resourceCulture);
        }
        
        public static string WaitEventNameDescription() {
            return Manager.GetString("Wait_EventName_Description", resourceCulture);
        }
        
        public static string WaitEventNameDisplayName() {
            return Manager.GetString("Wait_EventName_DisplayName", resourceCulture);
        }
        
        public static string WaitEventsDescription() {
            return Manager.GetString("Wait_Events_Description", resourceCulture);
        }
        
        public static string WaitEventsDisplayName() {
            return Manager.GetString("Wait_Events_DisplayName", resourceCulture);
        }
        
        public static string WaitTokenWaitActionDescription() {
            return Manager.GetString("Wait_TokenWaitAction_Description", resourceCulture);
        }
        
        public static string WaitTokenWaitActionDisplayName() {
            return Manager.GetString("Wait_TokenWaitAction_DisplayName", resourceCulture);
        }
        
        public static string WarningAddRowStepKeyColumnValueNotUsedContent() {
            return Manager.GetString("Warning_AddRowStep_KeyColumnValueNotUsed_Content", resourceCulture);
        }
        
        public static string WarningAddRowStepKeyColumnValueNotUsedHeading() {
            return Manager.GetString("Warning_AddRowStep_KeyColumnValueNotUsed_Heading", resourceCulture);
        }
        
        public static string WarningAgentMaximumNumberInSystemLimitExceededContent() {
            return Manager.GetString("Warning_Agent_MaximumNumberInSystemLimitExceeded_Content", resourceCulture);
        }
        
        public static string WarningAgentMaximumNumberInSystemLimitExceededHeading() {
            return Manager.GetString("Warning_Agent_MaximumNumberInSystemLimitExceeded_Heading", resourceCulture);
        }
        
        public static string WarningAskingForNameOfTopLevelModelContent() {
            return Manager.GetString("Warning_AskingForNameOfTopLevelModel_Content", resourceCulture);
        }
        
        public static string WarningAskingForNameOfTopLevelModelTitle() {
            return Manager.GetString("Warning_AskingForNameOfTopLevelModel_Title", resourceCulture);
        }
        
        public static string WarningAssignRateWhileInContainerHeader() {
            return Manager.GetString("Warning_AssignRate_WhileInContainer_Header", resourceCulture);
        }
        
        public static string WarningAssignVolumeRateWhileInContainer() {
            return Manager.GetString("Warning_AssignVolumeRate_WhileInContainer", resourceCulture);
        }
        
        public static string WarningAssignWeightRateWhileInContainer() {
            return Manager.GetString("Warning_AssignWeightRate_WhileInContainer", resourceCulture);
        }
        
        public static string WarningBreakpointBeforeLastAssignmentContent() {
            return Manager.GetString("Warning_BreakpointBeforeLastAssignment_Content", resourceCulture);
        }
        
        public static string WarningBreakpointBeforeLastAssignmentHeading() {
            return Manager.GetString("Warning_BreakpointBeforeLastAssignment_Heading", resourceCulture);
        }
        
        public static string WarningCloseToOutOfx64MemoryContent() {
            return Manager.GetString("Warning_CloseToOutOfx64Memory_Content", resourceCulture);
        }
        
        public static string WarningCloseToOutOfx64MemoryHeading() {
            return Manager.GetString("Warning_CloseToOutOfx64Memory_Heading", resourceCulture);
        }
        
        public static string WarningEntityLengthChangedWhileOnLinkContent() {
            return Manager.GetString("Warning_Entity_LengthChangedWhileOnLink_Content", resourceCulture);
        }
        
        public static string WarningEntityLengthChangedWhileOnLinkHeading() {
            return Manager.GetString("Warning_Entity_LengthChangedWhileOnLink_Heading", resourceCulture);
        }
        
        public static string WarningEntityTooDenseContent() {
            return Manager.GetString("Warning_EntityTooDense_Content", resourceCulture);
        }
        
        public static string WarningEntityTooDenseHeading() {
            return Manager.GetString("Warning_EntityTooDense_Heading", resourceCulture);
        }
        
        public static string WarningLoadCouldNotFindElementTypeId() {
            return Manager.GetString("Warning_Load_CouldNotFindElementTypeId", resourceCulture);
        }
        
        public static string WarningModelHighNumberOfAgentsInSystemContent() {
            return Manager.GetString("Warning_Model_HighNumberOfAgentsInSystem_Content", resourceCulture);
        }
        
        public static string WarningModelHighNumberOfAgentsInSystemHeading() {
            return Manager.GetString("Warning_Model_HighNumberOfAgentsInSystem_Heading", resourceCulture);
        }
        
        public static string WarningModelHighNumberOfTokensInSystemContent() {
            return Manager.GetString("Warning_Model_HighNumberOfTokensInSystem_Content", resourceCulture);
        }
        
        public static string WarningModelHighNumberOfTokensInSystemHeading() {
            return Manager.GetString("Warning_Model_HighNumberOfTokensInSystem_Heading", resourceCulture);
        }
        
        public static string WarningNotifyConstraintStepUnableToLogConstraintEndContent() {
            return Manager.GetString("Warning_NotifyConstraintStep_UnableToLogConstraintEnd_Content", resourceCulture);
        }
        
        public static string WarningNotifyConstraintStepUnableToLogConstraintEndHeading() {
            return Manager.GetString("Warning_NotifyConstraintStep_UnableToLogConstraintEnd_Heading", resourceCulture);
        }
        
        public static string WarningNotifyConstraintStepUnableToLogConstraintStartContent() {
            return Manager.GetString("Warning_NotifyConstraintStep_UnableToLogConstraintStart_Content", resourceCulture);
        }
        
        public static string WarningNotifyConstraintStepUnableToLogConstraintStartHeading() {
            return Manager.GetString("Warning_NotifyConstraintStep_UnableToLogConstraintStart_Heading", resourceCulture);
        }
        
        public static string WarningNotLicensedToUseRestartRunStepContent() {
            return Manager.GetString("Warning_NotLicensedToUseRestartRunStep_Content", resourceCulture);
        }
        
        public static string WarningNotLicensedToUseRestartRunStepHeading() {
            return Manager.GetString("Warning_NotLicensedToUseRestartRunStep_Heading", resourceCulture);
        }
        
        public static string WarningObjectFailedDisplayNameContent() {
            return Manager.GetString("Warning_Object_FailedDisplayName_Content", resourceCulture);
        }
        
        public static string WarningObjectFailedDisplayNameHeading() {
            return Manager.GetString("Warning_Object_FailedDisplayName_Heading", resourceCulture);
        }
    }
}
