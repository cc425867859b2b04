/*
 * Read-only static properties that return warning texts and a few display strings. Each one passes
 * a fixed key and the shared resourceCulture field to Manager.GetString on every read, and these
 * getters cache nothing. Property names do not always match their keys: many drop underscores and
 * some rename parts, so the key string, not the property name, is what must exist in the resource
 * data. Most warnings come in pairs of a heading and a content or details text.
 */
namespace Localization
{
	using System.Resources;

	internal partial class ResourceStrings {
		
		/// <summary>
		/// The property name keeps the key's underscores, and the key matches it exactly.
		/// </summary>
		public static string Warning_OnDestroyingAgent_AutomaticallyReleasingResources_Content {
			get {
				return Manager.GetString("Warning_OnDestroyingAgent_AutomaticallyReleasingResources_Content", resourceCulture);
			}
		}
		
		public static string Warning_OnDestroyingAgent_AutomaticallyReleasingResources_Heading {
			get {
				return Manager.GetString("Warning_OnDestroyingAgent_AutomaticallyReleasingResources_Heading", resourceCulture);
			}
		}
		
		/// <summary>
		/// The property name drops the key's underscores; the key is
		/// Warning_OutputTable_TooManyRows_Content.
		/// </summary>
		public static string WarningOutputTableTooManyRowsContent {
			get {
				return Manager.GetString("Warning_OutputTable_TooManyRows_Content", resourceCulture);
			}
		}
		
		public static string WarningOutputTableTooManyRowsHeading {
			get {
				return Manager.GetString("Warning_OutputTable_TooManyRows_Heading", resourceCulture);
			}
		}
		
		public static string WarningProcessLoopbackContent {
			get {
				return Manager.GetString("Warning_Process_Loopback_Content", resourceCulture);
			}
		}
		
		public static string WarningProcessLoopbackHeading {
			get {
				return Manager.GetString("Warning_Process_Loopback_Heading", resourceCulture);
			}
		}
		
		/// <summary>
		/// A single text with no heading partner; the key adds one underscore after Warning.
		/// </summary>
		public static string WarningProjectSameNameObject {
			get {
				return Manager.GetString("Warning_ProjectSameNameObject", resourceCulture);
			}
		}
		
		public static string Warning_ResourceSeizeRequest_ViolationOfMustSimultaneouslySeizeRequirementDetected_Content {
			get {
				// The two literals are joined at compile time into one key ending in _Content, so
				// the split does not change the lookup.
				return Manager.GetString("Warning_ResourceSeizeRequest_ViolationOfMustSimultaneouslySeizeRequirementDetected_Cont" +
						"ent", resourceCulture);
			}
		}
		
		public static string Warning_ResourceSeizeRequest_ViolationOfMustSimultaneouslySeizeRequirementDetected_Heading {
			// Joined the same way, into one key ending in _Heading.
			get {
				return Manager.GetString("Warning_ResourceSeizeRequest_ViolationOfMustSimultaneouslySeizeRequirementDetected_Head" +
						"ing", resourceCulture);
			}
		}
		
		/// <summary>
		/// This pair uses Details rather than Content for its body text.
		/// </summary>
		public static string WarningResourceUsageLogExceededLimitDetails {
			get {
				return Manager.GetString("Warning_ResourceUsageLog_ExceededLimit_Details", resourceCulture);
			}
		}
		
		public static string WarningResourceUsageLogExceededLimitHeading {
			get {
				return Manager.GetString("Warning_ResourceUsageLog_ExceededLimit_Heading", resourceCulture);
			}
		}
		
		/// <summary>
		/// A single text with no heading partner.
		/// </summary>
		public static string WarningRunExperimentWithUpdateAndAppendTableBindings {
			get {
				return Manager.GetString("Warning_RunExperiment_WithUpdateAndAppendTableBindings", resourceCulture);
			}
		}
		
		/// <summary>
		/// The name drops the key's underscores; the matching heading follows below.
		/// </summary>
		public static string WarningRuntimeStateAssignmentNegativeValueAssignedContent {
			get {
				return Manager.GetString("Warning_RuntimeStateAssignment_NegativeValueAssigned_Content", resourceCulture);
			}
		}
		
		public static string WarningRuntimeStateAssignmentNegativeValueAssignedHeading {
			get {
				return Manager.GetString("Warning_RuntimeStateAssignment_NegativeValueAssigned_Heading", resourceCulture);
			}
		}
		
		public static string Warning_RuntimeStateAssignment_StateVariableParentIsEntityTypeInstance_Content {
			get {
				return Manager.GetString("Warning_RuntimeStateAssignment_StateVariableParentIsEntityTypeInstance_Content", resourceCulture);
			}
		}
		
		public static string Warning_RuntimeStateAssignment_StateVariableParentIsEntityTypeInstance_Heading {
			get {
				return Manager.GetString("Warning_RuntimeStateAssignment_StateVariableParentIsEntityTypeInstance_Heading", resourceCulture);
			}
		}
		
		/// <summary>
		/// The name drops underscores from a key of the form
		/// Warning_SetRow_InvalidCurrentJobStepRow_Content.
		/// </summary>
		public static string WarningSetRowInvalidCurrentJobStepRowContent {
			get {
				return Manager.GetString("Warning_SetRow_InvalidCurrentJobStepRow_Content", resourceCulture);
			}
		}
		
		public static string WarningSetRowInvalidCurrentJobStepRowHeading {
			get {
				return Manager.GetString("Warning_SetRow_InvalidCurrentJobStepRow_Heading", resourceCulture);
			}
		}
		
		public static string Warning_StockConsumptionRequirement_ProjectedStockAllocationNotAvailable_Content {
			get {
				return Manager.GetString("Warning_StockConsumptionRequirement_ProjectedStockAllocationNotAvailable_Content", resourceCulture);
			}
		}
		
		public static string Warning_StockConsumptionRequirement_ProjectedStockAllocationNotAvailable_Heading {
			get {
				return Manager.GetString("Warning_StockConsumptionRequirement_ProjectedStockAllocationNotAvailable_Heading", resourceCulture);
			}
		}
		
		/// <summary>
		/// The body text of this pair has no _Content suffix in its key; only the heading key
		/// carries a suffix.
		/// </summary>
		public static string WarningTableRowRemoved {
			get {
				return Manager.GetString("Warning_TableRowRemoved", resourceCulture);
			}
		}
		
		public static string WarningTableRowRemovedHeading {
			get {
				return Manager.GetString("Warning_TableRowRemoved_Heading", resourceCulture);
			}
		}
		
		/// <summary>
		/// The name spells out ForeignKey, while the key uses FK.
		/// </summary>
		public static string WarningTableScheduleForeignKeyNoRefContent {
			get {
				return Manager.GetString("Warning_TableSchedule_FK_NoRef_Content", resourceCulture);
			}
		}
		
		/// <summary>
		/// The key of this heading ends in _Title, not _Heading.
		/// </summary>
		public static string WarningTableScheduleForeignKeyNoRefTitle {
			get {
				return Manager.GetString("Warning_TableSchedule_FK_NoRef_Title", resourceCulture);
			}
		}
		
		public static string Warning_TransferStep_FlowTransferToContainerInsideItself_Content {
			get {
				return Manager.GetString("Warning_TransferStep_FlowTransferToContainerInsideItself_Content", resourceCulture);
			}
		}
		
		public static string Warning_TransferStep_FlowTransferToContainerInsideItself_Heading {
			get {
				return Manager.GetString("Warning_TransferStep_FlowTransferToContainerInsideItself_Heading", resourceCulture);
			}
		}
		
		public static string Warning_TransferStep_NetworkTurnaroundAtNode_PotentialTransferDeadlockDetected_Content {
			get {
				return Manager.GetString("Warning_TransferStep_NetworkTurnaroundAtNode_PotentialTransferDeadlockDetected_Content", resourceCulture);
			}
		}
		
		public static string Warning_TransferStep_NetworkTurnaroundAtNode_PotentialTransferDeadlockDetected_Heading {
			get {
				return Manager.GetString("Warning_TransferStep_NetworkTurnaroundAtNode_PotentialTransferDeadlockDetected_Heading", resourceCulture);
			}
		}
		
		public static string Warning_TransferStep_PotentialTransferDeadlockDetectedAtNode_Content {
			get {
				return Manager.GetString("Warning_TransferStep_PotentialTransferDeadlockDetectedAtNode_Content", resourceCulture);
			}
		}
		
		public static string Warning_TransferStep_PotentialTransferDeadlockDetectedAtNode_Heading {
			get {
				return Manager.GetString("Warning_TransferStep_PotentialTransferDeadlockDetectedAtNode_Heading", resourceCulture);
			}
		}
		
		/// <summary>
		/// This pair also uses Details rather than Content for its body text.
		/// </summary>
		public static string WarningTransporterUsageLogExceededLimitDetails {
			get {
				return Manager.GetString("Warning_TransporterUsageLog_ExceededLimit_Details", resourceCulture);
			}
		}
		
		public static string WarningTransporterUsageLogExceededLimitHeading {
			get {
				return Manager.GetString("Warning_TransporterUsageLog_ExceededLimit_Heading", resourceCulture);
			}
		}
		
		/// <summary>
		/// Not a warning: a property description whose key equals the property name.
		/// </summary>
		public static string WeightDensityPropertyDescription {
			get {
				return Manager.GetString("WeightDensityPropertyDescription", resourceCulture);
			}
		}
		
		public static string WeightDensityPropertyDisplayName {
			get {
				return Manager.GetString("WeightDensityPropertyDisplayName", resourceCulture);
			}
		}
		
		/// <summary>
		/// The key separates WorkSchedule from ClassDescription with an underscore that the name
		/// omits.
		/// </summary>
		public static string WorkScheduleClassDescription {
			get {
				return Manager.GetString("WorkSchedule_ClassDescription", resourceCulture);
			}
		}
		
		public static string WorkScheduleClassName {
			get {
				return Manager.GetString("WorkSchedule_ClassName", resourceCulture);
			}
		}
		
		/// <summary>
		/// The key is WorkSchedule_ClassName_PluralForm, the plural of the class name above.
		/// </summary>
		public static string WorkScheduleClassNamePluralForm {
			get {
				return Manager.GetString("WorkSchedule_ClassName_PluralForm", resourceCulture);
			}
		}
	}
}
