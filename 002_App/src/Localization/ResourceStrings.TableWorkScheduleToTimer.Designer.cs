namespace Localization {
    internal partial class ResourceStrings {
            public static string TableWorkScheduleExceptionCostMultiplierDesc() {
                return Manager.GetString("TableWorkSchedule_ExceptionCostMultiplierDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleExceptionEndDateTime() {
                return Manager.GetString("TableWorkSchedule_ExceptionEndDateTime", resourceCulture);
            }
            
            public static string TableWorkScheduleExceptionEndDateTimeDesc() {
                return Manager.GetString("TableWorkSchedule_ExceptionEndDateTimeDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleExceptionStartDateTime() {
                return Manager.GetString("TableWorkSchedule_ExceptionStartDateTime", resourceCulture);
            }
            
            public static string TableWorkScheduleExceptionStartDateTimeDesc() {
                return Manager.GetString("TableWorkSchedule_ExceptionStartDateTimeDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleExceptionTableName() {
                return Manager.GetString("TableWorkSchedule_ExceptionTableName", resourceCulture);
            }
            
            public static string TableWorkScheduleExceptionTableNameDesc() {
                return Manager.GetString("TableWorkSchedule_ExceptionTableNameDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleExceptionValue() {
                return Manager.GetString("TableWorkSchedule_ExceptionValue", resourceCulture);
            }
            
            public static string TableWorkScheduleExceptionValueDesc() {
                return Manager.GetString("TableWorkSchedule_ExceptionValueDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleGridDescription() {
                return Manager.GetString("TableWorkSchedule_GridDescription", resourceCulture);
            }
            
            public static string TableWorkScheduleName() {
                return Manager.GetString("TableWorkSchedule_Name", resourceCulture);
            }
            
            public static string TableWorkScheduleNameDesc() {
                return Manager.GetString("TableWorkSchedule_NameDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleOffsetCalculationType() {
                return Manager.GetString("TableWorkSchedule_OffsetCalculationType", resourceCulture);
            }
            
            public static string TableWorkScheduleOffsetCalculationTypeDesc() {
                return Manager.GetString("TableWorkSchedule_OffsetCalculationTypeDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeating() {
                return Manager.GetString("TableWorkSchedule_Repeating", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingDesc() {
                return Manager.GetString("TableWorkSchedule_RepeatingDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingInterval() {
                return Manager.GetString("TableWorkSchedule_RepeatingInterval", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingIntervalDesc() {
                return Manager.GetString("TableWorkSchedule_RepeatingIntervalDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingIntervalUnits() {
                return Manager.GetString("TableWorkSchedule_RepeatingIntervalUnits", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingIntervalUnitsDesc() {
                return Manager.GetString("TableWorkSchedule_RepeatingIntervalUnitsDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingStartDateTime() {
                return Manager.GetString("TableWorkSchedule_RepeatingStartDateTime", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingStartDateTimeDesc() {
                return Manager.GetString("TableWorkSchedule_RepeatingStartDateTimeDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingStartDateTimeExpression() {
                return Manager.GetString("TableWorkSchedule_RepeatingStartDateTimeExpression", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingStartDateTimeExpressionDesc() {
                return Manager.GetString("TableWorkSchedule_RepeatingStartDateTimeExpressionDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingStartOffset() {
                return Manager.GetString("TableWorkSchedule_RepeatingStartOffset", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingStartOffsetDesc() {
                return Manager.GetString("TableWorkSchedule_RepeatingStartOffsetDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingStartType() {
                return Manager.GetString("TableWorkSchedule_RepeatingStartType", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingStartTypeFromDateTime() {
                return Manager.GetString("TableWorkSchedule_RepeatingStartType_FromDateTime", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingStartTypeFromExpression() {
                return Manager.GetString("TableWorkSchedule_RepeatingStartType_FromExpression", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingStartTypeFromFirstSunday() {
                return Manager.GetString("TableWorkSchedule_RepeatingStartType_FromFirstSunday", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingStartTypeFromStartOfSimulation() {
                return Manager.GetString("TableWorkSchedule_RepeatingStartType_FromStartOfSimulation", resourceCulture);
            }
            
            public static string TableWorkScheduleRepeatingStartTypeDesc() {
                return Manager.GetString("TableWorkSchedule_RepeatingStartTypeDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleStartDateTime() {
                return Manager.GetString("TableWorkSchedule_StartDateTime", resourceCulture);
            }
            
            public static string TableWorkScheduleStartDateTimeDesc() {
                return Manager.GetString("TableWorkSchedule_StartDateTimeDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleTableName() {
                return Manager.GetString("TableWorkSchedule_TableName", resourceCulture);
            }
            
            public static string TableWorkScheduleTableNameDesc() {
                return Manager.GetString("TableWorkSchedule_TableNameDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleValue() {
                return Manager.GetString("TableWorkSchedule_Value", resourceCulture);
            }
            
            public static string TableWorkScheduleValueDesc() {
                return Manager.GetString("TableWorkSchedule_ValueDesc", resourceCulture);
            }
            
            public static string TableWorkScheduleGroup() {
                return Manager.GetString("TableWorkScheduleGroup", resourceCulture);
            }
            
            public static string TableWorkScheduleObjectType() {
                return Manager.GetString("TableWorkScheduleObjectType", resourceCulture);
            }
            
            public static string TableWorkScheduleSummary() {
                return Manager.GetString("TableWorkScheduleSummary", resourceCulture);
            }
            
            public static string TableWorkScheduleSummaryWithException() {
                return Manager.GetString("TableWorkScheduleSummary_WithException", resourceCulture);
            }
            
            public static string TableWorkScheduleSummaryUnspecified() {
                return Manager.GetString("TableWorkScheduleSummaryUnspecified", resourceCulture);
            }
            
            public static string TallyNumberOfObservationsDescription() {
                return Manager.GetString("Tally_NumberOfObservations_Description", resourceCulture);
            }
            
            public static string TallyNumberOfObservationsDisplayName() {
                return Manager.GetString("Tally_NumberOfObservations_DisplayName", resourceCulture);
            }
            
            public static string TallyTalliesDescription() {
                return Manager.GetString("Tally_Tallies_Description", resourceCulture);
            }
            
            public static string TallyTalliesDisplayName() {
                return Manager.GetString("Tally_Tallies_DisplayName", resourceCulture);
            }
            
            public static string TallyTallyStatisticNameDescription() {
                return Manager.GetString("Tally_TallyStatisticName_Description", resourceCulture);
            }
            
            public static string TallyTallyStatisticNameDisplayName() {
                return Manager.GetString("Tally_TallyStatisticName_DisplayName", resourceCulture);
            }
            
            public static string TallyValueExpressionDescription() {
                return Manager.GetString("Tally_ValueExpression_Description", resourceCulture);
            }
            
            public static string TallyValueExpressionDisplayName() {
                return Manager.GetString("Tally_ValueExpression_DisplayName", resourceCulture);
            }
            
            public static string TallyValueTypeDescription() {
                return Manager.GetString("Tally_ValueType_Description", resourceCulture);
            }
            
            public static string TallyValueTypeDisplayName() {
                return Manager.GetString("Tally_ValueType_DisplayName", resourceCulture);
            }
            
            public static string TallyObservationLogExpressionPropertyDescriptionExpression() {
                return Manager.GetString("TallyObservationLogExpression_PropertyDescription_Expression", resourceCulture);
            }
            
            public static string TallyObservationLogExpressionWarningContent() {
                return Manager.GetString("TallyObservationLogExpressionWarningContent", resourceCulture);
            }
            
            public static string TallyObservationLogExpressionWarningHeading() {
                return Manager.GetString("TallyObservationLogExpressionWarningHeading", resourceCulture);
            }
            
            public static string TallyStatisticAverageDescription() {
                return Manager.GetString("TallyStatistic_Average_Description", resourceCulture);
            }
            
            public static string TallyStatisticCategoryDescription() {
                return Manager.GetString("TallyStatistic_Category_Description", resourceCulture);
            }
            
            public static string TallyStatisticCategoryDisplayName() {
                return Manager.GetString("TallyStatistic_Category_DisplayName", resourceCulture);
            }
            
            public static string TallyStatisticConfidenceLevelDescription() {
                return Manager.GetString("TallyStatistic_ConfidenceLevel_Description", resourceCulture);
            }
            
            public static string TallyStatisticConfidenceLevelDisplayName() {
                return Manager.GetString("TallyStatistic_ConfidenceLevel_DisplayName", resourceCulture);
            }
            
            public static string TallyStatisticDataItemDescription() {
                return Manager.GetString("TallyStatistic_DataItem_Description", resourceCulture);
            }
            
            public static string TallyStatisticDataItemDisplayName() {
                return Manager.GetString("TallyStatistic_DataItem_DisplayName", resourceCulture);
            }
            
            public static string TallyStatisticDataSourceDescription() {
                return Manager.GetString("TallyStatistic_DataSource_Description", resourceCulture);
            }
            
            public static string TallyStatisticDataSourceDisplayName() {
                return Manager.GetString("TallyStatistic_DataSource_DisplayName", resourceCulture);
            }
            
            public static string TallyStatisticHalfWidthDescription() {
                return Manager.GetString("TallyStatistic_HalfWidth_Description", resourceCulture);
            }
            
            public static string TallyStatisticLastRecordedValueDescription() {
                return Manager.GetString("TallyStatistic_LastRecordedValue_Description", resourceCulture);
            }
            
            public static string TallyStatisticLogObservationsDescription() {
                return Manager.GetString("TallyStatistic_LogObservations_Description", resourceCulture);
            }
            
            public static string TallyStatisticLogObservationsDisplayName() {
                return Manager.GetString("TallyStatistic_LogObservations_DisplayName", resourceCulture);
            }
            
            public static string TallyStatisticMaximumDescription() {
                return Manager.GetString("TallyStatistic_Maximum_Description", resourceCulture);
            }
            
            public static string TallyStatisticMinimumDescription() {
                return Manager.GetString("TallyStatistic_Minimum_Description", resourceCulture);
            }
            
            public static string TallyStatisticNumberObservationsDescription() {
                return Manager.GetString("TallyStatistic_NumberObservations_Description", resourceCulture);
            }
            
            public static string TallyStatisticStoppingConditionDescription() {
                return Manager.GetString("TallyStatistic_StoppingCondition_Description", resourceCulture);
            }
            
            public static string TallyStatisticStoppingConditionDisplayName() {
                return Manager.GetString("TallyStatistic_StoppingCondition_DisplayName", resourceCulture);
            }
            
            public static string TallyStatisticUnitTypeDescription() {
                return Manager.GetString("TallyStatistic_UnitType_Description", resourceCulture);
            }
            
            public static string TallyStatisticUnitTypeDisplayName() {
                return Manager.GetString("TallyStatistic_UnitType_DisplayName", resourceCulture);
            }
            
            public static string TargetAboveBoundsStatusDefault() {
                return Manager.GetString("Target_AboveBoundsStatus_Default", resourceCulture);
            }
            
            public static string TargetBelowBoundsStatusDefault() {
                return Manager.GetString("Target_BelowBoundsStatus_Default", resourceCulture);
            }
            
            public static string TargetClassName() {
                return Manager.GetString("Target_ClassName", resourceCulture);
            }
            
            public static string TargetDescription() {
                return Manager.GetString("Target_Description", resourceCulture);
            }
            
            public static string TargetFalseStatusDefault() {
                return Manager.GetString("Target_FalseStatus_Default", resourceCulture);
            }
            
            public static string TargetNoValueStatusDefault() {
                return Manager.GetString("Target_NoValueStatus_Default", resourceCulture);
            }
            
            public static string TargetTrueStatusDefault() {
                return Manager.GetString("Target_TrueStatus_Default", resourceCulture);
            }
            
            public static string TargetWithinBoundsStatusDefault() {
                return Manager.GetString("Target_WithinBoundsStatus_Default", resourceCulture);
            }
            
            public static string TargetRiskValueDetails() {
                return Manager.GetString("TargetRiskValueDetails", resourceCulture);
            }
            
            public static string TargetRiskWithinBoundsDetails() {
                return Manager.GetString("TargetRiskWithinBoundsDetails", resourceCulture);
            }
            
            public static string TaskAssociatedObjectDescription() {
                return Manager.GetString("Task_AssociatedObject_Description", resourceCulture);
            }
            
            public static string TaskDescription() {
                return Manager.GetString("Task_Description", resourceCulture);
            }
            
            public static string TaskExecutionIDDescription() {
                return Manager.GetString("Task_ExecutionID_Description", resourceCulture);
            }
            
            public static string TaskIDNumberDescription() {
                return Manager.GetString("Task_IDNumber_Description", resourceCulture);
            }
            
            public static string TaskNameDescription() {
                return Manager.GetString("Task_Name_Description", resourceCulture);
            }
            
            public static string TaskPrimaryTokenDescription() {
                return Manager.GetString("Task_PrimaryToken_Description", resourceCulture);
            }
            
            public static string TaskSeizedResourcesAggregateEfficiencyDescription() {
                return Manager.GetString("Task_SeizedResources_AggregateEfficiency_Description", resourceCulture);
            }
            
            public static string TaskSeizedResourcesCapacitySeizedOfDescription() {
                return Manager.GetString("Task_SeizedResources_CapacitySeizedOf_Description", resourceCulture);
            }
            
            public static string TaskSeizedResourcesContainsDescription() {
                return Manager.GetString("Task_SeizedResources_Contains_Description", resourceCulture);
            }
            
            public static string TaskSeizedResourcesDescription() {
                return Manager.GetString("Task_SeizedResources_Description", resourceCulture);
            }
            
            public static string TaskSeizedResourcesFirstItemDescription() {
                return Manager.GetString("Task_SeizedResources_FirstItem_Description", resourceCulture);
            }
            
            public static string TaskSeizedResourcesIndexOfItemDescription() {
                return Manager.GetString("Task_SeizedResources_IndexOfItem_Description", resourceCulture);
            }
            
            public static string TaskSeizedResourcesItemAtIndexDescription() {
                return Manager.GetString("Task_SeizedResources_ItemAtIndex_Description", resourceCulture);
            }
            
            public static string TaskSeizedResourcesLastItemDescription() {
                return Manager.GetString("Task_SeizedResources_LastItem_Description", resourceCulture);
            }
            
            public static string TaskSeizedResourcesNumberItemsDescription() {
                return Manager.GetString("Task_SeizedResources_NumberItems_Description", resourceCulture);
            }
            
            public static string TaskSequenceNumberDescription() {
                return Manager.GetString("Task_SequenceNumber_Description", resourceCulture);
            }
            
            public static string TaskTimeInProcessDescription() {
                return Manager.GetString("Task_TimeInProcess_Description", resourceCulture);
            }
            
            public static string TaskTimeStartedDescription() {
                return Manager.GetString("Task_TimeStarted_Description", resourceCulture);
            }
            
            public static string TaskDependencyPropertyClassName() {
                return Manager.GetString("TaskDependencyProperty_ClassName", resourceCulture);
            }
            
            public static string TaskDependencyPropertyLongDescription() {
                return Manager.GetString("TaskDependencyProperty_LongDescription", resourceCulture);
            }
            
            public static string TaskDependencyPropertyShortDescription() {
                return Manager.GetString("TaskDependencyProperty_ShortDescription", resourceCulture);
            }
            
            public static string TaskLogExpressionPropertyDescriptionExpression() {
                return Manager.GetString("TaskLogExpression_PropertyDescription_Expression", resourceCulture);
            }
            
            public static string TaskLogExpressionWarningContent() {
                return Manager.GetString("TaskLogExpressionWarningContent", resourceCulture);
            }
            
            public static string TaskLogExpressionWarningHeading() {
                return Manager.GetString("TaskLogExpressionWarningHeading", resourceCulture);
            }
            
            public static string TaskSequenceInvalidTaskDependencyNotificationTypeDescription() {
                return Manager.GetString("TaskSequence_InvalidTaskDependencyNotificationType_Description", resourceCulture);
            }
            
            public static string TaskSequenceInvalidTaskDependencyNotificationTypeDisplayName() {
                return Manager.GetString("TaskSequence_InvalidTaskDependencyNotificationType_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceLogTasksDescription() {
                return Manager.GetString("TaskSequence_LogTasks_Description", resourceCulture);
            }
            
            public static string TaskSequenceLogTasksDisplayName() {
                return Manager.GetString("TaskSequence_LogTasks_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceLoopbackBranchesDescription() {
                return Manager.GetString("TaskSequence_LoopbackBranches_Description", resourceCulture);
            }
            
            public static string TaskSequenceLoopbackBranchesDisplayName() {
                return Manager.GetString("TaskSequence_LoopbackBranches_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceLoopbackBranchTypeDescription() {
                return Manager.GetString("TaskSequence_LoopbackBranchType_Description", resourceCulture);
            }
            
            public static string TaskSequenceLoopbackBranchTypeDisplayName() {
                return Manager.GetString("TaskSequence_LoopbackBranchType_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceLoopbackConditionOrProbabilityDescription() {
                return Manager.GetString("TaskSequence_LoopbackConditionOrProbability_Description", resourceCulture);
            }
            
            public static string TaskSequenceLoopbackConditionOrProbabilityDisplayName() {
                return Manager.GetString("TaskSequence_LoopbackConditionOrProbability_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceLoopbackFromTaskIDNumberDescription() {
                return Manager.GetString("TaskSequence_LoopbackFromTaskIDNumber_Description", resourceCulture);
            }
            
            public static string TaskSequenceLoopbackFromTaskIDNumberDisplayName() {
                return Manager.GetString("TaskSequence_LoopbackFromTaskIDNumber_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceLoopbackFromTaskSequenceNumberDescription() {
                return Manager.GetString("TaskSequence_LoopbackFromTaskSequenceNumber_Description", resourceCulture);
            }
            
            public static string TaskSequenceLoopbackFromTaskSequenceNumberDisplayName() {
                return Manager.GetString("TaskSequence_LoopbackFromTaskSequenceNumber_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceLoopbackToTaskIDNumberDescription() {
                return Manager.GetString("TaskSequence_LoopbackToTaskIDNumber_Description", resourceCulture);
            }
            
            public static string TaskSequenceLoopbackToTaskIDNumberDisplayName() {
                return Manager.GetString("TaskSequence_LoopbackToTaskIDNumber_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceLoopbackToTaskSequenceNumberDescription() {
                return Manager.GetString("TaskSequence_LoopbackToTaskSequenceNumber_Description", resourceCulture);
            }
            
            public static string TaskSequenceLoopbackToTaskSequenceNumberDisplayName() {
                return Manager.GetString("TaskSequence_LoopbackToTaskSequenceNumber_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceTaskAutoCancelTriggerDescription() {
                return Manager.GetString("TaskSequence_TaskAutoCancelTrigger_Description", resourceCulture);
            }
            
            public static string TaskSequenceTaskAutoCancelTriggerDisplayName() {
                return Manager.GetString("TaskSequence_TaskAutoCancelTrigger_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceTaskBranchTypeDescription() {
                return Manager.GetString("TaskSequence_TaskBranchType_Description", resourceCulture);
            }
            
            public static string TaskSequenceTaskBranchTypeDisplayName() {
                return Manager.GetString("TaskSequence_TaskBranchType_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceTaskConditionOrProbabilityDescription() {
                return Manager.GetString("TaskSequence_TaskConditionOrProbability_Description", resourceCulture);
            }
            
            public static string TaskSequenceTaskConditionOrProbabilityDisplayName() {
                return Manager.GetString("TaskSequence_TaskConditionOrProbability_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceTaskIDNumberDescription() {
                return Manager.GetString("TaskSequence_TaskIDNumber_Description", resourceCulture);
            }
            
            public static string TaskSequenceTaskIDNumberDisplayName() {
                return Manager.GetString("TaskSequence_TaskIDNumber_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceTaskImmediatePredecessorsDescription() {
                return Manager.GetString("TaskSequence_TaskImmediatePredecessors_Description", resourceCulture);
            }
            
            public static string TaskSequenceTaskImmediatePredecessorsDisplayName() {
                return Manager.GetString("TaskSequence_TaskImmediatePredecessors_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceTaskImmediateSuccessorsDescription() {
                return Manager.GetString("TaskSequence_TaskImmediateSuccessors_Description", resourceCulture);
            }
            
            public static string TaskSequenceTaskImmediateSuccessorsDisplayName() {
                return Manager.GetString("TaskSequence_TaskImmediateSuccessors_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceTaskNameDescription() {
                return Manager.GetString("TaskSequence_TaskName_Description", resourceCulture);
            }
            
            public static string TaskSequenceTaskNameDisplayName() {
                return Manager.GetString("TaskSequence_TaskName_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceTaskPrecedenceMethodDescription() {
                return Manager.GetString("TaskSequence_TaskPrecedenceMethod_Description", resourceCulture);
            }
            
            public static string TaskSequenceTaskPrecedenceMethodDisplayName() {
                return Manager.GetString("TaskSequence_TaskPrecedenceMethod_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceTaskProcessNameDescription() {
                return Manager.GetString("TaskSequence_TaskProcessName_Description", resourceCulture);
            }
            
            public static string TaskSequenceTaskProcessNameDisplayName() {
                return Manager.GetString("TaskSequence_TaskProcessName_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceTasksDescription() {
                return Manager.GetString("TaskSequence_Tasks_Description", resourceCulture);
            }
            
            public static string TaskSequenceTasksDisplayName() {
                return Manager.GetString("TaskSequence_Tasks_DisplayName", resourceCulture);
            }
            
            public static string TaskSequenceTaskSequenceNumberDescription() {
                return Manager.GetString("TaskSequence_TaskSequenceNumber_Description", resourceCulture);
            }
            
            public static string TaskSequenceTaskSequenceNumberDisplayName() {
                return Manager.GetString("TaskSequence_TaskSequenceNumber_DisplayName", resourceCulture);
            }
            
            public static string TaskStateLogExpressionPropertyDescriptionExpression() {
                return Manager.GetString("TaskStateLogExpression_PropertyDescription_Expression", resourceCulture);
            }
            
            public static string TaskStateLogExpressionWarningContent() {
                return Manager.GetString("TaskStateLogExpressionWarningContent", resourceCulture);
            }
            
            public static string TaskStateLogExpressionWarningHeading() {
                return Manager.GetString("TaskStateLogExpressionWarningHeading", resourceCulture);
            }
            
            public static string TeamEdition() {
                return Manager.GetString("TeamEdition", resourceCulture);
            }
            
            public static string TeamEditionShort() {
                return Manager.GetString("TeamEditionShort", resourceCulture);
            }
            
            public static string TimerArrivalEventsPerTimeSlotDescription() {
                return Manager.GetString("Timer_ArrivalEventsPerTimeSlot_Description", resourceCulture);
            }
            
            public static string TimerArrivalEventsPerTimeSlotDisplayName() {
                return Manager.GetString("Timer_ArrivalEventsPerTimeSlot_DisplayName", resourceCulture);
            }
            
            public static string TimerArrivalNoShowProbabilityDescription() {
                return Manager.GetString("Timer_ArrivalNoShowProbability_Description", resourceCulture);
            }
            
            public static string TimerArrivalNoShowProbabilityDisplayName() {
                return Manager.GetString("Timer_ArrivalNoShowProbability_DisplayName", resourceCulture);
            }
            
            public static string TimerArrivalTimeDeviationDescription() {
                return Manager.GetString("Timer_ArrivalTimeDeviation_Description", resourceCulture);
            }
            
            public static string TimerArrivalTimeDeviationDisplayName() {
                return Manager.GetString("Timer_ArrivalTimeDeviation_DisplayName", resourceCulture);
            }
            
            public static string TimerArrivalTimePropertyDescription() {
                return Manager.GetString("Timer_ArrivalTimeProperty_Description", resourceCulture);
            }
            
            public static string TimerArrivalTimePropertyDisplayName() {
                return Manager.GetString("Timer_ArrivalTimeProperty_DisplayName", resourceCulture);
            }
            
            public static string TimerElapsedTimeDescription() {
                return Manager.GetString("Timer_ElapsedTime_Description", resourceCulture);
            }
            
            public static string TimerEnabledDescription() {
                return Manager.GetString("Timer_Enabled_Description", resourceCulture);
            }
            
            public static string TimerEventDescription() {
                return Manager.GetString("Timer_Event_Description", resourceCulture);
            }
            
            public static string TimerEventCountDescription() {
                return Manager.GetString("Timer_EventCount_Description", resourceCulture);
            }
            
            public static string TimerInitiallyEnabledDescription() {
                return Manager.GetString("Timer_InitiallyEnabled_Description", resourceCulture);
            }
            
            public static string TimerInitiallyEnabledDisplayName() {
                return Manager.GetString("Timer_InitiallyEnabled_DisplayName", resourceCulture);
            }
            
            public static string TimerIntervalTypeDescription() {
                return Manager.GetString("Timer_IntervalType_Description", resourceCulture);
            }
            
            public static string TimerIntervalTypeDisplayName() {
                return Manager.GetString("Timer_IntervalType_DisplayName", resourceCulture);
            }
            
            public static string TimerMaximumEventsDescription() {
                return Manager.GetString("Timer_MaximumEvents_Description", resourceCulture);
            }
            
            public static string TimerMaximumEventsDisplayName() {
                return Manager.GetString("Timer_MaximumEvents_DisplayName", resourceCulture);
            }
            
            public static string TimerMaximumTimeDescription() {
                return Manager.GetString("Timer_MaximumTime_Description", resourceCulture);
            }
            
            public static string TimerMaximumTimeDisplayName() {
                return Manager.GetString("Timer_MaximumTime_DisplayName", resourceCulture);
            }
            
            public static string TimerRandomNumberStreamDescription() {
                return Manager.GetString("Timer_RandomNumberStream_Description", resourceCulture);
            }
            
            public static string TimerRandomNumberStreamDisplayName() {
                return Manager.GetString("Timer_RandomNumberStream_DisplayName", resourceCulture);
            }
            
            public static string TimerRateScaleFactorDescription() {
                return Manager.GetString("Timer_RateScaleFactor_Description", resourceCulture);
            }
            
            public static string TimerRateScaleFactorDisplayName() {
                return Manager.GetString("Timer_RateScaleFactor_DisplayName", resourceCulture);
            }
            
            public static string TimerRateTableDescription() {
                return Manager.GetString("Timer_RateTable_Description", resourceCulture);
            }
            
            public static string TimerRateTableDisplayName() {
                return Manager.GetString("Timer_RateTable_DisplayName", resourceCulture);
            }
            
            public static string TimerRepeatingArrivalPatternDescription() {
                return Manager.GetString("Timer_RepeatingArrivalPattern_Description", resourceCulture);
            }
            
            public static string TimerRepeatingArrivalPatternDisplayName() {
                return Manager.GetString("Timer_RepeatingArrivalPattern_DisplayName", resourceCulture);
            }
            
            public static string TimerResetEventNameDescription() {
                return Manager.GetString("Timer_ResetEventName_Description", resourceCulture);
            }
            
            public static string TimerResetEventNameDisplayName() {
                return Manager.GetString("Timer_ResetEventName_DisplayName", resourceCulture);
            }
            
            public static string TimerStateValueDescription() {
                return Manager.GetString("Timer_StateValue_Description", resourceCulture);
            }
            
            public static string TimerStateValueDisplayName() {
                return Manager.GetString("Timer_StateValue_DisplayName", resourceCulture);
            }
            
            public static string TimerStateVariableNameDescription() {
                return Manager.GetString("Timer_StateVariableName_Description", resourceCulture);
            }
            
            public static string TimerStateVariableNameDisplayName() {
                return Manager.GetString("Timer_StateVariableName_DisplayName", resourceCulture);
            }
    }
}
