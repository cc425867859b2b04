namespace Localization
{
    internal partial class ResourceStrings
    {
        public static string ContainerExitedEventDescription()
        {
            return Manager.GetString("Container_ExitedEvent_Description", resourceCulture);
        }

        public static string ContainerFullEventDescription()
        {
            return Manager.GetString("Container_FullEvent_Description", resourceCulture);
        }

        public static string ContainerInitialVolumeCapacityDescription()
        {
            return Manager.GetString("Container_InitialVolumeCapacity_Description", resourceCulture);
        }

        public static string ContainerInitialVolumeCapacityDisplayName()
        {
            return Manager.GetString("Container_InitialVolumeCapacity_DisplayName", resourceCulture);
        }

        public static string ContainerInitialWeightCapacityDescription()
        {
            return Manager.GetString("Container_InitialWeightCapacity_Description", resourceCulture);
        }

        public static string ContainerInitialWeightCapacityDisplayName()
        {
            return Manager.GetString("Container_InitialWeightCapacity_DisplayName", resourceCulture);
        }

        public static string ContainerOnEmptyProcessDescription()
        {
            return Manager.GetString("Container_OnEmptyProcess_Description", resourceCulture);
        }

        public static string ContainerOnEmptyProcessDisplayName()
        {
            return Manager.GetString("Container_OnEmptyProcess_DisplayName", resourceCulture);
        }

        public static string ContainerOnFullProcessDescription()
        {
            return Manager.GetString("Container_OnFullProcess_Description", resourceCulture);
        }

        public static string ContainerOnFullProcessDisplayName()
        {
            return Manager.GetString("Container_OnFullProcess_DisplayName", resourceCulture);
        }

        public static string ContainerTimeOfNextFullEventDescription()
        {
            return Manager.GetString("Container_TimeOfNextFullEvent_Description", resourceCulture);
        }

        public static string ContainerTimeUntilNextFullEventDescription()
        {
            return Manager.GetString("Container_TimeUntilNextFullEvent_Description", resourceCulture);
        }

        public static string CostCenterCategoryDescription()
        {
            return Manager.GetString("CostCenter_Category_Description", resourceCulture);
        }

        public static string CostCenterCategoryDisplayName()
        {
            return Manager.GetString("CostCenter_Category_DisplayName", resourceCulture);
        }

        public static string CostCenterCostRateParameterDescription()
        {
            return Manager.GetString("CostCenter_CostRateParameter_Description", resourceCulture);
        }

        public static string CostCenterCostStateDescription()
        {
            return Manager.GetString("CostCenter_CostState_Description", resourceCulture);
        }

        public static string CostCenterDataItemDescription()
        {
            return Manager.GetString("CostCenter_DataItem_Description", resourceCulture);
        }

        public static string CostCenterDataItemDisplayName()
        {
            return Manager.GetString("CostCenter_DataItem_DisplayName", resourceCulture);
        }

        public static string CostCenterDataSourceDescription()
        {
            return Manager.GetString("CostCenter_DataSource_Description", resourceCulture);
        }

        public static string CostCenterDataSourceDisplayName()
        {
            return Manager.GetString("CostCenter_DataSource_DisplayName", resourceCulture);
        }

        public static string CostCenterInitialCostDescription()
        {
            return Manager.GetString("CostCenter_InitialCost_Description", resourceCulture);
        }

        public static string CostCenterInitialCostDisplayName()
        {
            return Manager.GetString("CostCenter_InitialCost_DisplayName", resourceCulture);
        }

        public static string CostCenterInitialCostRateDescription()
        {
            return Manager.GetString("CostCenter_InitialCostRate_Description", resourceCulture);
        }

        public static string CostCenterInitialCostRateDisplayName()
        {
            return Manager.GetString("CostCenter_InitialCostRate_DisplayName", resourceCulture);
        }

        public static string CostCenterParentCostCenterDescription()
        {
            return Manager.GetString("CostCenter_ParentCostCenter_Description", resourceCulture);
        }

        public static string CostCenterParentCostCenterDisplayName()
        {
            return Manager.GetString("CostCenter_ParentCostCenter_DisplayName", resourceCulture);
        }

        public static string CounterAverageCountForKeyDescription()
        {
            return Manager.GetString("Counter_AverageCountForKey_Description", resourceCulture);
        }

        public static string CounterCounterTypeDescription()
        {
            return Manager.GetString("Counter_CounterType_Description", resourceCulture);
        }

        public static string CounterCounterTypeDisplayName()
        {
            return Manager.GetString("Counter_CounterType_DisplayName", resourceCulture);
        }

        public static string CounterCountForKeyDescription()
        {
            return Manager.GetString("Counter_CountForKey_Description", resourceCulture);
        }

        public static string CounterKeyExpressionDescription()
        {
            return Manager.GetString("Counter_KeyExpression_Description", resourceCulture);
        }

        public static string CounterKeyExpressionDisplayName()
        {
            return Manager.GetString("Counter_KeyExpression_DisplayName", resourceCulture);
        }

        public static string CounterMaximumCountForKeyDescription()
        {
            return Manager.GetString("Counter_MaximumCountForKey_Description", resourceCulture);
        }

        public static string CounterMinimumCountForKeyDescription()
        {
            return Manager.GetString("Counter_MinimumCountForKey_Description", resourceCulture);
        }

        public static string CounterNodeNameDescription()
        {
            return Manager.GetString("Counter_NodeName_Description", resourceCulture);
        }

        public static string CounterNodeNameDisplayName()
        {
            return Manager.GetString("Counter_NodeName_DisplayName", resourceCulture);
        }

        public static string CounterQueueStateNameDescription()
        {
            return Manager.GetString("Counter_QueueStateName_Description", resourceCulture);
        }

        public static string CounterQueueStateNameDisplayName()
        {
            return Manager.GetString("Counter_QueueStateName_DisplayName", resourceCulture);
        }

        public static string CounterUnitTypeDescription()
        {
            return Manager.GetString("Counter_UnitType_Description", resourceCulture);
        }

        public static string CounterUnitTypeDisplayName()
        {
            return Manager.GetString("Counter_UnitType_DisplayName", resourceCulture);
        }

        public static string CounterValueExpressionDescription()
        {
            return Manager.GetString("Counter_ValueExpression_Description", resourceCulture);
        }

        public static string CounterValueExpressionDisplayName()
        {
            return Manager.GetString("Counter_ValueExpression_DisplayName", resourceCulture);
        }

        public static string CreateCreatedExitDescription()
        {
            return Manager.GetString("Create_CreatedExit_Description", resourceCulture);
        }

        public static string CreateCreatedExitDisplayName()
        {
            return Manager.GetString("Create_CreatedExit_DisplayName", resourceCulture);
        }

        public static string CreateCreateTypeDescription()
        {
            return Manager.GetString("Create_CreateType_Description", resourceCulture);
        }

        public static string CreateCreateTypeDisplayName()
        {
            return Manager.GetString("Create_CreateType_DisplayName", resourceCulture);
        }

        public static string CreateEntityTypeDescription()
        {
            return Manager.GetString("Create_EntityType_Description", resourceCulture);
        }

        public static string CreateEntityTypeDisplayName()
        {
            return Manager.GetString("Create_EntityType_DisplayName", resourceCulture);
        }

        public static string CreateNumberToCreateDescription()
        {
            return Manager.GetString("Create_NumberToCreate_Description", resourceCulture);
        }

        public static string CreateNumberToCreateDisplayName()
        {
            return Manager.GetString("Create_NumberToCreate_DisplayName", resourceCulture);
        }

        public static string CreateOriginalEntityObjectDescription()
        {
            return Manager.GetString("Create_OriginalEntityObject_Description", resourceCulture);
        }

        public static string CreateOriginalEntityObjectDisplayName()
        {
            return Manager.GetString("Create_OriginalEntityObject_DisplayName", resourceCulture);
        }

        public static string CreateOriginalExitDescription()
        {
            return Manager.GetString("Create_OriginalExit_Description", resourceCulture);
        }

        public static string CreateOriginalExitDisplayName()
        {
            return Manager.GetString("Create_OriginalExit_DisplayName", resourceCulture);
        }

        public static string CreateSaveCreatedEntityReferenceDescription()
        {
            return Manager.GetString("Create_SaveCreatedEntityReference_Description", resourceCulture);
        }

        public static string CreateSaveCreatedEntityReferenceDisplayName()
        {
            return Manager.GetString("Create_SaveCreatedEntityReference_DisplayName", resourceCulture);
        }

        public static string CreateSkipStockRequirementConditionDescription()
        {
            return Manager.GetString("Create_SkipStockRequirementCondition_Description", resourceCulture);
        }

        public static string CreateSkipStockRequirementConditionDisplayName()
        {
            return Manager.GetString("Create_SkipStockRequirementCondition_DisplayName", resourceCulture);
        }

        public static string CreateStockRequirementIDNumberDescription()
        {
            return Manager.GetString("Create_StockRequirementIDNumber_Description", resourceCulture);
        }

        public static string CreateStockRequirementIDNumberDisplayName()
        {
            return Manager.GetString("Create_StockRequirementIDNumber_DisplayName", resourceCulture);
        }

        public static string CreateStockRequirementMaterialNameDescription()
        {
            return Manager.GetString("Create_StockRequirementMaterialName_Description", resourceCulture);
        }

        public static string CreateStockRequirementMaterialNameDisplayName()
        {
            return Manager.GetString("Create_StockRequirementMaterialName_DisplayName", resourceCulture);
        }

        public static string CreateStockRequirementQuantityDescription()
        {
            return Manager.GetString("Create_StockRequirementQuantity_Description", resourceCulture);
        }

        public static string CreateStockRequirementQuantityDisplayName()
        {
            return Manager.GetString("Create_StockRequirementQuantity_DisplayName", resourceCulture);
        }

        public static string CreateStockRequirementsDescription()
        {
            return Manager.GetString("Create_StockRequirements_Description", resourceCulture);
        }

        public static string CreateStockRequirementsDisplayName()
        {
            return Manager.GetString("Create_StockRequirements_DisplayName", resourceCulture);
        }

        public static string CreateTokenAssociatedObjectDescription()
        {
            return Manager.GetString("Create_TokenAssociatedObject_Description", resourceCulture);
        }

        public static string CreateTokenAssociatedObjectDisplayName()
        {
            return Manager.GetString("Create_TokenAssociatedObject_DisplayName", resourceCulture);
        }

        public static string CreateTokenContextObjectDescription()
        {
            return Manager.GetString("Create_TokenContextObject_Description", resourceCulture);
        }

        public static string CreateTokenContextObjectDisplayName()
        {
            return Manager.GetString("Create_TokenContextObject_DisplayName", resourceCulture);
        }

        public static string CreateTokenWaitActionDescription()
        {
            return Manager.GetString("Create_TokenWaitAction_Description", resourceCulture);
        }

        public static string CreateTokenWaitActionDisplayName()
        {
            return Manager.GetString("Create_TokenWaitAction_DisplayName", resourceCulture);
        }

        public static string DataProviderSummaryExportConfiguration()
        {
            return Manager.GetString("DataProviderSummary_Export_Configuration", resourceCulture);
        }

        public static string DataProviderSummaryExportNoConfigurations()
        {
            return Manager.GetString("DataProviderSummary_Export_NoConfigurations", resourceCulture);
        }

        public static string DataProviderSummaryImportConfiguration()
        {
            return Manager.GetString("DataProviderSummary_Import_Configuration", resourceCulture);
        }

        public static string DataProviderSummaryImportNoConfigurations()
        {
            return Manager.GetString("DataProviderSummary_Import_NoConfigurations", resourceCulture);
        }

        public static string DataScriptClassNamePluralForm()
        {
            return Manager.GetString("DataScript_ClassName_PluralForm", resourceCulture);
        }

        public static string DataScriptParametersDisplayName()
        {
            return Manager.GetString("DataScript_Parameters_DisplayName", resourceCulture);
        }

        public static string DateTimeFormatDescription()
        {
            return Manager.GetString("DateTimeFormat_Description", resourceCulture);
        }

        public static string DateTimeFormatName()
        {
            return Manager.GetString("DateTimeFormat_Name", resourceCulture);
        }

        public static string DateTimePropertyClassName()
        {
            return Manager.GetString("DateTimeProperty_ClassName", resourceCulture);
        }

        public static string DateTimePropertyLongDescription()
        {
            return Manager.GetString("DateTimeProperty_LongDescription", resourceCulture);
        }

        public static string DateTimePropertyShortDescription()
        {
            return Manager.GetString("DateTimeProperty_ShortDescription", resourceCulture);
        }

        public static string DateTimeStateClassDescription()
        {
            return Manager.GetString("DateTimeState_ClassDescription", resourceCulture);
        }

        public static string DateTimeStateClassName()
        {
            return Manager.GetString("DateTimeState_ClassName", resourceCulture);
        }

        public static string DayPatternClassDescription()
        {
            return Manager.GetString("DayPattern_ClassDescription", resourceCulture);
        }

        public static string DayPatternClassName()
        {
            return Manager.GetString("DayPattern_ClassName", resourceCulture);
        }

        public static string DayPatternClassNamePluralForm()
        {
            return Manager.GetString("DayPattern_ClassName_PluralForm", resourceCulture);
        }

        public static string DayPatternPropertyClassName()
        {
            return Manager.GetString("DayPatternProperty_ClassName", resourceCulture);
        }

        public static string DayPatternPropertyLongDescription()
        {
            return Manager.GetString("DayPatternProperty_LongDescription", resourceCulture);
        }

        public static string DayPatternPropertyShortDescription()
        {
            return Manager.GetString("DayPatternProperty_ShortDescription", resourceCulture);
        }

        public static string DecideConditionOrProbabilityDescription()
        {
            return Manager.GetString("Decide_ConditionOrProbability_Description", resourceCulture);
        }

        public static string DecideConditionOrProbabilityDisplayName()
        {
            return Manager.GetString("Decide_ConditionOrProbability_DisplayName", resourceCulture);
        }

        public static string DecideDecideTypeDescription()
        {
            return Manager.GetString("Decide_DecideType_Description", resourceCulture);
        }

        public static string DecideDecideTypeDisplayName()
        {
            return Manager.GetString("Decide_DecideType_DisplayName", resourceCulture);
        }

        public static string DecideFalseExitDescription()
        {
            return Manager.GetString("Decide_FalseExit_Description", resourceCulture);
        }

        public static string DecideFalseExitDisplayName()
        {
            return Manager.GetString("Decide_FalseExit_DisplayName", resourceCulture);
        }

        public static string DecideRandomNumberStreamDescription()
        {
            return Manager.GetString("Decide_RandomNumberStream_Description", resourceCulture);
        }

        public static string DecideRandomNumberStreamDisplayName()
        {
            return Manager.GetString("Decide_RandomNumberStream_DisplayName", resourceCulture);
        }

        public static string DecideTrueExitDescription()
        {
            return Manager.GetString("Decide_TrueExit_Description", resourceCulture);
        }

        public static string DecideTrueExitDisplayName()
        {
            return Manager.GetString("Decide_TrueExit_DisplayName", resourceCulture);
        }

        public static string DefaultDynamicPropNoProperty()
        {
            return Manager.GetString("DefaultDynamicProp_NoProperty", resourceCulture);
        }

        public static string DefaultDynamicPropNoValue()
        {
            return Manager.GetString("DefaultDynamicProp_NoValue", resourceCulture);
        }

        public static string DefaultEntityInstanceName()
        {
            return Manager.GetString("DefaultEntityInstanceName", resourceCulture);
        }

        public static string DefaultExternalNodeInstanceDescription()
        {
            return Manager.GetString("DefaultExternalNodeInstanceDescription", resourceCulture);
        }

        public static string DefaultGridDataProviderBindingSummary()
        {
            return Manager.GetString("DefaultGridDataProviderBindingSummary", resourceCulture);
        }

        public static string DefaultIndexValuesCollectionName()
        {
            return Manager.GetString("DefaultIndexValuesCollectionName", resourceCulture);
        }

        public static string DefaultLicenseExceptionMessage()
        {
            return Manager.GetString("DefaultLicenseExceptionMessage", resourceCulture);
        }

        public static string DefaultProjectName()
        {
            return Manager.GetString("DefaultProjectName", resourceCulture);
        }

        public static string DefaultTuplesCollectionName()
        {
            return Manager.GetString("DefaultTuplesCollectionName", resourceCulture);
        }

        public static string DelayDelayEndTimeDescription()
        {
            return Manager.GetString("Delay_DelayEndTime_Description", resourceCulture);
        }

        public static string DelayDelayEndTimeDisplayName()
        {
            return Manager.GetString("Delay_DelayEndTime_DisplayName", resourceCulture);
        }

        public static string DelayDelayMultiplierDescription()
        {
            return Manager.GetString("Delay_DelayMultiplier_Description", resourceCulture);
        }

        public static string DelayDelayMultiplierDisplayName()
        {
            return Manager.GetString("Delay_DelayMultiplier_DisplayName", resourceCulture);
        }

        public static string DelayDelayTimeDescription()
        {
            return Manager.GetString("Delay_DelayTime_Description", resourceCulture);
        }

        public static string DelayDelayTimeDisplayName()
        {
            return Manager.GetString("Delay_DelayTime_DisplayName", resourceCulture);
        }

        public static string DelayDelayTypeDescription()
        {
            return Manager.GetString("Delay_DelayType_Description", resourceCulture);
        }

        public static string DelayDelayTypeDisplayName()
        {
            return Manager.GetString("Delay_DelayType_DisplayName", resourceCulture);
        }

        public static string DelayInterruptibleDescription()
        {
            return Manager.GetString("Delay_Interruptible_Description", resourceCulture);
        }

        public static string DelayInterruptibleDisplayName()
        {
            return Manager.GetString("Delay_Interruptible_DisplayName", resourceCulture);
        }

        public static string DescriptionForCandidateKeyword()
        {
            return Manager.GetString("DescriptionFor_CandidateKeyword", resourceCulture);
        }

        public static string DescriptionForChangeoverMatrixFunctionName()
        {
            return Manager.GetString("DescriptionFor_ChangeoverMatrixFunction_Name", resourceCulture);
        }

        public static string DescriptionForChangeoverMatrixPropertyMatrixKeyword()
        {
            return Manager.GetString("DescriptionFor_ChangeoverMatrixProperty_MatrixKeyword", resourceCulture);
        }

        public static string DescriptionForChangeoverMatrixPropertyMatrixValueKeyword()
        {
            return Manager.GetString("DescriptionFor_ChangeoverMatrixProperty_MatrixValueKeyword", resourceCulture);
        }

        public static string DescriptionForColorFromRGB()
        {
            return Manager.GetString("DescriptionFor_Color_FromRGB", resourceCulture);
        }

        public static string DescriptionForColorNamespace()
        {
            return Manager.GetString("DescriptionFor_ColorNamespace", resourceCulture);
        }

        public static string DescriptionForDateTimeDayOfMonth()
        {
            return Manager.GetString("DescriptionFor_DateTime_DayOfMonth", resourceCulture);
        }

        public static string DescriptionForDateTimeDayOfWeek()
        {
            return Manager.GetString("DescriptionFor_DateTime_DayOfWeek", resourceCulture);
        }

        public static string DescriptionForDateTimeDayOfYear()
        {
            return Manager.GetString("DescriptionFor_DateTime_DayOfYear", resourceCulture);
        }

        public static string DescriptionForDateTimeDaysInMonth()
        {
            return Manager.GetString("DescriptionFor_DateTime_DaysInMonth", resourceCulture);
        }

        public static string DescriptionForDateTimeFromString()
        {
            return Manager.GetString("DescriptionFor_DateTime_FromString", resourceCulture);
        }

        public static string DescriptionForDateTimeHour()
        {
            return Manager.GetString("DescriptionFor_DateTime_Hour", resourceCulture);
        }

        public static string DescriptionForDateTimeMinute()
        {
            return Manager.GetString("DescriptionFor_DateTime_Minute", resourceCulture);
        }

        public static string DescriptionForDateTimeMonth()
        {
            return Manager.GetString("DescriptionFor_DateTime_Month", resourceCulture);
        }

        public static string DescriptionForDateTimeSecond()
        {
            return Manager.GetString("DescriptionFor_DateTime_Second", resourceCulture);
        }

        public static string DescriptionForDateTimeSystemNow()
        {
            return Manager.GetString("DescriptionFor_DateTime_SystemNow", resourceCulture);
        }

        public static string DescriptionForDateTimeSystemNowUtc()
        {
            return Manager.GetString("DescriptionFor_DateTime_SystemNowUtc", resourceCulture);
        }

        public static string DescriptionForDateTimeToString()
        {
            return Manager.GetString("DescriptionFor_DateTime_ToString", resourceCulture);
        }

        public static string DescriptionForDateTimeYear()
        {
            return Manager.GetString("DescriptionFor_DateTime_Year", resourceCulture);
        }

        public static string DescriptionForDateTimeNamespace()
        {
            return Manager.GetString("DescriptionFor_DateTimeNamespace", resourceCulture);
        }

        public static string DescriptionForEnumNamespace()
        {
            return Manager.GetString("DescriptionFor_EnumNamespace", resourceCulture);
        }

        public static string DescriptionForFalseKeyword()
        {
            return Manager.GetString("DescriptionFor_FalseKeyword", resourceCulture);
        }

        public static string DescriptionForFunction()
        {
            return Manager.GetString("DescriptionFor_Function", resourceCulture);
        }

        public static string DescriptionForGlobal()
        {
            return Manager.GetString("DescriptionFor_Global", resourceCulture);
        }

        public static string DescriptionForInfinityKeyword()
        {
            return Manager.GetString("DescriptionFor_InfinityKeyword", resourceCulture);
        }

        public static string DescriptionForIsKeyword()
        {
            return Manager.GetString("DescriptionFor_IsKeyword", resourceCulture);
        }

        public static string DescriptionForListKeyword()
        {
            return Manager.GetString("DescriptionFor_ListKeyword", resourceCulture);
        }

        public static string DescriptionForLocation()
        {
            return Manager.GetString("DescriptionFor_Location", resourceCulture);
        }

        public static string DescriptionForLocationLatitude()
        {
            return Manager.GetString("DescriptionFor_Location_Latitude", resourceCulture);
        }

        public static string DescriptionForLocationLongitude()
        {
            return Manager.GetString("DescriptionFor_Location_Longitude", resourceCulture);
        }

        public static string DescriptionForLocationX()
        {
            return Manager.GetString("DescriptionFor_Location_X", resourceCulture);
        }

        public static string DescriptionForLocationY()
        {
            return Manager.GetString("DescriptionFor_Location_Y", resourceCulture);
        }

        public static string DescriptionForLocationZ()
        {
            return Manager.GetString("DescriptionFor_Location_Z", resourceCulture);
        }

        public static string DescriptionForLocationAtCartesian()
        {
            return Manager.GetString("DescriptionFor_LocationAt_Cartesian", resourceCulture);
        }

        public static string DescriptionForLocationAtGeographic()
        {
            return Manager.GetString("DescriptionFor_LocationAt_Geographic", resourceCulture);
        }

        public static string DescriptionForLocationAtNamespace()
        {
            return Manager.GetString("DescriptionFor_LocationAtNamespace", resourceCulture);
        }

        public static string DescriptionForMathAbs()
        {
            return Manager.GetString("DescriptionFor_Math_Abs", resourceCulture);
        }

        public static string DescriptionForMathAcos()
        {
            return Manager.GetString("DescriptionFor_Math_Acos", resourceCulture);
        }

        public static string DescriptionForMathAlmostEqual()
        {
            return Manager.GetString("DescriptionFor_Math_AlmostEqual", resourceCulture);
        }

        public static string DescriptionForMathAsin()
        {
            return Manager.GetString("DescriptionFor_Math_Asin", resourceCulture);
        }

        public static string DescriptionForMathAtan()
        {
            return Manager.GetString("DescriptionFor_Math_Atan", resourceCulture);
        }

        public static string DescriptionForMathCeiling()
        {
            return Manager.GetString("DescriptionFor_Math_Ceiling", resourceCulture);
        }

        public static string DescriptionForMathCos()
        {
            return Manager.GetString("DescriptionFor_Math_Cos", resourceCulture);
        }

        public static string DescriptionForMathE()
        {
            return Manager.GetString("DescriptionFor_Math_E", resourceCulture);
        }

        public static string DescriptionForMathEpsilon()
        {
            return Manager.GetString("DescriptionFor_Math_Epsilon", resourceCulture);
        }

        public static string DescriptionForMathEqual()
        {
            return Manager.GetString("DescriptionFor_Math_Equal", resourceCulture);
        }

        public static string DescriptionForMathExp()
        {
            return Manager.GetString("DescriptionFor_Math_Exp", resourceCulture);
        }

        public static string DescriptionForMathExpectedValue()
        {
            return Manager.GetString("DescriptionFor_Math_ExpectedValue", resourceCulture);
        }

        public static string DescriptionForMathFloor()
        {
            return Manager.GetString("DescriptionFor_Math_Floor", resourceCulture);
        }

        public static string DescriptionForMathGreaterThan()
        {
            return Manager.GetString("DescriptionFor_Math_GreaterThan", resourceCulture);
        }

        public static string DescriptionForMathGreaterThanOrEqual()
        {
            return Manager.GetString("DescriptionFor_Math_GreaterThanOrEqual", resourceCulture);
        }

        public static string DescriptionForMathIf()
        {
            return Manager.GetString("DescriptionFor_Math_If", resourceCulture);
        }

        public static string DescriptionForMathIsNaN()
        {
            return Manager.GetString("DescriptionFor_Math_IsNaN", resourceCulture);
        }

        public static string DescriptionForMathLessThan()
        {
            return Manager.GetString("DescriptionFor_Math_LessThan", resourceCulture);
        }

        public static string DescriptionForMathLessThanOrEqual()
        {
            return Manager.GetString("DescriptionFor_Math_LessThanOrEqual", resourceCulture);
        }

        public static string DescriptionForMathLog()
        {
            return Manager.GetString("DescriptionFor_Math_Log", resourceCulture);
        }

        public static string DescriptionForMathLog10()
        {
            return Manager.GetString("DescriptionFor_Math_Log10", resourceCulture);
        }

        public static string DescriptionForMathMax()
        {
            return Manager.GetString("DescriptionFor_Math_Max", resourceCulture);
        }

        public static string DescriptionForMathMin()
        {
            return Manager.GetString("DescriptionFor_Math_Min", resourceCulture);
        }

        public static string DescriptionForMathNaN()
        {
            return Manager.GetString("DescriptionFor_Math_NaN", resourceCulture);
        }

        public static string DescriptionForMathPI()
        {
            return Manager.GetString("DescriptionFor_Math_PI", resourceCulture);
        }

        public static string DescriptionForMathPow()
        {
            return Manager.GetString("DescriptionFor_Math_Pow", resourceCulture);
        }

        public static string DescriptionForMathRemainder()
        {
            return Manager.GetString("DescriptionFor_Math_Remainder", resourceCulture);
        }

        public static string DescriptionForMathRound()
        {
            return Manager.GetString("DescriptionFor_Math_Round", resourceCulture);
        }

        public static string DescriptionForMathSin()
        {
            return Manager.GetString("DescriptionFor_Math_Sin", resourceCulture);
        }

        public static string DescriptionForMathSqrt()
        {
            return Manager.GetString("DescriptionFor_Math_Sqrt", resourceCulture);
        }

        public static string DescriptionForMathSumOfSamples()
        {
            return Manager.GetString("DescriptionFor_Math_SumOfSamples", resourceCulture);
        }

        public static string DescriptionForMathTan()
        {
            return Manager.GetString("DescriptionFor_Math_Tan", resourceCulture);
        }

        public static string DescriptionForMathNamespace()
        {
            return Manager.GetString("DescriptionFor_MathNamespace", resourceCulture);
        }

        public static string DescriptionForName()
        {
            return Manager.GetString("DescriptionFor_Name", resourceCulture);
        }

        public static string DescriptionForNothingKeyword()
        {
            return Manager.GetString("DescriptionFor_NothingKeyword", resourceCulture);
        }

        public static string DescriptionForOwnerKeyword()
        {
            return Manager.GetString("DescriptionFor_OwnerKeyword", resourceCulture);
        }

        public static string DescriptionForParentObjectKeyword()
        {
            return Manager.GetString("DescriptionFor_ParentObjectKeyword", resourceCulture);
        }

        public static string DescriptionForPropertyFunctionHasValue()
        {
            return Manager.GetString("DescriptionFor_PropertyFunction_HasValue", resourceCulture);
        }

        public static string DescriptionForRandomBernoulli()
        {
            return Manager.GetString("DescriptionFor_Random_Bernoulli", resourceCulture);
        }

        public static string DescriptionForRandomBeta()
        {
            return Manager.GetString("DescriptionFor_Random_Beta", resourceCulture);
        }

        public static string DescriptionForRandomBinomial()
        {
            return Manager.GetString("DescriptionFor_Random_Binomial", resourceCulture);
        }
    }
}
