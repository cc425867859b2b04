namespace Localization {
    internal partial class ResourceStrings {
        
        public static string ExperimentWarmupPeriodDescription() {
            return Manager.GetString("Experiment_WarmupPeriod_Description", resourceCulture);
        }
        
        public static string ExperimentWarmupPeriodDisplayName() {
            return Manager.GetString("Experiment_WarmupPeriod_DisplayName", resourceCulture);
        }
        
        public static string ExperimentWarmupPeriodUnitsDescription() {
            return Manager.GetString("Experiment_WarmupPeriodUnits_Description", resourceCulture);
        }
        
        public static string ExperimentWarmupPeriodUnitsDisplayName() {
            return Manager.GetString("Experiment_WarmupPeriodUnits_DisplayName", resourceCulture);
        }
        
        public static string ExperimentConstraintDescription() {
            return Manager.GetString("ExperimentConstraintDescription", resourceCulture);
        }
        
        public static string ExperimentConstraintName() {
            return Manager.GetString("ExperimentConstraintName", resourceCulture);
        }
        
        public static string ExperimentControlDescription() {
            return Manager.GetString("ExperimentControlDescription", resourceCulture);
        }
        
        public static string ExperimentControlName() {
            return Manager.GetString("ExperimentControlName", resourceCulture);
        }
        
        public static string ExperimentImportDataConnectorDescription() {
            return Manager.GetString("ExperimentImportDataConnectorDescription", resourceCulture);
        }
        
        public static string ExperimentImportDataConnectorName() {
            return Manager.GetString("ExperimentImportDataConnectorName", resourceCulture);
        }
        
        public static string ExperimentInputUncertaintyResultsOutOfDate() {
            return Manager.GetString("ExperimentInputUncertaintyResultsOutOfDate", resourceCulture);
        }
        
        public static string ExperimentName() {
            return Manager.GetString("ExperimentName", resourceCulture);
        }
        
        public static string ExperimentResponseDescriptionDescription() {
            return Manager.GetString("ExperimentResponse_Description_Description", resourceCulture);
        }
        
        public static string ExperimentResponseDescriptionDisplayName() {
            return Manager.GetString("ExperimentResponse_Description_DisplayName", resourceCulture);
        }
        
        public static string ExperimentResponseDisplayFormatDescription() {
            return Manager.GetString("ExperimentResponse_DisplayFormat_Description", resourceCulture);
        }
        
        public static string ExperimentResponseDisplayFormatDisplayName() {
            return Manager.GetString("ExperimentResponse_DisplayFormat_DisplayName", resourceCulture);
        }
        
        public static string ExperimentResponseDisplayNameDescription() {
            return Manager.GetString("ExperimentResponse_DisplayName_Description", resourceCulture);
        }
        
        public static string ExperimentResponseDisplayNameDisplayName() {
            return Manager.GetString("ExperimentResponse_DisplayName_DisplayName", resourceCulture);
        }
        
        public static string ExperimentResponseDisplayUnitsDescription() {
            return Manager.GetString("ExperimentResponse_DisplayUnits_Description", resourceCulture);
        }
        
        public static string ExperimentResponseDisplayUnitsDisplayName() {
            return Manager.GetString("ExperimentResponse_DisplayUnits_DisplayName", resourceCulture);
        }
        
        public static string ExperimentResponseExcludeNaNDescription() {
            return Manager.GetString("ExperimentResponse_ExcludeNaN_Description", resourceCulture);
        }
        
        public static string ExperimentResponseExcludeNaNDisplayName() {
            return Manager.GetString("ExperimentResponse_ExcludeNaN_DisplayName", resourceCulture);
        }
        
        public static string ExperimentResponseExpressionDescription() {
            return Manager.GetString("ExperimentResponse_Expression_Description", resourceCulture);
        }
        
        public static string ExperimentResponseExpressionDisplayName() {
            return Manager.GetString("ExperimentResponse_Expression_DisplayName", resourceCulture);
        }
        
        public static string ExperimentResponseExpressionUnitsDescription() {
            return Manager.GetString("ExperimentResponse_ExpressionUnits_Description", resourceCulture);
        }
        
        public static string ExperimentResponseExpressionUnitsDisplayName() {
            return Manager.GetString("ExperimentResponse_ExpressionUnits_DisplayName", resourceCulture);
        }
        
        public static string ExperimentResponseLowerBoundDescription() {
            return Manager.GetString("ExperimentResponse_LowerBound_Description", resourceCulture);
        }
        
        public static string ExperimentResponseLowerBoundDisplayName() {
            return Manager.GetString("ExperimentResponse_LowerBound_DisplayName", resourceCulture);
        }
        
        public static string ExperimentResponseLowerBoundUnitsDescription() {
            return Manager.GetString("ExperimentResponse_LowerBoundUnits_Description", resourceCulture);
        }
        
        public static string ExperimentResponseLowerBoundUnitsDisplayName() {
            return Manager.GetString("ExperimentResponse_LowerBoundUnits_DisplayName", resourceCulture);
        }
        
        public static string ExperimentResponseNameDescription() {
            return Manager.GetString("ExperimentResponse_Name_Description", resourceCulture);
        }
        
        public static string ExperimentResponseNameDisplayName() {
            return Manager.GetString("ExperimentResponse_Name_DisplayName", resourceCulture);
        }
        
        public static string ExperimentResponseObjectiveDescription() {
            return Manager.GetString("ExperimentResponse_Objective_Description", resourceCulture);
        }
        
        public static string ExperimentResponseObjectiveDisplayName() {
            return Manager.GetString("ExperimentResponse_Objective_DisplayName", resourceCulture);
        }
        
        public static string ExperimentResponseUnitTypeDescription() {
            return Manager.GetString("ExperimentResponse_UnitType_Description", resourceCulture);
        }
        
        public static string ExperimentResponseUnitTypeDisplayName() {
            return Manager.GetString("ExperimentResponse_UnitType_DisplayName", resourceCulture);
        }
        
        public static string ExperimentResponseUpperBoundDescription() {
            return Manager.GetString("ExperimentResponse_UpperBound_Description", resourceCulture);
        }
        
        public static string ExperimentResponseUpperBoundDisplayName() {
            return Manager.GetString("ExperimentResponse_UpperBound_DisplayName", resourceCulture);
        }
        
        public static string ExperimentResponseUpperBoundUnitsDescription() {
            return Manager.GetString("ExperimentResponse_UpperBoundUnits_Description", resourceCulture);
        }
        
        public static string ExperimentResponseUpperBoundUnitsDisplayName() {
            return Manager.GetString("ExperimentResponse_UpperBoundUnits_DisplayName", resourceCulture);
        }
        
        public static string ExperimentResponseDescription() {
            return Manager.GetString("ExperimentResponseDescription", resourceCulture);
        }
        
        public static string ExperimentResponseName() {
            return Manager.GetString("ExperimentResponseName", resourceCulture);
        }
        
        public static string ExperimentResultsOutOfDate() {
            return Manager.GetString("ExperimentResultsOutOfDate", resourceCulture);
        }
        
        public static string ExperimentScenarioClassName() {
            return Manager.GetString("ExperimentScenario_ClassName", resourceCulture);
        }
        
        public static string ExperimentScenarioNamePropertyDescription() {
            return Manager.GetString("ExperimentScenario_NameProperty_Description", resourceCulture);
        }
        
        public static string ExperimentScenarioNamePropertyName() {
            return Manager.GetString("ExperimentScenario_NameProperty_Name", resourceCulture);
        }
        
        public static string ExpiringLicenseTimeRollbackFailOpen() {
            return Manager.GetString("ExpiringLicenseTimeRollbackFailOpen", resourceCulture);
        }
        
        public static string ExportScriptDescription() {
            return Manager.GetString("ExportScript_Description", resourceCulture);
        }
        
        public static string ExportScriptErrorRunningExportScripts() {
            return Manager.GetString("ExportScript_ErrorRunningExportScripts", resourceCulture);
        }
        
        public static string ExportScriptName() {
            return Manager.GetString("ExportScript_Name", resourceCulture);
        }
        
        public static string ExportScriptOnExportAfterPlanRunDescription() {
            return Manager.GetString("ExportScript_OnExportAfterPlanRun_Description", resourceCulture);
        }
        
        public static string ExportScriptOnExportAfterPlanRunDisplayName() {
            return Manager.GetString("ExportScript_OnExportAfterPlanRun_DisplayName", resourceCulture);
        }
        
        public static string ExportScriptOnExportAfterReplicationRunDescription() {
            return Manager.GetString("ExportScript_OnExportAfterReplicationRun_Description", resourceCulture);
        }
        
        public static string ExportScriptOnExportAfterReplicationRunDisplayName() {
            return Manager.GetString("ExportScript_OnExportAfterReplicationRun_DisplayName", resourceCulture);
        }
        
        public static string ExportScriptOnExportAfterRiskAnalysisRunDescription() {
            return Manager.GetString("ExportScript_OnExportAfterRiskAnalysisRun_Description", resourceCulture);
        }
        
        public static string ExportScriptOnExportAfterRiskAnalysisRunDisplayName() {
            return Manager.GetString("ExportScript_OnExportAfterRiskAnalysisRun_DisplayName", resourceCulture);
        }
        
        public static string ExportScriptOnExportAtPlanPublishDescription() {
            return Manager.GetString("ExportScript_OnExportAtPlanPublish_Description", resourceCulture);
        }
        
        public static string ExportScriptOnExportAtPlanPublishDisplayName() {
            return Manager.GetString("ExportScript_OnExportAtPlanPublish_DisplayName", resourceCulture);
        }
        
        public static string ExportScriptOnExportAtProjectSaveDescription() {
            return Manager.GetString("ExportScript_OnExportAtProjectSave_Description", resourceCulture);
        }
        
        public static string ExportScriptOnExportAtProjectSaveDisplayName() {
            return Manager.GetString("ExportScript_OnExportAtProjectSave_DisplayName", resourceCulture);
        }
        
        public static string ExportScriptOnExportPlanAtProjectSaveDescription() {
            return Manager.GetString("ExportScript_OnExportPlanAtProjectSave_Description", resourceCulture);
        }
        
        public static string ExportScriptOnExportPlanAtProjectSaveDisplayName() {
            return Manager.GetString("ExportScript_OnExportPlanAtProjectSave_DisplayName", resourceCulture);
        }
        
        public static string ExportScriptOnManualExportDescription() {
            return Manager.GetString("ExportScript_OnManualExport_Description", resourceCulture);
        }
        
        public static string ExportScriptOnManualExportDisplayName() {
            return Manager.GetString("ExportScript_OnManualExport_DisplayName", resourceCulture);
        }
        
        public static string ExpressEdition() {
            return Manager.GetString("ExpressEdition", resourceCulture);
        }
        
        public static string ExpressEditionShort() {
            return Manager.GetString("ExpressEditionShort", resourceCulture);
        }
        
        public static string ExpressionNoValidExpression() {
            return Manager.GetString("Expression_NoValidExpression", resourceCulture);
        }
        
        public static string ExpressionRequiredValue() {
            return Manager.GetString("Expression_RequiredValue", resourceCulture);
        }
        
        public static string ExpressionFunctionClassDescription() {
            return Manager.GetString("ExpressionFunction_ClassDescription", resourceCulture);
        }
        
        public static string ExpressionFunctionClassName() {
            return Manager.GetString("ExpressionFunction_ClassName", resourceCulture);
        }
        
        public static string ExpressionFunctionDescription() {
            return Manager.GetString("ExpressionFunctionDescription", resourceCulture);
        }
        
        public static string ExpressionFunctionDescriptionDesc() {
            return Manager.GetString("ExpressionFunctionDescriptionDesc", resourceCulture);
        }
        
        public static string ExpressionFunctionExpression() {
            return Manager.GetString("ExpressionFunctionExpression", resourceCulture);
        }
        
        public static string ExpressionFunctionExpressionDesc() {
            return Manager.GetString("ExpressionFunctionExpressionDesc", resourceCulture);
        }
        
        public static string ExpressionFunctionPublic() {
            return Manager.GetString("ExpressionFunctionPublic", resourceCulture);
        }
        
        public static string ExpressionFunctionPublicDesc() {
            return Manager.GetString("ExpressionFunctionPublicDesc", resourceCulture);
        }
        
        public static string ExpressionFunctionResultType() {
            return Manager.GetString("ExpressionFunctionResultType", resourceCulture);
        }
        
        public static string ExpressionFunctionResultTypeDesc() {
            return Manager.GetString("ExpressionFunctionResultTypeDesc", resourceCulture);
        }
        
        public static string ExpressionFunctionUnitType() {
            return Manager.GetString("ExpressionFunctionUnitType", resourceCulture);
        }
        
        public static string ExpressionFunctionUnitTypeDesc() {
            return Manager.GetString("ExpressionFunctionUnitTypeDesc", resourceCulture);
        }
        
        public static string ExpressionPropertyClassName() {
            return Manager.GetString("ExpressionProperty_ClassName", resourceCulture);
        }
        
        public static string ExpressionPropertyForeignStatesDescription() {
            return Manager.GetString("ExpressionProperty_ForeignStatesDescription", resourceCulture);
        }
        
        public static string ExpressionPropertyForeignStatesName() {
            return Manager.GetString("ExpressionProperty_ForeignStatesName", resourceCulture);
        }
        
        public static string ExpressionPropertyLongDescription() {
            return Manager.GetString("ExpressionProperty_LongDescription", resourceCulture);
        }
        
        public static string ExpressionPropertyShortDescription() {
            return Manager.GetString("ExpressionProperty_ShortDescription", resourceCulture);
        }
        
        public static string ExpressionUnitSubTypeDescription() {
            return Manager.GetString("ExpressionUnitSubTypeDescription", resourceCulture);
        }
        
        public static string ExpressionUnitSubTypeName() {
            return Manager.GetString("ExpressionUnitSubTypeName", resourceCulture);
        }
        
        public static string ExpressionUnitTypeItemDescription() {
            return Manager.GetString("ExpressionUnitTypeItemDescription", resourceCulture);
        }
        
        public static string ExpressionUnitTypeItemName() {
            return Manager.GetString("ExpressionUnitTypeItemName", resourceCulture);
        }
        
        public static string ExternalNodeContainerNameDescription() {
            return Manager.GetString("ExternalNode_ContainerName_Description", resourceCulture);
        }
        
        public static string ExternalNodeContainerNameDisplayName() {
            return Manager.GetString("ExternalNode_ContainerName_DisplayName", resourceCulture);
        }
        
        public static string ExternalNodeInitialPropertyValuesDescription() {
            return Manager.GetString("ExternalNode_InitialPropertyValuesDescription", resourceCulture);
        }
        
        public static string ExternalNodeInitialPropertyValuesName() {
            return Manager.GetString("ExternalNode_InitialPropertyValuesName", resourceCulture);
        }
        
        public static string ExternalNodeInputLocationTypeDescription() {
            return Manager.GetString("ExternalNode_InputLocationType_Description", resourceCulture);
        }
        
        public static string ExternalNodeInputLocationTypeDisplayName() {
            return Manager.GetString("ExternalNode_InputLocationType_DisplayName", resourceCulture);
        }
        
        public static string ExternalNodeNodeClassNameDescription() {
            return Manager.GetString("ExternalNode_NodeClassName_Description", resourceCulture);
        }
        
        public static string ExternalNodeNodeClassNameDisplayName() {
            return Manager.GetString("ExternalNode_NodeClassName_DisplayName", resourceCulture);
        }
        
        public static string ExternalNodeNodeNameDescription() {
            return Manager.GetString("ExternalNode_NodeName_Description", resourceCulture);
        }
        
        public static string ExternalNodeNodeNameDisplayName() {
            return Manager.GetString("ExternalNode_NodeName_DisplayName", resourceCulture);
        }
        
        public static string ExternalNodeStationNameDescription() {
            return Manager.GetString("ExternalNode_StationName_Description", resourceCulture);
        }
        
        public static string ExternalNodeStationNameDisplayName() {
            return Manager.GetString("ExternalNode_StationName_DisplayName", resourceCulture);
        }
        
        public static string ExternalNodeName() {
            return Manager.GetString("ExternalNodeName", resourceCulture);
        }
        
        public static string ExternalNodePropertyClassDescription() {
            return Manager.GetString("ExternalNodeProperty_ClassDescription", resourceCulture);
        }
        
        public static string ExternalNodePropertyClassName() {
            return Manager.GetString("ExternalNodeProperty_ClassName", resourceCulture);
        }
        
        public static string FailFailureNameDescription() {
            return Manager.GetString("Fail_FailureName_Description", resourceCulture);
        }
        
        public static string FailFailureNameDisplayName() {
            return Manager.GetString("Fail_FailureName_DisplayName", resourceCulture);
        }
        
        public static string FailTokenWaitActionDescription() {
            return Manager.GetString("Fail_TokenWaitAction_Description", resourceCulture);
        }
        
        public static string FailTokenWaitActionDisplayName() {
            return Manager.GetString("Fail_TokenWaitAction_DisplayName", resourceCulture);
        }
        
        public static string FailedToLoadLibraryWithSameId() {
            return Manager.GetString("FailedToLoadLibraryWithSameId", resourceCulture);
        }
        
        public static string FailureActiveDescription() {
            return Manager.GetString("Failure_Active_Description", resourceCulture);
        }
        
        public static string FailureAverageDowntimeDescription() {
            return Manager.GetString("Failure_AverageDowntime_Description", resourceCulture);
        }
        
        public static string FailureLastOccurrenceStartTimeDescription() {
            return Manager.GetString("Failure_LastOccurrenceStartTime_Description", resourceCulture);
        }
        
        public static string FailureMaximumDowntimeDescription() {
            return Manager.GetString("Failure_MaximumDowntime_Description", resourceCulture);
        }
        
        public static string FailureMinimumDowntimeDescription() {
            return Manager.GetString("Failure_MinimumDowntime_Description", resourceCulture);
        }
        
        public static string FailureNumberOccurrencesDescription() {
            return Manager.GetString("Failure_NumberOccurrences_Description", resourceCulture);
        }
        
        public static string FailureOnFailedProcessDescription() {
            return Manager.GetString("Failure_OnFailedProcess_Description", resourceCulture);
        }
        
        public static string FailureOnFailedProcessDisplayName() {
            return Manager.GetString("Failure_OnFailedProcess_DisplayName", resourceCulture);
        }
        
        public static string FailureOnRepairedProcessDescription() {
            return Manager.GetString("Failure_OnRepairedProcess_Description", resourceCulture);
        }
        
        public static string FailureOnRepairedProcessDisplayName() {
            return Manager.GetString("Failure_OnRepairedProcess_DisplayName", resourceCulture);
        }
        
        public static string FeedforwardNeuralNetworkModelDescription() {
            return Manager.GetString("FeedforwardNeuralNetworkModel_Description", resourceCulture);
        }
        
        public static string FeedforwardNeuralNetworkModelName() {
            return Manager.GetString("FeedforwardNeuralNetworkModel_Name", resourceCulture);
        }
        
        public static string FileConnectionDescriptionProperty() {
            return Manager.GetString("FileConnectionDescriptionProperty", resourceCulture);
        }
        
        public static string FileConnectionDescriptionPropertyDesc() {
            return Manager.GetString("FileConnectionDescriptionPropertyDesc", resourceCulture);
        }
        
        public static string FileConnectionNameProperty() {
            return Manager.GetString("FileConnectionNameProperty", resourceCulture);
        }
        
        public static string FileConnectionNamePropertyDesc() {
            return Manager.GetString("FileConnectionNamePropertyDesc", resourceCulture);
        }
        
        public static string FileStoreDescriptorGroup() {
            return Manager.GetString("FileStoreDescriptor_Group", resourceCulture);
        }
        
        public static string FileStoreDescriptorObjectType() {
            return Manager.GetString("FileStoreDescriptor_ObjectType", resourceCulture);
        }
        
        public static string FindEndingIndexDescription() {
            return Manager.GetString("Find_EndingIndex_Description", resourceCulture);
        }
        
        public static string FindEndingIndexDisplayName() {
            return Manager.GetString("Find_EndingIndex_DisplayName", resourceCulture);
        }
        
        public static string FindFoundExitDescription() {
            return Manager.GetString("Find_FoundExit_Description", resourceCulture);
        }
        
        public static string FindFoundExitDisplayName() {
            return Manager.GetString("Find_FoundExit_DisplayName", resourceCulture);
        }
        
        public static string FindIndexVariableNameDescription() {
            return Manager.GetString("Find_IndexVariableName_Description", resourceCulture);
        }
        
        public static string FindIndexVariableNameDisplayName() {
            return Manager.GetString("Find_IndexVariableName_DisplayName", resourceCulture);
        }
        
        public static string FindIndexVariablesDescription() {
            return Manager.GetString("Find_IndexVariables_Description", resourceCulture);
        }
        
        public static string FindIndexVariablesDisplayName() {
            return Manager.GetString("Find_IndexVariables_DisplayName", resourceCulture);
        }
        
        public static string FindNotFoundExitDescription() {
            return Manager.GetString("Find_NotFoundExit_Description", resourceCulture);
        }
        
        public static string FindNotFoundExitDisplayName() {
            return Manager.GetString("Find_NotFoundExit_DisplayName", resourceCulture);
        }
        
        public static string FindSearchExpressionDescription() {
            return Manager.GetString("Find_SearchExpression_Description", resourceCulture);
        }
        
        public static string FindSearchExpressionDisplayName() {
            return Manager.GetString("Find_SearchExpression_DisplayName", resourceCulture);
        }
        
        public static string FindSearchTypeDescription() {
            return Manager.GetString("Find_SearchType_Description", resourceCulture);
        }
        
        public static string FindSearchTypeDisplayName() {
            return Manager.GetString("Find_SearchType_DisplayName", resourceCulture);
        }
        
        public static string FindStartingIndexDescription() {
            return Manager.GetString("Find_StartingIndex_Description", resourceCulture);
        }
        
        public static string FindStartingIndexDisplayName() {
            return Manager.GetString("Find_StartingIndex_DisplayName", resourceCulture);
        }
        
        public static string FireEventNameDescription() {
            return Manager.GetString("Fire_EventName_Description", resourceCulture);
        }
        
        public static string FireEventNameDisplayName() {
            return Manager.GetString("Fire_EventName_DisplayName", resourceCulture);
        }
        
        public static string FirstOrderStateClassDescription() {
            return Manager.GetString("FirstOrderState_ClassDescription", resourceCulture);
        }
        
        public static string FirstOrderStateClassName() {
            return Manager.GetString("FirstOrderState_ClassName", resourceCulture);
        }
        
        public static string FirstOrderStatePropertyDescriptionInitialRateValue() {
            return Manager.GetString("FirstOrderState_PropertyDescription_InitialRateValue", resourceCulture);
        }
        
        public static string FirstOrderStatePropertyNameInitialRateValue() {
            return Manager.GetString("FirstOrderState_PropertyName_InitialRateValue", resourceCulture);
        }
        
        public static string FixedExpectedOperationTimeForDescription() {
            return Manager.GetString("Fixed_ExpectedOperationTimeFor_Description", resourceCulture);
        }
        
        public static string FixedExpectedSetupTimeForDescription() {
            return Manager.GetString("Fixed_ExpectedSetupTimeFor_Description", resourceCulture);
        }
        
        public static string FixedInventoryDescription() {
            return Manager.GetString("Fixed_Inventory_Description", resourceCulture);
        }
        
        public static System.Drawing.Bitmap FixedModelLargeImage() {
            object obj = Manager.GetObject("FixedModelLarge", resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        public static string FixedObjectExpectedOperationTimeExpressionDescription() {
            return Manager.GetString("FixedObject_ExpectedOperationTimeExpression_Description", resourceCulture);
        }
        
        public static string FixedObjectExpectedOperationTimeExpressionDisplayName() {
            return Manager.GetString("FixedObject_ExpectedOperationTimeExpression_DisplayName", resourceCulture);
        }
        
        public static string FixedObjectExpectedSetupTimeExpressionDescription() {
            return Manager.GetString("FixedObject_ExpectedSetupTimeExpression_Description", resourceCulture);
        }
        
        public static string FixedObjectExpectedSetupTimeExpressionDisplayName() {
            return Manager.GetString("FixedObject_ExpectedSetupTimeExpression_DisplayName", resourceCulture);
        }
        
        public static string FixedObjectTransferInConditionDescription() {
            return Manager.GetString("FixedObject_TransferInCondition_Description", resourceCulture);
        }
        
        public static string FixedObjectTransferInConditionDisplayName() {
            return Manager.GetString("FixedObject_TransferInCondition_DisplayName", resourceCulture);
        }
        
        public static string FixedObjectTransferInConstraintsTypeDescription() {
            return Manager.GetString("FixedObject_TransferInConstraintsType_Description", resourceCulture);
        }
        
        public static string FixedObjectTransferInConstraintsTypeDisplayName() {
            return Manager.GetString("FixedObject_TransferInConstraintsType_DisplayName", resourceCulture);
        }
        
        public static string FixedObjectTransferOutConditionDescription() {
            return Manager.GetString("FixedObject_TransferOutCondition_Description", resourceCulture);
        }
        
        public static string FixedObjectTransferOutConditionDisplayName() {
            return Manager.GetString("FixedObject_TransferOutCondition_DisplayName", resourceCulture);
        }
        
        public static string FixedObjectTransferOutConstraintsTypeDescription() {
            return Manager.GetString("FixedObject_TransferOutConstraintsType_Description", resourceCulture);
        }
        
        public static string FixedObjectTransferOutConstraintsTypeDisplayName() {
            return Manager.GetString("FixedObject_TransferOutConstraintsType_DisplayName", resourceCulture);
        }
        
        public static string FloatingPointComparisonWarningContent() {
            return Manager.GetString("FloatingPointComparisonWarning_Content", resourceCulture);
        }
        
        public static string FloatingPointComparisonWarningHeading() {
            return Manager.GetString("FloatingPointComparisonWarning_Heading", resourceCulture);
        }
        
        public static string ForeignKeyPropDescription() {
            return Manager.GetString("ForeignKeyPropDescription", resourceCulture);
        }
        
        public static string ForeignKeyPropName() {
            return Manager.GetString("ForeignKeyPropName", resourceCulture);
        }
        
        public static string ForeignKeyStateClassDescription() {
            return Manager.GetString("ForeignKeyState_ClassDescription", resourceCulture);
        }
        
        public static string ForeignKeyStateClassName() {
            return Manager.GetString("ForeignKeyState_ClassName", resourceCulture);
        }
        
        public static string FreezePeriodDesc() {
            return Manager.GetString("FreezePeriod_Desc", resourceCulture);
        }
        
        public static string FreezePeriodName() {
            return Manager.GetString("FreezePeriod_Name", resourceCulture);
        }
        
        public static string GridDataAddInDescriptorObjectType() {
            return Manager.GetString("GridDataAddInDescriptor_ObjectType", resourceCulture);
        }
        
        public static string GridDataExporterDescriptorGroup() {
            return Manager.GetString("GridDataExporterDescriptor_Group", resourceCulture);
        }
        
        public static string GridDataImporterDescriptorGroup() {
            return Manager.GetString("GridDataImporterDescriptor_Group", resourceCulture);
        }
        
        public static string IconProp() {
            return Manager.GetString("IconProp", resourceCulture);
        }
        
        public static string ImportScriptDescription() {
            return Manager.GetString("ImportScript_Description", resourceCulture);
        }
        
        public static string ImportScriptError() {
            return Manager.GetString("ImportScript_Error", resourceCulture);
        }
        
        public static string ImportScriptName() {
            return Manager.GetString("ImportScript_Name", resourceCulture);
        }
        
        public static string ImportScriptParametersDescription() {
            return Manager.GetString("ImportScript_Parameters_Description", resourceCulture);
        }
        
        public static string ImportScriptParametersRepeatGroupKeyDescription() {
            return Manager.GetString("ImportScript_ParametersRepeatGroup_Key_Description", resourceCulture);
        }
        
        public static string ImportScriptParametersRepeatGroupKeyDisplayName() {
            return Manager.GetString("ImportScript_ParametersRepeatGroup_Key_DisplayName", resourceCulture);
        }
        
        public static string ImportScriptParametersRepeatGroupValueDescription() {
            return Manager.GetString("ImportScript_ParametersRepeatGroup_Value_Description", resourceCulture);
        }
        
        public static string ImportScriptParametersRepeatGroupValueDisplayName() {
            return Manager.GetString("ImportScript_ParametersRepeatGroup_Value_DisplayName", resourceCulture);
        }
        
        public static string ImportScriptRunFrequencyDescription() {
            return Manager.GetString("ImportScript_RunFrequency_Description", resourceCulture);
        }
        
        public static string ImportScriptRunFrequencyDisplayName() {
            return Manager.GetString("ImportScript_RunFrequency_DisplayName", resourceCulture);
        }
        
        public static string IndexProperty() {
            return Manager.GetString("IndexProperty", resourceCulture);
        }
        
        public static string IndexPropertyDesc() {
            return Manager.GetString("IndexPropertyDesc", resourceCulture);
        }
        
        public static string InitialPropertyValuesCollectionName() {
            return Manager.GetString("InitialPropertyValuesCollectionName", resourceCulture);
        }
        
        public static string InitialPropertyValuesWithParentCollectionName() {
            return Manager.GetString("InitialPropertyValuesWithParentCollectionName", resourceCulture);
        }
        
        public static string InitialValuePropertyNameDescription() {
            return Manager.GetString("InitialValue_PropertyNameDescription", resourceCulture);
        }
        
        public static string InitialValuePropertyNameName() {
            return Manager.GetString("InitialValue_PropertyNameName", resourceCulture);
        }
        
        public static string InitialValueValueDescription() {
            return Manager.GetString("InitialValue_ValueDescription", resourceCulture);
        }
        
        public static string InitialValueValueName() {
            return Manager.GetString("InitialValue_ValueName", resourceCulture);
        }
    }
}
