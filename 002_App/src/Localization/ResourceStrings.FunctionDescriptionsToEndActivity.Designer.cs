namespace Localization {
    internal partial class ResourceStrings {

        public static string DescriptionForRandomContinuous {
            get {
                return Manager.GetString("DescriptionFor_Random_Continuous", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomDiscrete {
            get {
                return Manager.GetString("DescriptionFor_Random_Discrete", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomErlang {
            get {
                return Manager.GetString("DescriptionFor_Random_Erlang", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomExponential {
            get {
                return Manager.GetString("DescriptionFor_Random_Exponential", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomGamma {
            get {
                return Manager.GetString("DescriptionFor_Random_Gamma", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomGeometric {
            get {
                return Manager.GetString("DescriptionFor_Random_Geometric", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomJohnsonSB {
            get {
                return Manager.GetString("DescriptionFor_Random_JohnsonSB", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomJohnsonSU {
            get {
                return Manager.GetString("DescriptionFor_Random_JohnsonSU", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomLogLogistic {
            get {
                return Manager.GetString("DescriptionFor_Random_LogLogistic", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomLognormal {
            get {
                return Manager.GetString("DescriptionFor_Random_Lognormal", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomNegativeBinomial {
            get {
                return Manager.GetString("DescriptionFor_Random_NegativeBinomial", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomNormal {
            get {
                return Manager.GetString("DescriptionFor_Random_Normal", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomPearsonVI {
            get {
                return Manager.GetString("DescriptionFor_Random_PearsonVI", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomPert {
            get {
                return Manager.GetString("DescriptionFor_Random_Pert", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomPoisson {
            get {
                return Manager.GetString("DescriptionFor_Random_Poisson", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomTriangular {
            get {
                return Manager.GetString("DescriptionFor_Random_Triangular", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomUniform {
            get {
                return Manager.GetString("DescriptionFor_Random_Uniform", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomWeibull {
            get {
                return Manager.GetString("DescriptionFor_Random_Weibull", resourceCulture);
            }
        }
        
        public static string DescriptionForRandomNamespace {
            get {
                return Manager.GetString("DescriptionFor_RandomNamespace", resourceCulture);
            }
        }
        
        public static string DescriptionForRunEndingTime {
            get {
                return Manager.GetString("DescriptionFor_Run_EndingTime", resourceCulture);
            }
        }
        
        public static string DescriptionForRunExperimentName {
            get {
                return Manager.GetString("DescriptionFor_Run_ExperimentName", resourceCulture);
            }
        }
        
        public static string DescriptionForRunFreezePeriod {
            get {
                return Manager.GetString("DescriptionFor_Run_FreezePeriod", resourceCulture);
            }
        }
        
        public static string DescriptionForRunMode {
            get {
                return Manager.GetString("DescriptionFor_Run_Mode", resourceCulture);
            }
        }
        
        public static string DescriptionForRunModelName {
            get {
                return Manager.GetString("DescriptionFor_Run_ModelName", resourceCulture);
            }
        }
        
        public static string DescriptionForRunProjectName {
            get {
                return Manager.GetString("DescriptionFor_Run_ProjectName", resourceCulture);
            }
        }
        
        public static string DescriptionForRunRandomnessDisabled {
            get {
                return Manager.GetString("DescriptionFor_Run_RandomnessDisabled", resourceCulture);
            }
        }
        
        public static string DescriptionForRunRealTimeClock {
            get {
                return Manager.GetString("DescriptionFor_Run_RealTimeClock", resourceCulture);
            }
        }
        
        public static string DescriptionForRunReplicationNumber {
            get {
                return Manager.GetString("DescriptionFor_Run_ReplicationNumber", resourceCulture);
            }
        }
        
        public static string DescriptionForRunReplicationsRequired {
            get {
                return Manager.GetString("DescriptionFor_Run_ReplicationsRequired", resourceCulture);
            }
        }
        
        public static string DescriptionForRunResultSetId {
            get {
                return Manager.GetString("DescriptionFor_Run_ResultSetId", resourceCulture);
            }
        }
        
        public static string DescriptionForRunResultSetTimeStampUtcString {
            get {
                return Manager.GetString("DescriptionFor_Run_ResultSetTimeStampUtcString", resourceCulture);
            }
        }
        
        public static string DescriptionForRunRunNumber {
            get {
                return Manager.GetString("DescriptionFor_Run_RunNumber", resourceCulture);
            }
        }
        
        public static string DescriptionForRunScenarioName {
            get {
                return Manager.GetString("DescriptionFor_Run_ScenarioName", resourceCulture);
            }
        }
        
        public static string DescriptionForRunTimeNow {
            get {
                return Manager.GetString("DescriptionFor_Run_TimeNow", resourceCulture);
            }
        }
        
        public static string DescriptionForRunTimeNowUtc {
            get {
                return Manager.GetString("DescriptionFor_Run_TimeNowUtc", resourceCulture);
            }
        }
        
        public static string DescriptionForRunTimeNowUtcOffset {
            get {
                return Manager.GetString("DescriptionFor_Run_TimeNowUtcOffset", resourceCulture);
            }
        }
        
        public static string DescriptionForRunUpdateInterval {
            get {
                return Manager.GetString("DescriptionFor_Run_UpdateInterval", resourceCulture);
            }
        }
        
        public static string DescriptionForRunWarmUpPeriod {
            get {
                return Manager.GetString("DescriptionFor_Run_WarmUpPeriod", resourceCulture);
            }
        }
        
        public static string DescriptionForRunNamespace {
            get {
                return Manager.GetString("DescriptionFor_RunNamespace", resourceCulture);
            }
        }
        
        public static string DescriptionForScheduleFunctionAverageValue {
            get {
                return Manager.GetString("DescriptionFor_ScheduleFunction_AverageValue", resourceCulture);
            }
        }
        
        public static string DescriptionForScheduleFunctionMaximumValue {
            get {
                return Manager.GetString("DescriptionFor_ScheduleFunction_MaximumValue", resourceCulture);
            }
        }
        
        public static string DescriptionForScheduleFunctionMinimumValue {
            get {
                return Manager.GetString("DescriptionFor_ScheduleFunction_MinimumValue", resourceCulture);
            }
        }
        
        public static string DescriptionForScheduleFunctionName {
            get {
                return Manager.GetString("DescriptionFor_ScheduleFunction_Name", resourceCulture);
            }
        }
        
        public static string DescriptionForScheduleFunctionNextValue {
            get {
                return Manager.GetString("DescriptionFor_ScheduleFunction_NextValue", resourceCulture);
            }
        }
        
        public static string DescriptionForScheduleFunctionTimeOfNextValue {
            get {
                return Manager.GetString("DescriptionFor_ScheduleFunction_TimeOfNextValue", resourceCulture);
            }
        }
        
        public static string DescriptionForScheduleFunctionTimeUntilNextValue {
            get {
                return Manager.GetString("DescriptionFor_ScheduleFunction_TimeUntilNextValue", resourceCulture);
            }
        }
        
        public static string DescriptionForScheduleFunctionValue {
            get {
                return Manager.GetString("DescriptionFor_ScheduleFunction_Value", resourceCulture);
            }
        }
        
        public static string DescriptionForSchedulePropertyScheduleKeyword {
            get {
                return Manager.GetString("DescriptionFor_ScheduleProperty_ScheduleKeyword", resourceCulture);
            }
        }
        
        public static string DescriptionForSizeStateParameterHeight {
            get {
                return Manager.GetString("DescriptionFor_SizeStateParameter_Height", resourceCulture);
            }
        }
        
        public static string DescriptionForSizeStateParameterHeightRate {
            get {
                return Manager.GetString("DescriptionFor_SizeStateParameter_Height_Rate", resourceCulture);
            }
        }
        
        public static string DescriptionForSizeStateParameterLength {
            get {
                return Manager.GetString("DescriptionFor_SizeStateParameter_Length", resourceCulture);
            }
        }
        
        public static string DescriptionForSizeStateParameterLengthRate {
            get {
                return Manager.GetString("DescriptionFor_SizeStateParameter_Length_Rate", resourceCulture);
            }
        }
        
        public static string DescriptionForSizeStateParameterWidth {
            get {
                return Manager.GetString("DescriptionFor_SizeStateParameter_Width", resourceCulture);
            }
        }
        
        public static string DescriptionForSizeStateParameterWidthRate {
            get {
                return Manager.GetString("DescriptionFor_SizeStateParameter_Width_Rate", resourceCulture);
            }
        }
        
        public static string DescriptionForStateParameterAcceleration {
            get {
                return Manager.GetString("DescriptionFor_StateParameter_Acceleration", resourceCulture);
            }
        }
        
        public static string DescriptionForStateParameterAccelerationDuration {
            get {
                return Manager.GetString("DescriptionFor_StateParameter_AccelerationDuration", resourceCulture);
            }
        }
        
        public static string DescriptionForStateParameterHeading {
            get {
                return Manager.GetString("DescriptionFor_StateParameter_Heading", resourceCulture);
            }
        }
        
        public static string DescriptionForStateParameterPitch {
            get {
                return Manager.GetString("DescriptionFor_StateParameter_Pitch", resourceCulture);
            }
        }
        
        public static string DescriptionForStateParameterRate {
            get {
                return Manager.GetString("DescriptionFor_StateParameter_Rate", resourceCulture);
            }
        }
        
        public static string DescriptionForStateParameterRoll {
            get {
                return Manager.GetString("DescriptionFor_StateParameter_Roll", resourceCulture);
            }
        }
        
        public static string DescriptionForStateParameterX {
            get {
                return Manager.GetString("DescriptionFor_StateParameter_X", resourceCulture);
            }
        }
        
        public static string DescriptionForStateParameterY {
            get {
                return Manager.GetString("DescriptionFor_StateParameter_Y", resourceCulture);
            }
        }
        
        public static string DescriptionForStateParameterZ {
            get {
                return Manager.GetString("DescriptionFor_StateParameter_Z", resourceCulture);
            }
        }
        
        public static string DescriptionForStringCompare {
            get {
                return Manager.GetString("DescriptionFor_String_Compare", resourceCulture);
            }
        }
        
        public static string DescriptionForStringCompareIgnoreCase {
            get {
                return Manager.GetString("DescriptionFor_String_CompareIgnoreCase", resourceCulture);
            }
        }
        
        public static string DescriptionForStringCompareSequenceNumbers {
            get {
                return Manager.GetString("DescriptionFor_String_CompareSequenceNumbers", resourceCulture);
            }
        }
        
        public static string DescriptionForStringContains {
            get {
                return Manager.GetString("DescriptionFor_String_Contains", resourceCulture);
            }
        }
        
        public static string DescriptionForStringEmpty {
            get {
                return Manager.GetString("DescriptionFor_String_Empty", resourceCulture);
            }
        }
        
        public static string DescriptionForStringFormat {
            get {
                return Manager.GetString("DescriptionFor_String_Format", resourceCulture);
            }
        }
        
        public static string DescriptionForStringFromDateTime {
            get {
                return Manager.GetString("DescriptionFor_String_FromDateTime", resourceCulture);
            }
        }
        
        public static string DescriptionForStringFromList {
            get {
                return Manager.GetString("DescriptionFor_String_FromList", resourceCulture);
            }
        }
        
        public static string DescriptionForStringFromReal {
            get {
                return Manager.GetString("DescriptionFor_String_FromReal", resourceCulture);
            }
        }
        
        public static string DescriptionForStringIndexOf {
            get {
                return Manager.GetString("DescriptionFor_String_IndexOf", resourceCulture);
            }
        }
        
        public static string DescriptionForStringJsonCount {
            get {
                return Manager.GetString("DescriptionFor_String_Json_Count", resourceCulture);
            }
        }
        
        public static string DescriptionForStringJsonValue {
            get {
                return Manager.GetString("DescriptionFor_String_Json_Value", resourceCulture);
            }
        }
        
        public static string DescriptionForStringJsonNamespace {
            get {
                return Manager.GetString("DescriptionFor_String_JsonNamespace", resourceCulture);
            }
        }
        
        public static string DescriptionForStringLength {
            get {
                return Manager.GetString("DescriptionFor_String_Length", resourceCulture);
            }
        }
        
        public static string DescriptionForStringNewLine {
            get {
                return Manager.GetString("DescriptionFor_String_NewLine", resourceCulture);
            }
        }
        
        public static string DescriptionForStringRegExContains {
            get {
                return Manager.GetString("DescriptionFor_String_RegEx_Contains", resourceCulture);
            }
        }
        
        public static string DescriptionForStringRegExReplace {
            get {
                return Manager.GetString("DescriptionFor_String_RegEx_Replace", resourceCulture);
            }
        }
        
        public static string DescriptionForStringRegExNamespace {
            get {
                return Manager.GetString("DescriptionFor_String_RegExNamespace", resourceCulture);
            }
        }
        
        public static string DescriptionForStringReplace {
            get {
                return Manager.GetString("DescriptionFor_String_Replace", resourceCulture);
            }
        }
        
        public static string DescriptionForStringSubstring {
            get {
                return Manager.GetString("DescriptionFor_String_Substring", resourceCulture);
            }
        }
        
        public static string DescriptionForStringToDateTime {
            get {
                return Manager.GetString("DescriptionFor_String_ToDateTime", resourceCulture);
            }
        }
        
        public static string DescriptionForStringToLower {
            get {
                return Manager.GetString("DescriptionFor_String_ToLower", resourceCulture);
            }
        }
        
        public static string DescriptionForStringToReal {
            get {
                return Manager.GetString("DescriptionFor_String_ToReal", resourceCulture);
            }
        }
        
        public static string DescriptionForStringToUpper {
            get {
                return Manager.GetString("DescriptionFor_String_ToUpper", resourceCulture);
            }
        }
        
        public static string DescriptionForStringTrim {
            get {
                return Manager.GetString("DescriptionFor_String_Trim", resourceCulture);
            }
        }
        
        public static string DescriptionForStringNamespace {
            get {
                return Manager.GetString("DescriptionFor_StringNamespace", resourceCulture);
            }
        }
        
        public static string DescriptionForTableFunctionAvailableRowCount {
            get {
                return Manager.GetString("DescriptionFor_TableFunction_AvailableRowCount", resourceCulture);
            }
        }
        
        public static string DescriptionForTableFunctionColumnForName {
            get {
                return Manager.GetString("DescriptionFor_TableFunction_ColumnForName", resourceCulture);
            }
        }
        
        public static string DescriptionForTableFunctionTimeIndexedInterval {
            get {
                return Manager.GetString("DescriptionFor_TableFunction_TimeIndexedInterval", resourceCulture);
            }
        }
        
        public static string DescriptionForTableFunctionTimeIndexedOffset {
            get {
                return Manager.GetString("DescriptionFor_TableFunction_TimeIndexedOffset", resourceCulture);
            }
        }
        
        public static string DescriptionForTableFunctionTimeIndexedRow {
            get {
                return Manager.GetString("DescriptionFor_TableFunction_TimeIndexedRow", resourceCulture);
            }
        }
        
        public static string DescriptionForTablePropertyFunctionRandomRow {
            get {
                return Manager.GetString("DescriptionFor_TablePropertyFunction_RandomRow", resourceCulture);
            }
        }
        
        public static string DescriptionForTablePropertyFunctionRandomValue {
            get {
                return Manager.GetString("DescriptionFor_TablePropertyFunction_RandomValue", resourceCulture);
            }
        }
        
        public static string DescriptionForTablePropertyFunctionRowForKey {
            get {
                return Manager.GetString("DescriptionFor_TablePropertyFunction_RowForKey", resourceCulture);
            }
        }
        
        public static string DescriptionForTablePropertyFunctionSum {
            get {
                return Manager.GetString("DescriptionFor_TablePropertyFunction_Sum", resourceCulture);
            }
        }
        
        public static string DescriptionForTablePropertyFunctionTimeIndexedValue {
            get {
                return Manager.GetString("DescriptionFor_TablePropertyFunction_TimeIndexedValue", resourceCulture);
            }
        }
        
        public static string DescriptionForTableStateFunctionRandomRow {
            get {
                return Manager.GetString("DescriptionFor_TableStateFunction_RandomRow", resourceCulture);
            }
        }
        
        public static string DescriptionForTableStateFunctionRandomValue {
            get {
                return Manager.GetString("DescriptionFor_TableStateFunction_RandomValue", resourceCulture);
            }
        }
        
        public static string DescriptionForTableStateFunctionRowForKey {
            get {
                return Manager.GetString("DescriptionFor_TableStateFunction_RowForKey", resourceCulture);
            }
        }
        
        public static string DescriptionForTrueKeyword {
            get {
                return Manager.GetString("DescriptionFor_TrueKeyword", resourceCulture);
            }
        }
        
        public static string DesignEdition {
            get {
                return Manager.GetString("DesignEdition", resourceCulture);
            }
        }
        
        public static string DesignEditionShort {
            get {
                return Manager.GetString("DesignEditionShort", resourceCulture);
            }
        }
        
        public static string DestroyDestroyTypeDescription {
            get {
                return Manager.GetString("Destroy_DestroyType_Description", resourceCulture);
            }
        }
        
        public static string DestroyDestroyTypeDisplayName {
            get {
                return Manager.GetString("Destroy_DestroyType_DisplayName", resourceCulture);
            }
        }
        
        public static string DestroyEntityObjectDescription {
            get {
                return Manager.GetString("Destroy_EntityObject_Description", resourceCulture);
            }
        }
        
        public static string DestroyEntityObjectDisplayName {
            get {
                return Manager.GetString("Destroy_EntityObject_DisplayName", resourceCulture);
            }
        }
        
        public static string DestroyFailedExitDescription {
            get {
                return Manager.GetString("Destroy_FailedExit_Description", resourceCulture);
            }
        }
        
        public static string DestroyFailedExitDisplayName {
            get {
                return Manager.GetString("Destroy_FailedExit_DisplayName", resourceCulture);
            }
        }
        
        public static string DestroyOkExitDescription {
            get {
                return Manager.GetString("Destroy_OkExit_Description", resourceCulture);
            }
        }
        
        public static string DestroyOkExitDisplayName {
            get {
                return Manager.GetString("Destroy_OkExit_DisplayName", resourceCulture);
            }
        }
        
        public static string DestroyRecordEntityStatisticsDescription {
            get {
                return Manager.GetString("Destroy_RecordEntityStatistics_Description", resourceCulture);
            }
        }
        
        public static string DestroyRecordEntityStatisticsDisplayName {
            get {
                return Manager.GetString("Destroy_RecordEntityStatistics_DisplayName", resourceCulture);
            }
        }
        
        public static string DifferentMachineFailOpen {
            get {
                return Manager.GetString("DifferentMachineFailOpen", resourceCulture);
            }
        }
        
        public static string DimensionSize {
            get {
                return Manager.GetString("DimensionSize", resourceCulture);
            }
        }
        
        public static string DimensionSizeDesc {
            get {
                return Manager.GetString("DimensionSizeDesc", resourceCulture);
            }
        }
        
        public static string DisengageEntityMovementRateDescription {
            get {
                return Manager.GetString("Disengage_EntityMovementRate_Description", resourceCulture);
            }
        }
        
        public static string DisengageEntityMovementRateDisplayName {
            get {
                return Manager.GetString("Disengage_EntityMovementRate_DisplayName", resourceCulture);
            }
        }
        
        public static string DisplayNameProp {
            get {
                return Manager.GetString("DisplayNameProp", resourceCulture);
            }
        }
        
        public static string DropoffFailedExitDescription {
            get {
                return Manager.GetString("Dropoff_FailedExit_Description", resourceCulture);
            }
        }
        
        public static string DropoffFailedExitDisplayName {
            get {
                return Manager.GetString("Dropoff_FailedExit_DisplayName", resourceCulture);
            }
        }
        
        public static string DropoffFailIfBlockedDescription {
            get {
                return Manager.GetString("Dropoff_FailIfBlocked_Description", resourceCulture);
            }
        }
        
        public static string DropoffFailIfBlockedDisplayName {
            get {
                return Manager.GetString("Dropoff_FailIfBlocked_DisplayName", resourceCulture);
            }
        }
        
        public static string DropoffNodeNameDescription {
            get {
                return Manager.GetString("Dropoff_NodeName_Description", resourceCulture);
            }
        }
        
        public static string DropoffNodeNameDisplayName {
            get {
                return Manager.GetString("Dropoff_NodeName_DisplayName", resourceCulture);
            }
        }
        
        public static string DropoffOkExitDescription {
            get {
                return Manager.GetString("Dropoff_OkExit_Description", resourceCulture);
            }
        }
        
        public static string DropoffOkExitDisplayName {
            get {
                return Manager.GetString("Dropoff_OkExit_DisplayName", resourceCulture);
            }
        }
        
        public static string DropoffTransporterObjectDescription {
            get {
                return Manager.GetString("Dropoff_TransporterObject_Description", resourceCulture);
            }
        }
        
        public static string DropoffTransporterObjectDisplayName {
            get {
                return Manager.GetString("Dropoff_TransporterObject_DisplayName", resourceCulture);
            }
        }
        
        public static string DropoffTransporterTypeDescription {
            get {
                return Manager.GetString("Dropoff_TransporterType_Description", resourceCulture);
            }
        }
        
        public static string DropoffTransporterTypeDisplayName {
            get {
                return Manager.GetString("Dropoff_TransporterType_DisplayName", resourceCulture);
            }
        }
        
        public static string DropoffUnloadTimeDescription {
            get {
                return Manager.GetString("Dropoff_UnloadTime_Description", resourceCulture);
            }
        }
        
        public static string DropoffUnloadTimeDisplayName {
            get {
                return Manager.GetString("Dropoff_UnloadTime_DisplayName", resourceCulture);
            }
        }
        
        public static string DuplicateExperimentNameFormat1stCopy {
            get {
                return Manager.GetString("DuplicateExperiment_NameFormat_1stCopy", resourceCulture);
            }
        }
        
        public static string DuplicateExperimentNameFormatNthCopy {
            get {
                return Manager.GetString("DuplicateExperiment_NameFormat_NthCopy", resourceCulture);
            }
        }
        
        public static string DynamicObjectInstancePropertyClassDescription {
            get {
                return Manager.GetString("DynamicObjectInstanceProperty_ClassDescription", resourceCulture);
            }
        }
        
        public static string DynamicObjectInstancePropertyClassName {
            get {
                return Manager.GetString("DynamicObjectInstanceProperty_ClassName", resourceCulture);
            }
        }
        
        public static string DynamicObjectInstancePropertyUseDefaultEntityDescription {
            get {
                return Manager.GetString("DynamicObjectInstanceProperty_UseDefaultEntityDescription", resourceCulture);
            }
        }
        
        public static string DynamicObjectInstancePropertyUseDefaultEntityName {
            get {
                return Manager.GetString("DynamicObjectInstanceProperty_UseDefaultEntityName", resourceCulture);
            }
        }
        
        public static string ElementReportStatisticsDescription {
            get {
                return Manager.GetString("Element_ReportStatistics_Description", resourceCulture);
            }
        }
        
        public static string ElementReportStatisticsDisplayName {
            get {
                return Manager.GetString("Element_ReportStatistics_DisplayName", resourceCulture);
            }
        }
        
        public static string ElementDefinitionClassName {
            get {
                return Manager.GetString("ElementDefinition_ClassName", resourceCulture);
            }
        }
        
        public static string ElementDefinitionClassNamePluralForm {
            get {
                return Manager.GetString("ElementDefinition_ClassName_PluralForm", resourceCulture);
            }
        }
        
        public static string ElementDescriptionActivity {
            get {
                return Manager.GetString("ElementDescription_Activity", resourceCulture);
            }
        }
        
        public static string ElementDescriptionBatchLogic {
            get {
                return Manager.GetString("ElementDescription_BatchLogic", resourceCulture);
            }
        }
        
        public static string ElementDescriptionBillOfMaterials {
            get {
                return Manager.GetString("ElementDescription_BillOfMaterials", resourceCulture);
            }
        }
        
        public static string ElementDescriptionBillOfMaterialsGroup {
            get {
                return Manager.GetString("ElementDescription_BillOfMaterialsGroup", resourceCulture);
            }
        }
        
        public static string ElementDescriptionChangeoverLogic {
            get {
                return Manager.GetString("ElementDescription_ChangeoverLogic", resourceCulture);
            }
        }
        
        public static string ElementDescriptionConstraintLogic {
            get {
                return Manager.GetString("ElementDescription_ConstraintLogic", resourceCulture);
            }
        }
        
        public static string ElementDescriptionContainer {
            get {
                return Manager.GetString("ElementDescription_Container", resourceCulture);
            }
        }
        
        public static string ElementDescriptionCostCenter {
            get {
                return Manager.GetString("ElementDescription_CostCenter", resourceCulture);
            }
        }
        
        public static string ElementDescriptionCounter {
            get {
                return Manager.GetString("ElementDescription_Counter", resourceCulture);
            }
        }
        
        public static string ElementDescriptionFailure {
            get {
                return Manager.GetString("ElementDescription_Failure", resourceCulture);
            }
        }
        
        public static string ElementDescriptionInventory {
            get {
                return Manager.GetString("ElementDescription_Inventory", resourceCulture);
            }
        }
        
        public static string ElementDescriptionMaterial {
            get {
                return Manager.GetString("ElementDescription_Material", resourceCulture);
            }
        }
        
        public static string ElementDescriptionMonitor {
            get {
                return Manager.GetString("ElementDescription_Monitor", resourceCulture);
            }
        }
        
        public static string ElementDescriptionNetwork {
            get {
                return Manager.GetString("ElementDescription_Network", resourceCulture);
            }
        }
        
        public static string ElementDescriptionNeuralNetwork {
            get {
                return Manager.GetString("ElementDescription_NeuralNetwork", resourceCulture);
            }
        }
        
        public static string ElementDescriptionOperation {
            get {
                return Manager.GetString("ElementDescription_Operation", resourceCulture);
            }
        }
        
        public static string ElementDescriptionOutputStatistic {
            get {
                return Manager.GetString("ElementDescription_OutputStatistic", resourceCulture);
            }
        }
        
        public static string ElementDescriptionPathPlanner {
            get {
                return Manager.GetString("ElementDescription_PathPlanner", resourceCulture);
            }
        }
        
        public static string ElementDescriptionPeriodicStatistic {
            get {
                return Manager.GetString("ElementDescription_PeriodicStatistic", resourceCulture);
            }
        }
        
        public static string ElementDescriptionProcess {
            get {
                return Manager.GetString("ElementDescription_Process", resourceCulture);
            }
        }
        
        public static string ElementDescriptionRegulator {
            get {
                return Manager.GetString("ElementDescription_Regulator", resourceCulture);
            }
        }
        
        public static string ElementDescriptionRoutingGroup {
            get {
                return Manager.GetString("ElementDescription_RoutingGroup", resourceCulture);
            }
        }
        
        public static string ElementDescriptionStateStatistic {
            get {
                return Manager.GetString("ElementDescription_StateStatistic", resourceCulture);
            }
        }
        
        public static string ElementDescriptionStation {
            get {
                return Manager.GetString("ElementDescription_Station", resourceCulture);
            }
        }
        
        public static string ElementDescriptionStockQuant {
            get {
                return Manager.GetString("ElementDescription_StockQuant", resourceCulture);
            }
        }
        
        public static string ElementDescriptionStorage {
            get {
                return Manager.GetString("ElementDescription_Storage", resourceCulture);
            }
        }
        
        public static string ElementDescriptionStorageArea {
            get {
                return Manager.GetString("ElementDescription_StorageArea", resourceCulture);
            }
        }
        
        public static string ElementDescriptionStorageBin {
            get {
                return Manager.GetString("ElementDescription_StorageBin", resourceCulture);
            }
        }
        
        public static string ElementDescriptionTallyStatistic {
            get {
                return Manager.GetString("ElementDescription_TallyStatistic", resourceCulture);
            }
        }
        
        public static string ElementDescriptionTaskSequence {
            get {
                return Manager.GetString("ElementDescription_TaskSequence", resourceCulture);
            }
        }
        
        public static string ElementDescriptionTimer {
            get {
                return Manager.GetString("ElementDescription_Timer", resourceCulture);
            }
        }
        
        public static string ElementPropertyAllowProcessInputArgumentsDescription {
            get {
                return Manager.GetString("ElementProperty_AllowProcessInputArgumentsDescription", resourceCulture);
            }
        }
        
        public static string ElementPropertyAllowProcessInputArgumentsName {
            get {
                return Manager.GetString("ElementProperty_AllowProcessInputArgumentsName", resourceCulture);
            }
        }
        
        public static string ElementPropertyAllowProcessReturnValuesDescription {
            get {
                return Manager.GetString("ElementProperty_AllowProcessReturnValuesDescription", resourceCulture);
            }
        }
        
        public static string ElementPropertyAllowProcessReturnValuesName {
            get {
                return Manager.GetString("ElementProperty_AllowProcessReturnValuesName", resourceCulture);
            }
        }
        
        public static string ElementPropertyClassName {
            get {
                return Manager.GetString("ElementProperty_ClassName", resourceCulture);
            }
        }
        
        public static string ElementPropertyDisplayJustObjectInstanceSelections {
            get {
                return Manager.GetString("ElementProperty_DisplayJustObjectInstanceSelections", resourceCulture);
            }
        }
        
        public static string ElementPropertyDisplayJustObjectInstanceSelectionsDescription {
            get {
                return Manager.GetString("ElementProperty_DisplayJustObjectInstanceSelectionsDescription", resourceCulture);
            }
        }
        
        public static string ElementPropertyInitialPropertyValuesDescription {
            get {
                return Manager.GetString("ElementProperty_InitialPropertyValuesDescription", resourceCulture);
            }
        }
        
        public static string ElementPropertyInitialPropertyValuesName {
            get {
                return Manager.GetString("ElementProperty_InitialPropertyValuesName", resourceCulture);
            }
        }
        
        public static string ElementPropertyLongDescription {
            get {
                return Manager.GetString("ElementProperty_LongDescription", resourceCulture);
            }
        }
        
        public static string ElementPropertyReferenceTypeDescription {
            get {
                return Manager.GetString("ElementProperty_ReferenceTypeDescription", resourceCulture);
            }
        }
        
        public static string ElementPropertyReferenceTypeName {
            get {
                return Manager.GetString("ElementProperty_ReferenceTypeName", resourceCulture);
            }
        }
        
        public static string ElementPropertyShortDescription {
            get {
                return Manager.GetString("ElementProperty_ShortDescription", resourceCulture);
            }
        }
        
        public static string ElementReferenceStateClassDescription {
            get {
                return Manager.GetString("ElementReferenceState_ClassDescription", resourceCulture);
            }
        }
        
        public static string ElementReferenceStateClassName {
            get {
                return Manager.GetString("ElementReferenceState_ClassName", resourceCulture);
            }
        }
        
        public static string EndActivityEndedExitDescription {
            get {
                return Manager.GetString("EndActivity_EndedExit_Description", resourceCulture);
            }
        }
        
        public static string EndActivityEndedExitDisplayName {
            get {
                return Manager.GetString("EndActivity_EndedExit_DisplayName", resourceCulture);
            }
        }
        
        public static string EndActivityNextBatchExitDescription {
            get {
                return Manager.GetString("EndActivity_NextBatchExit_Description", resourceCulture);
            }
        }
    }
}
