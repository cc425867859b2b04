/*
 * Looks up display text by key, with one static method per text. Each method passes a fixed key
 * literal and the shared resourceCulture to Manager.GetString and returns the result unchanged.
 * None of them caches, branches or checks arguments. The methods share no state except Manager and
 * resourceCulture, so they can be called in any order, and the text returned depends on the value
 * of resourceCulture at the moment of the call. Entries run in alphabetical order of their keys,
 * ignoring case, with an underscore sorting before any letter.
 */
namespace Localization
{
	using System.CodeDom.Compiler;
	using System.Resources;
	using System.Runtime.CompilerServices;

	internal partial class ResourceStrings
	{
		/// <summary>
		/// Each method name is its key with the underscores dropped:
		/// "Operation_PerUseCostAccrualMethod_DisplayName" becomes
		/// OperationPerUseCostAccrualMethodDisplayName. The compiler does not check this mapping,
		/// so a typo in the literal still builds and only shows up when the lookup runs.
		/// </summary>
		[SpecialName]
		public static string OperationPerUseCostAccrualMethodDisplayName()
		{
			// resourceCulture is read on every call, not captured once. If it is reassigned
			// between two calls, the second call looks up text for the new culture, while any
			// string already returned stays as it was.
			return Manager.GetString("Operation_PerUseCostAccrualMethod_DisplayName", resourceCulture);
		}

		/// <summary>
		/// Description and DisplayName read separate keys, "Operation_Quantity_Description" and
		/// "Operation_Quantity_DisplayName". Changing the short label therefore leaves the longer
		/// text alone, and each one needs its own entry in every culture.
		/// </summary>
		[SpecialName]
		public static string OperationQuantityDescription()
		{
			return Manager.GetString("Operation_Quantity_Description", resourceCulture);
		}

		[SpecialName]
		public static string OperationQuantityDisplayName()
		{
			return Manager.GetString("Operation_Quantity_DisplayName", resourceCulture);
		}

		/// <summary>
		/// RecordResourceCost sorts after Quantity and before RequestMove. Comparing "Rec" with
		/// "Req" ends at 'c' against 'q', so a new Operation key goes wherever that
		/// letter-by-letter comparison places it.
		/// </summary>
		[SpecialName]
		public static string OperationRecordResourceCostDescription()
		{
			return Manager.GetString("Operation_RecordResourceCost_Description", resourceCulture);
		}

		[SpecialName]
		public static string OperationRecordResourceCostDisplayName()
		{
			return Manager.GetString("Operation_RecordResourceCost_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string OperationRequestMoveDescription()
		{
			return Manager.GetString("Operation_RequestMove_Description", resourceCulture);
		}

		[SpecialName]
		public static string OperationRequestMoveDisplayName()
		{
			return Manager.GetString("Operation_RequestMove_DisplayName", resourceCulture);
		}

		/// <summary>
		/// The three Selection keys follow as Condition, Expression, Goal, because 'C' &lt; 'E'
		/// &lt; 'G'. Adding a fourth Selection entry out of order would break the strict key
		/// ordering of the list.
		/// </summary>
		[SpecialName]
		public static string OperationSelectionConditionDescription()
		{
			return Manager.GetString("Operation_SelectionCondition_Description", resourceCulture);
		}

		[SpecialName]
		public static string OperationSelectionConditionDisplayName()
		{
			return Manager.GetString("Operation_SelectionCondition_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string OperationSelectionExpressionDescription()
		{
			return Manager.GetString("Operation_SelectionExpression_Description", resourceCulture);
		}

		[SpecialName]
		public static string OperationSelectionExpressionDisplayName()
		{
			return Manager.GetString("Operation_SelectionExpression_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string OperationSelectionGoalDescription()
		{
			return Manager.GetString("Operation_SelectionGoal_Description", resourceCulture);
		}

		[SpecialName]
		public static string OperationSelectionGoalDisplayName()
		{
			return Manager.GetString("Operation_SelectionGoal_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string OperationUnitsPerObjectDescription()
		{
			return Manager.GetString("Operation_UnitsPerObject_Description", resourceCulture);
		}

		[SpecialName]
		public static string OperationUnitsPerObjectDisplayName()
		{
			return Manager.GetString("Operation_UnitsPerObject_DisplayName", resourceCulture);
		}

		/// <summary>
		/// No underscores appear in this key, so "OrientationPitchProp" is both the key and the
		/// method name. A method name alone cannot tell whether its key had underscores; only the
		/// literal shows which form the resource entry uses.
		/// </summary>
		[SpecialName]
		public static string OrientationPitchProp()
		{
			return Manager.GetString("OrientationPitchProp", resourceCulture);
		}

		/// <summary>
		/// This key ends in "PropDesc", while ParentClassPropDescription further down uses
		/// "PropDescription". The suffix is part of the literal, so a resource entry spelled with
		/// the other suffix would not be the one found here.
		/// </summary>
		[SpecialName]
		public static string OrientationPitchPropDesc()
		{
			return Manager.GetString("OrientationPitchPropDesc", resourceCulture);
		}

		/// <summary>
		/// "OrientationProp" comes after "OrientationPitchPropDesc" because, after the shared
		/// "OrientationP", 'i' sorts before 'r'. It comes before "OrientationRollProp" because 'P'
		/// sorts before 'R'.
		/// </summary>
		[SpecialName]
		public static string OrientationProp()
		{
			return Manager.GetString("OrientationProp", resourceCulture);
		}

		[SpecialName]
		public static string OrientationPropDesc()
		{
			return Manager.GetString("OrientationPropDesc", resourceCulture);
		}

		[SpecialName]
		public static string OrientationRollProp()
		{
			return Manager.GetString("OrientationRollProp", resourceCulture);
		}

		[SpecialName]
		public static string OrientationRollPropDesc()
		{
			return Manager.GetString("OrientationRollPropDesc", resourceCulture);
		}

		[SpecialName]
		public static string OrientationYawProp()
		{
			return Manager.GetString("OrientationYawProp", resourceCulture);
		}

		[SpecialName]
		public static string OrientationYawPropDesc()
		{
			return Manager.GetString("OrientationYawPropDesc", resourceCulture);
		}

		/// <summary>
		/// Output message keys carry two underscore-joined prefixes, "OutputMessage_" and
		/// "DataExport_". Both vanish from the method name, so a search for the key text will not
		/// find the method.
		/// </summary>
		[SpecialName]
		public static string OutputMessageDataExportBeginningExperiment()
		{
			return Manager.GetString("OutputMessage_DataExport_BeginningExperiment", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataExportErrorExportingData()
		{
			return Manager.GetString("OutputMessage_DataExport_ErrorExportingData", resourceCulture);
		}

		/// <summary>
		/// This "_Scenario" key sits before "OutputMessage_DataExport_ErrorExportingDataFromLog"
		/// because underscore sorts before letters. After the shared "...ErrorExportingData", '_'
		/// wins against 'F'. Sorting by method name would put FromLog first, so new entries are
		/// placed by their key.
		/// </summary>
		[SpecialName]
		public static string OutputMessageDataExportErrorExportingDataScenario()
		{
			// Dropping underscores can merge names: a key "X_Scenario" and a key "XScenario" would
			// both give the method name XScenario. A new key that differs from an existing one
			// only by underscores would need a method name chosen by hand.
			return Manager.GetString("OutputMessage_DataExport_ErrorExportingData_Scenario", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataExportErrorExportingDataFromLog()
		{
			return Manager.GetString("OutputMessage_DataExport_ErrorExportingDataFromLog", resourceCulture);
		}

		/// <summary>
		/// "ExperimentComplete" follows "ErrorExportingDataFromLog" because 'r' sorts before 'x' at
		/// the second letter of the last segment. The whole ErrorExporting group therefore lies
		/// between BeginningExperiment and ExperimentComplete.
		/// </summary>
		[SpecialName]
		public static string OutputMessageDataExportExperimentComplete()
		{
			return Manager.GetString("OutputMessage_DataExport_ExperimentComplete", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataExportExportCancelled()
		{
			return Manager.GetString("OutputMessage_DataExport_ExportCancelled", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataExportExportCancelledScenario()
		{
			return Manager.GetString("OutputMessage_DataExport_ExportCancelled_Scenario", resourceCulture);
		}

		/// <summary>
		/// "ExportedData" and "ExportedData_Scenario" are separate keys. Editing the plain message
		/// leaves its Scenario variant unchanged, and the reverse is also true.
		/// </summary>
		[SpecialName]
		public static string OutputMessageDataExportExportedData()
		{
			return Manager.GetString("OutputMessage_DataExport_ExportedData", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataExportExportedDataScenario()
		{
			return Manager.GetString("OutputMessage_DataExport_ExportedData_Scenario", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataExportExportedLogData()
		{
			return Manager.GetString("OutputMessage_DataExport_ExportedLogData", resourceCulture);
		}

		/// <summary>
		/// "Exported..." sorts before "Exporting..." because 'e' &lt; 'i' after "Export". The four
		/// Exported entries therefore all come before the four Exporting entries.
		/// </summary>
		[SpecialName]
		public static string OutputMessageDataExportExportingData()
		{
			return Manager.GetString("OutputMessage_DataExport_ExportingData", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataExportExportingDataScenario()
		{
			return Manager.GetString("OutputMessage_DataExport_ExportingData_Scenario", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataExportExportingLogData()
		{
			return Manager.GetString("OutputMessage_DataExport_ExportingLogData", resourceCulture);
		}

		/// <summary>
		/// FinishedExportScript and RunningExportScript each have a plain key and a "_Scenario"
		/// key. The pairs differ only in their first segment word, so picking the wrong accessor
		/// still compiles and returns the other message.
		/// </summary>
		[SpecialName]
		public static string OutputMessageDataExportFinishedExportScript()
		{
			return Manager.GetString("OutputMessage_DataExport_FinishedExportScript", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataExportFinishedExportScriptScenario()
		{
			return Manager.GetString("OutputMessage_DataExport_FinishedExportScript_Scenario", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataExportRunningExportScript()
		{
			return Manager.GetString("OutputMessage_DataExport_RunningExportScript", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataExportRunningExportScriptScenario()
		{
			return Manager.GetString("OutputMessage_DataExport_RunningExportScript_Scenario", resourceCulture);
		}

		/// <summary>
		/// DataImport keys start here. "OutputMessage_DataExport_" sorts before
		/// "OutputMessage_DataImport_" because 'E' &lt; 'I', so every DataExport entry comes first.
		/// </summary>
		[SpecialName]
		public static string OutputMessageDataImportBeginningTableDataReset()
		{
			return Manager.GetString("OutputMessage_DataImport_BeginningTableDataReset", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataImportErrorImportingDataForTable()
		{
			return Manager.GetString("OutputMessage_DataImport_ErrorImportingDataForTable", resourceCulture);
		}

		/// <summary>
		/// "FinishedTableImporting" and "FinishedTablesImporting" differ by a single 's', in both
		/// key and method name. Choosing the wrong one builds without error and shows the other
		/// text. Going by sort order, "Table" then '_' or 'I' comes before "Tables".
		/// </summary>
		[SpecialName]
		public static string OutputMessageDataImportFinishedTableImporting()
		{
			return Manager.GetString("OutputMessage_DataImport_FinishedTableImporting", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataImportFinishedTableImportingScenario()
		{
			return Manager.GetString("OutputMessage_DataImport_FinishedTableImporting_Scenario", resourceCulture);
		}

		/// <summary>
		/// The plural keys come after both singular keys, "...TableImporting" and
		/// "...TableImporting_Scenario". 'I' sorts before 's' at the position where the two
		/// spellings diverge.
		/// </summary>
		[SpecialName]
		public static string OutputMessageDataImportFinishedTablesImporting()
		{
			return Manager.GetString("OutputMessage_DataImport_FinishedTablesImporting", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataImportFinishedTablesImportingScenario()
		{
			return Manager.GetString("OutputMessage_DataImport_FinishedTablesImporting_Scenario", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataImportImportedData()
		{
			return Manager.GetString("OutputMessage_DataImport_ImportedData", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataImportImportingData()
		{
			return Manager.GetString("OutputMessage_DataImport_ImportingData", resourceCulture);
		}

		/// <summary>
		/// RunningTableImporting and RunningTablesImporting repeat the singular and plural split of
		/// the Finished entries above. There are four keys here, each with its own text.
		/// </summary>
		[SpecialName]
		public static string OutputMessageDataImportRunningTableImporting()
		{
			return Manager.GetString("OutputMessage_DataImport_RunningTableImporting", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataImportRunningTableImportingScenario()
		{
			return Manager.GetString("OutputMessage_DataImport_RunningTableImporting_Scenario", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataImportRunningTablesImporting()
		{
			return Manager.GetString("OutputMessage_DataImport_RunningTablesImporting", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageDataImportRunningTablesImportingScenario()
		{
			return Manager.GetString("OutputMessage_DataImport_RunningTablesImporting_Scenario", resourceCulture);
		}

		/// <summary>
		/// "TableDataResetCancelled" is the last DataImport key because 'T' sorts after 'R'.
		/// "BeginningTableDataReset" opens the group and this entry closes it.
		/// </summary>
		[SpecialName]
		public static string OutputMessageDataImportTableDataResetCancelled()
		{
			return Manager.GetString("OutputMessage_DataImport_TableDataResetCancelled", resourceCulture);
		}

		/// <summary>
		/// "OutputMessage_ExportScript_Error" follows every DataImport key, since 'E' sorts after
		/// 'D' at the segment after "OutputMessage_". Its "_Scenario" sibling comes right after it.
		/// </summary>
		[SpecialName]
		public static string OutputMessageExportScriptError()
		{
			return Manager.GetString("OutputMessage_ExportScript_Error", resourceCulture);
		}

		[SpecialName]
		public static string OutputMessageExportScriptErrorScenario()
		{
			return Manager.GetString("OutputMessage_ExportScript_Error_Scenario", resourceCulture);
		}

		/// <summary>
		/// The OutputStatistic keys go Category, DataItem, DataSource, Expression, UnitType, Value.
		/// DataItem precedes DataSource because 'I' &lt; 'S'.
		/// </summary>
		[SpecialName]
		public static string OutputStatisticCategoryDescription()
		{
			return Manager.GetString("OutputStatistic_Category_Description", resourceCulture);
		}

		[SpecialName]
		public static string OutputStatisticCategoryDisplayName()
		{
			return Manager.GetString("OutputStatistic_Category_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string OutputStatisticDataItemDescription()
		{
			return Manager.GetString("OutputStatistic_DataItem_Description", resourceCulture);
		}

		[SpecialName]
		public static string OutputStatisticDataItemDisplayName()
		{
			return Manager.GetString("OutputStatistic_DataItem_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string OutputStatisticDataSourceDescription()
		{
			return Manager.GetString("OutputStatistic_DataSource_Description", resourceCulture);
		}

		[SpecialName]
		public static string OutputStatisticDataSourceDisplayName()
		{
			return Manager.GetString("OutputStatistic_DataSource_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string OutputStatisticExpressionDescription()
		{
			return Manager.GetString("OutputStatistic_Expression_Description", resourceCulture);
		}

		[SpecialName]
		public static string OutputStatisticExpressionDisplayName()
		{
			return Manager.GetString("OutputStatistic_Expression_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string OutputStatisticUnitTypeDescription()
		{
			return Manager.GetString("OutputStatistic_UnitType_Description", resourceCulture);
		}

		[SpecialName]
		public static string OutputStatisticUnitTypeDisplayName()
		{
			return Manager.GetString("OutputStatistic_UnitType_DisplayName", resourceCulture);
		}

		/// <summary>
		/// For Value, only the Description key is read, so this accessor's text is separate from
		/// any label chosen by the caller.
		/// </summary>
		[SpecialName]
		public static string OutputStatisticValueDescription()
		{
			return Manager.GetString("OutputStatistic_Value_Description", resourceCulture);
		}

		/// <summary>
		/// "ParameterListCollectionName" has no underscore and no DisplayName or Prop suffix. It
		/// sorts before "ParentClassProp" because 'a' &lt; 'e' at the fourth letter.
		/// </summary>
		[SpecialName]
		public static string ParameterListCollectionName()
		{
			return Manager.GetString("ParameterListCollectionName", resourceCulture);
		}

		[SpecialName]
		public static string ParentClassProp()
		{
			return Manager.GetString("ParentClassProp", resourceCulture);
		}

		/// <summary>
		/// "ParentClassPropDescription" comes after "ParentClassProp" because a key that is a
		/// prefix of another sorts first. The Prop accessor therefore comes before its Description
		/// in each pair of this kind.
		/// </summary>
		[SpecialName]
		public static string ParentClassPropDescription()
		{
			return Manager.GetString("ParentClassPropDescription", resourceCulture);
		}

		/// <summary>
		/// Park, Pickup and PlanVisit each have their own FailedExit, OkExit, SelectionGoal or
		/// EntityObject keys, for example "Park_FailedExit_Description" and
		/// "Pickup_FailedExit_Description". Wording shared between them must be kept in each
		/// separate entry.
		/// </summary>
		[SpecialName]
		public static string ParkEntityObjectDescription()
		{
			return Manager.GetString("Park_EntityObject_Description", resourceCulture);
		}

		[SpecialName]
		public static string ParkEntityObjectDisplayName()
		{
			return Manager.GetString("Park_EntityObject_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string ParkEntityTypeDescription()
		{
			return Manager.GetString("Park_EntityType_Description", resourceCulture);
		}

		[SpecialName]
		public static string ParkEntityTypeDisplayName()
		{
			return Manager.GetString("Park_EntityType_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string ParkFailedExitDescription()
		{
			return Manager.GetString("Park_FailedExit_Description", resourceCulture);
		}

		[SpecialName]
		public static string ParkFailedExitDisplayName()
		{
			return Manager.GetString("Park_FailedExit_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string ParkNodeNameDescription()
		{
			return Manager.GetString("Park_NodeName_Description", resourceCulture);
		}

		[SpecialName]
		public static string ParkNodeNameDisplayName()
		{
			return Manager.GetString("Park_NodeName_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string ParkOkExitDescription()
		{
			return Manager.GetString("Park_OkExit_Description", resourceCulture);
		}

		[SpecialName]
		public static string ParkOkExitDisplayName()
		{
			return Manager.GetString("Park_OkExit_DisplayName", resourceCulture);
		}

		/// <summary>
		/// "Park_TokenWaitAction" is the last Park key, since 'T' sorts after 'O' in "OkExit". The
		/// Parse keys start next because "Park" &lt; "Pars" ('k' &lt; 's').
		/// </summary>
		[SpecialName]
		public static string ParkTokenWaitActionDescription()
		{
			return Manager.GetString("Park_TokenWaitAction_Description", resourceCulture);
		}

		[SpecialName]
		public static string ParkTokenWaitActionDisplayName()
		{
			return Manager.GetString("Park_TokenWaitAction_DisplayName", resourceCulture);
		}

		/// <summary>
		/// These Parse keys use "Prop" and "PropDescription" suffixes with no underscores, so the
		/// key and the method name are identical.
		/// </summary>
		[SpecialName]
		public static string ParseElementFunctionsInExpressionsLastProp()
		{
			return Manager.GetString("ParseElementFunctionsInExpressionsLastProp", resourceCulture);
		}

		[SpecialName]
		public static string ParseElementFunctionsInExpressionsLastPropDescription()
		{
			return Manager.GetString("ParseElementFunctionsInExpressionsLastPropDescription", resourceCulture);
		}

		[SpecialName]
		public static string ParseNonEntityAssociatedObjectForPropertyReferenceProp()
		{
			return Manager.GetString("ParseNonEntityAssociatedObjectForPropertyReferenceProp", resourceCulture);
		}

		[SpecialName]
		public static string ParseNonEntityAssociatedObjectForPropertyReferencePropDescription()
		{
			return Manager.GetString("ParseNonEntityAssociatedObjectForPropertyReferencePropDescription", resourceCulture);
		}

		/// <summary>
		/// Here the Description accessor comes before the Prop one. That is the reverse of the
		/// surrounding pairs, because "...ExpressionParentDescription" and
		/// "...ExpressionParentProp" differ at 'D' against 'P', and neither key is a prefix of the
		/// other.
		/// </summary>
		[SpecialName]
		public static string ParseParentObjectWithFallbackToExpressionParentDescription()
		{
			return Manager.GetString("ParseParentObjectWithFallbackToExpressionParentDescription", resourceCulture);
		}

		[SpecialName]
		public static string ParseParentObjectWithFallbackToExpressionParentProp()
		{
			return Manager.GetString("ParseParentObjectWithFallbackToExpressionParentProp", resourceCulture);
		}

		/// <summary>
		/// "ParsePropertiesForObjectType..." sorts after "ParseParentObject..." because 'a' &lt;
		/// 'r' after "ParseP". It is the last Parse entry.
		/// </summary>
		[SpecialName]
		public static string ParsePropertiesForObjectTypeForAutoCreatedObjectsFirstProp()
		{
			return Manager.GetString("ParsePropertiesForObjectTypeForAutoCreatedObjectsFirstProp", resourceCulture);
		}

		[SpecialName]
		public static string ParsePropertiesForObjectTypeForAutoCreatedObjectsFirstPropDescription()
		{
			return Manager.GetString("ParsePropertiesForObjectTypeForAutoCreatedObjectsFirstPropDescription", resourceCulture);
		}

		[SpecialName]
		public static string PartnerEdition()
		{
			return Manager.GetString("PartnerEdition", resourceCulture);
		}

		/// <summary>
		/// "PartnerEditionShort" has "PartnerEdition" as its prefix, so it follows directly. The
		/// two keys return separate strings.
		/// </summary>
		[SpecialName]
		public static string PartnerEditionShort()
		{
			return Manager.GetString("PartnerEditionShort", resourceCulture);
		}

		[SpecialName]
		public static string PartnerNotification()
		{
			return Manager.GetString("PartnerNotification", resourceCulture);
		}

		[SpecialName]
		public static string PartnerStartupMessage()
		{
			return Manager.GetString("PartnerStartupMessage", resourceCulture);
		}

		/// <summary>
		/// "PathPlanner_" follows "Partner" because 'r' &lt; 't' at the fourth letter. The planner
		/// keys run PlanPathCondition, RequestQueue, RequestRankingExpression, RequestRankingRule.
		/// </summary>
		[SpecialName]
		public static string PathPlannerPlanPathConditionDescription()
		{
			return Manager.GetString("PathPlanner_PlanPathCondition_Description", resourceCulture);
		}

		[SpecialName]
		public static string PathPlannerPlanPathConditionDisplayName()
		{
			return Manager.GetString("PathPlanner_PlanPathCondition_DisplayName", resourceCulture);
		}

		/// <summary>
		/// RequestQueue has only a Description key among these accessors.
		/// </summary>
		[SpecialName]
		public static string PathPlannerRequestQueueDescription()
		{
			return Manager.GetString("PathPlanner_RequestQueue_Description", resourceCulture);
		}

		[SpecialName]
		public static string PathPlannerRequestRankingExpressionDescription()
		{
			return Manager.GetString("PathPlanner_RequestRankingExpression_Description", resourceCulture);
		}

		[SpecialName]
		public static string PathPlannerRequestRankingExpressionDisplayName()
		{
			return Manager.GetString("PathPlanner_RequestRankingExpression_DisplayName", resourceCulture);
		}

		/// <summary>
		/// "RequestRankingExpression" comes before "RequestRankingRule" because 'E' &lt; 'R'. Each
		/// one has its own DisplayName and Description keys.
		/// </summary>
		[SpecialName]
		public static string PathPlannerRequestRankingRuleDescription()
		{
			return Manager.GetString("PathPlanner_RequestRankingRule_Description", resourceCulture);
		}

		[SpecialName]
		public static string PathPlannerRequestRankingRuleDisplayName()
		{
			return Manager.GetString("PathPlanner_RequestRankingRule_DisplayName", resourceCulture);
		}

		/// <summary>
		/// This key mixes conventions:
		/// "PeriodicOutputStatisticLogExpression_PropertyDescription_Expression" uses underscores,
		/// while the WarningContent and WarningHeading keys below use none. Removing the
		/// underscores makes all three method names look alike.
		/// </summary>
		[SpecialName]
		public static string PeriodicOutputStatisticLogExpressionPropertyDescriptionExpression()
		{
			return Manager.GetString("PeriodicOutputStatisticLogExpression_PropertyDescription_Expression", resourceCulture);
		}

		/// <summary>
		/// WarningContent and WarningHeading are separate keys, so the heading and the body of one
		/// warning are stored and translated separately.
		/// </summary>
		[SpecialName]
		public static string PeriodicOutputStatisticLogExpressionWarningContent()
		{
			return Manager.GetString("PeriodicOutputStatisticLogExpressionWarningContent", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicOutputStatisticLogExpressionWarningHeading()
		{
			return Manager.GetString("PeriodicOutputStatisticLogExpressionWarningHeading", resourceCulture);
		}

		/// <summary>
		/// The State variant repeats the Output pattern with three keys:
		/// PropertyDescription_Expression, WarningContent and WarningHeading. It sorts after
		/// "PeriodicOutput" because 'S' &gt; 'O'.
		/// </summary>
		[SpecialName]
		public static string PeriodicStateStatisticLogExpressionPropertyDescriptionExpression()
		{
			return Manager.GetString("PeriodicStateStatisticLogExpression_PropertyDescription_Expression", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStateStatisticLogExpressionWarningContent()
		{
			return Manager.GetString("PeriodicStateStatisticLogExpressionWarningContent", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStateStatisticLogExpressionWarningHeading()
		{
			return Manager.GetString("PeriodicStateStatisticLogExpressionWarningHeading", resourceCulture);
		}

		/// <summary>
		/// "AnchorDateTime" sorts before "AnchorDateType" because 'i' &lt; 'y' at the last
		/// differing letter. The two pairs are easy to mix up when picking an accessor.
		/// </summary>
		[SpecialName]
		public static string PeriodicStatisticAnchorDateTimeDescription()
		{
			return Manager.GetString("PeriodicStatistic_AnchorDateTime_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticAnchorDateTimeDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_AnchorDateTime_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticAnchorDateTypeDescription()
		{
			return Manager.GetString("PeriodicStatistic_AnchorDateType_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticAnchorDateTypeDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_AnchorDateType_DisplayName", resourceCulture);
		}

		/// <summary>
		/// Several PeriodicStatistic entries, such as Average, Maximum and Minimum, read only a
		/// Description key.
		/// </summary>
		[SpecialName]
		public static string PeriodicStatisticAverageDescription()
		{
			return Manager.GetString("PeriodicStatistic_Average_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticLogRawStatisticsDescription()
		{
			return Manager.GetString("PeriodicStatistic_LogRawStatistics_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticLogRawStatisticsDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_LogRawStatistics_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticMaximumDescription()
		{
			return Manager.GetString("PeriodicStatistic_Maximum_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticMinimumDescription()
		{
			return Manager.GetString("PeriodicStatistic_Minimum_Description", resourceCulture);
		}

		/// <summary>
		/// "NumberObservations" comes before "NumberOfPeriods" because 'b' &lt; 'f' after
		/// "NumberO".
		/// </summary>
		[SpecialName]
		public static string PeriodicStatisticNumberObservationsDescription()
		{
			return Manager.GetString("PeriodicStatistic_NumberObservations_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticNumberOfPeriodsDescription()
		{
			return Manager.GetString("PeriodicStatistic_NumberOfPeriods_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticNumberOfPeriodsDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_NumberOfPeriods_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticOutputStatisticNameDescription()
		{
			return Manager.GetString("PeriodicStatistic_OutputStatisticName_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticOutputStatisticNameDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_OutputStatisticName_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticOverallAverageDescription()
		{
			return Manager.GetString("PeriodicStatistic_OverallAverage_Description", resourceCulture);
		}

		/// <summary>
		/// "OverallAverage_Description" sorts before "OverallAverageValueChange_Description"
		/// because '_' comes before 'V' at the first differing character.
		/// </summary>
		[SpecialName]
		public static string PeriodicStatisticOverallAverageValueChangeDescription()
		{
			return Manager.GetString("PeriodicStatistic_OverallAverageValueChange_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticOverallMaximumDescription()
		{
			return Manager.GetString("PeriodicStatistic_OverallMaximum_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticOverallMinimumDescription()
		{
			return Manager.GetString("PeriodicStatistic_OverallMinimum_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticOverallNumberObservationsDescription()
		{
			return Manager.GetString("PeriodicStatistic_OverallNumberObservations_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticOverallTotalValueChangeDescription()
		{
			return Manager.GetString("PeriodicStatistic_OverallTotalValueChange_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticPeriodEndTimeDescription()
		{
			return Manager.GetString("PeriodicStatistic_PeriodEndTime_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticPeriodLengthDescription()
		{
			return Manager.GetString("PeriodicStatistic_PeriodLength_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticPeriodLengthDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_PeriodLength_DisplayName", resourceCulture);
		}

		/// <summary>
		/// "PeriodLength" and "PeriodLengths" differ only by a trailing 's' in the key and in the
		/// method name. The shorter one sorts first, and choosing the wrong one returns the other
		/// text without a build error.
		/// </summary>
		[SpecialName]
		public static string PeriodicStatisticPeriodLengthsDescription()
		{
			return Manager.GetString("PeriodicStatistic_PeriodLengths_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticPeriodLengthsDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_PeriodLengths_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticPeriodNameDescription()
		{
			return Manager.GetString("PeriodicStatistic_PeriodName_Description", resourceCulture);
		}

		/// <summary>
		/// "PeriodName_Description" comes before "PeriodNamePrefix_Description", because '_' sorts
		/// before 'P'. "PeriodNumber" follows both since 'a' &lt; 'u'.
		/// </summary>
		[SpecialName]
		public static string PeriodicStatisticPeriodNamePrefixDescription()
		{
			return Manager.GetString("PeriodicStatistic_PeriodNamePrefix_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticPeriodNamePrefixDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_PeriodNamePrefix_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticPeriodNumberDescription()
		{
			return Manager.GetString("PeriodicStatistic_PeriodNumber_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticPeriodStartTimeDescription()
		{
			return Manager.GetString("PeriodicStatistic_PeriodStartTime_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticRepeatingPeriodPatternDescription()
		{
			return Manager.GetString("PeriodicStatistic_RepeatingPeriodPattern_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticRepeatingPeriodPatternDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_RepeatingPeriodPattern_DisplayName", resourceCulture);
		}

		/// <summary>
		/// "StateStatisticName" comes before "StatisticElementType" because 'e' &lt; 'i' after
		/// "Stat".
		/// </summary>
		[SpecialName]
		public static string PeriodicStatisticStateStatisticNameDescription()
		{
			return Manager.GetString("PeriodicStatistic_StateStatisticName_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticStateStatisticNameDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_StateStatisticName_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticStatisticElementTypeDescription()
		{
			return Manager.GetString("PeriodicStatistic_StatisticElementType_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticStatisticElementTypeDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_StatisticElementType_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticTallyStatisticNameDescription()
		{
			return Manager.GetString("PeriodicStatistic_TallyStatisticName_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticTallyStatisticNameDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_TallyStatisticName_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticTimeOffsetAfterDescription()
		{
			return Manager.GetString("PeriodicStatistic_TimeOffsetAfter_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticTimeOffsetAfterDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_TimeOffsetAfter_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticTimeOffsetBeforeDescription()
		{
			return Manager.GetString("PeriodicStatistic_TimeOffsetBefore_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticTimeOffsetBeforeDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_TimeOffsetBefore_DisplayName", resourceCulture);
		}

		/// <summary>
		/// TimeOffsetAfter, Before and Between sort by 'A' &lt; 'B', then by "Bef" &lt; "Bet". That
		/// gives three separate DisplayName and Description pairs.
		/// </summary>
		[SpecialName]
		public static string PeriodicStatisticTimeOffsetBetweenDescription()
		{
			return Manager.GetString("PeriodicStatistic_TimeOffsetBetween_Description", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticTimeOffsetBetweenDisplayName()
		{
			return Manager.GetString("PeriodicStatistic_TimeOffsetBetween_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicStatisticValueChangeDescription()
		{
			return Manager.GetString("PeriodicStatistic_ValueChange_Description", resourceCulture);
		}

		/// <summary>
		/// The Tally variant repeats the three-key Output and State pattern above. It comes after
		/// every "PeriodicStatistic_" key because 'T' &gt; 'S'.
		/// </summary>
		[SpecialName]
		public static string PeriodicTallyStatisticLogExpressionPropertyDescriptionExpression()
		{
			return Manager.GetString("PeriodicTallyStatisticLogExpression_PropertyDescription_Expression", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicTallyStatisticLogExpressionWarningContent()
		{
			return Manager.GetString("PeriodicTallyStatisticLogExpressionWarningContent", resourceCulture);
		}

		[SpecialName]
		public static string PeriodicTallyStatisticLogExpressionWarningHeading()
		{
			return Manager.GetString("PeriodicTallyStatisticLogExpressionWarningHeading", resourceCulture);
		}

		/// <summary>
		/// The Pickup keys add LoadTime, TransporterObject and TransporterType to the exit and
		/// selection keys that Park and PlanVisit also have. Each one has its own "Pickup_"
		/// literal.
		/// </summary>
		[SpecialName]
		public static string PickupFailedExitDescription()
		{
			return Manager.GetString("Pickup_FailedExit_Description", resourceCulture);
		}

		[SpecialName]
		public static string PickupFailedExitDisplayName()
		{
			return Manager.GetString("Pickup_FailedExit_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PickupLoadTimeDescription()
		{
			return Manager.GetString("Pickup_LoadTime_Description", resourceCulture);
		}

		[SpecialName]
		public static string PickupLoadTimeDisplayName()
		{
			return Manager.GetString("Pickup_LoadTime_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PickupNodeNameDescription()
		{
			return Manager.GetString("Pickup_NodeName_Description", resourceCulture);
		}

		[SpecialName]
		public static string PickupNodeNameDisplayName()
		{
			return Manager.GetString("Pickup_NodeName_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PickupOkExitDescription()
		{
			return Manager.GetString("Pickup_OkExit_Description", resourceCulture);
		}

		[SpecialName]
		public static string PickupOkExitDisplayName()
		{
			return Manager.GetString("Pickup_OkExit_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PickupSelectionGoalDescription()
		{
			return Manager.GetString("Pickup_SelectionGoal_Description", resourceCulture);
		}

		[SpecialName]
		public static string PickupSelectionGoalDisplayName()
		{
			return Manager.GetString("Pickup_SelectionGoal_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PickupTransporterObjectDescription()
		{
			return Manager.GetString("Pickup_TransporterObject_Description", resourceCulture);
		}

		[SpecialName]
		public static string PickupTransporterObjectDisplayName()
		{
			return Manager.GetString("Pickup_TransporterObject_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PickupTransporterTypeDescription()
		{
			return Manager.GetString("Pickup_TransporterType_Description", resourceCulture);
		}

		[SpecialName]
		public static string PickupTransporterTypeDisplayName()
		{
			return Manager.GetString("Pickup_TransporterType_DisplayName", resourceCulture);
		}

		/// <summary>
		/// "PictureStateName" follows the Pickup keys because "Pick" &lt; "Pict" ('k' &lt; 't').
		/// Its key has no underscore.
		/// </summary>
		[SpecialName]
		public static string PictureStateName()
		{
			return Manager.GetString("PictureStateName", resourceCulture);
		}

		/// <summary>
		/// "PlanAndRiskAnalysisResultsOutOfDate" and "PlanResultsOutOfDate" are separate keys. Both
		/// sort before "PlanVisit_" because 'A' &lt; 'R' &lt; 'V'.
		/// </summary>
		[SpecialName]
		public static string PlanAndRiskAnalysisResultsOutOfDate()
		{
			return Manager.GetString("PlanAndRiskAnalysisResultsOutOfDate", resourceCulture);
		}

		[SpecialName]
		public static string PlanResultsOutOfDate()
		{
			return Manager.GetString("PlanResultsOutOfDate", resourceCulture);
		}

		[SpecialName]
		public static string PlanVisitEntityObjectDescription()
		{
			return Manager.GetString("PlanVisit_EntityObject_Description", resourceCulture);
		}

		[SpecialName]
		public static string PlanVisitEntityObjectDisplayName()
		{
			return Manager.GetString("PlanVisit_EntityObject_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PlanVisitEntityTypeDescription()
		{
			return Manager.GetString("PlanVisit_EntityType_Description", resourceCulture);
		}

		[SpecialName]
		public static string PlanVisitEntityTypeDisplayName()
		{
			return Manager.GetString("PlanVisit_EntityType_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PlanVisitFailedExitDescription()
		{
			return Manager.GetString("PlanVisit_FailedExit_Description", resourceCulture);
		}

		[SpecialName]
		public static string PlanVisitFailedExitDisplayName()
		{
			return Manager.GetString("PlanVisit_FailedExit_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PlanVisitOkExitDescription()
		{
			return Manager.GetString("PlanVisit_OkExit_Description", resourceCulture);
		}

		[SpecialName]
		public static string PlanVisitOkExitDisplayName()
		{
			return Manager.GetString("PlanVisit_OkExit_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string PlanVisitSelectionGoalDescription()
		{
			return Manager.GetString("PlanVisit_SelectionGoal_Description", resourceCulture);
		}

		[SpecialName]
		public static string PlanVisitSelectionGoalDisplayName()
		{
			return Manager.GetString("PlanVisit_SelectionGoal_DisplayName", resourceCulture);
		}

		/// <summary>
		/// The Portal keys end in "_Name", a suffix form unlike "_DisplayName" or "Prop". They are
		/// placed by key, with "PortalPlanEndTime" before "PortalPlanSubmissionTime" since 'E' &lt;
		/// 'S'.
		/// </summary>
		[SpecialName]
		public static string PortalPlanEndTimeName()
		{
			return Manager.GetString("PortalPlanEndTime_Name", resourceCulture);
		}

		[SpecialName]
		public static string PortalPlanSubmissionTimeName()
		{
			return Manager.GetString("PortalPlanSubmissionTime_Name", resourceCulture);
		}

		/// <summary>
		/// "ProblemLoadingLibrary" sorts before "Process_" because 'b' &lt; 'c' after "Pro".
		/// </summary>
		[SpecialName]
		public static string ProblemLoadingLibrary()
		{
			return Manager.GetString("ProblemLoadingLibrary", resourceCulture);
		}

		/// <summary>
		/// The Process keys run AllowStepTrace, Enabled, InitiallyEnabled. AllowStepTrace has a
		/// DisplayName and a Description, while the two Enabled keys have only a Description each.
		/// </summary>
		[SpecialName]
		public static string ProcessAllowStepTraceDescription()
		{
			return Manager.GetString("Process_AllowStepTrace_Description", resourceCulture);
		}

		[SpecialName]
		public static string ProcessAllowStepTraceDisplayName()
		{
			return Manager.GetString("Process_AllowStepTrace_DisplayName", resourceCulture);
		}

		[SpecialName]
		public static string ProcessEnabledDescription()
		{
			return Manager.GetString("Process_Enabled_Description", resourceCulture);
		}

		/// <summary>
		/// "Process_InitiallyEnabled_Description" is distinct from "Process_Enabled_Description".
		/// The accessor names differ only by "Initially", so each call site must pick the one it
		/// means.
		/// </summary>
		[SpecialName]
		public static string ProcessInitiallyEnabledDescription()
		{
			return Manager.GetString("Process_InitiallyEnabled_Description", resourceCulture);
		}
	}
}
