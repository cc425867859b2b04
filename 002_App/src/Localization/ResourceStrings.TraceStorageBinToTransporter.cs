/*
 * Maps each parameterless static method to one fixed resource key and returns whatever
 * Manager.GetString yields for that key under resourceCulture. The methods share no state of their
 * own and need no call order. The lookup runs on every call, and this code keeps no cache, so each
 * call reflects the current value of resourceCulture. A method name is the key with its
 * underscores removed, so renaming a method leaves lookups intact. Editing a key literal changes
 * which resource entry is read.
 */
namespace Localization
{
    internal partial class ResourceStrings {
        
		/// <summary>
		/// The key keeps its underscore segments ("Trace", "StorageBin", "AddingStock",
		/// "QuantityNotAPositiveNumber"), while the method name drops them. Only the literal
		/// decides the entry, so a typo in the literal makes the lookup miss even though the method
		/// still compiles.
		/// </summary>
		public static string TraceStorageBinAddingStockQuantityNotAPositiveNumber() {
            return Manager.GetString("Trace_StorageBin_AddingStock_QuantityNotAPositiveNumber", resourceCulture);
        }
        
        /// <summary>
        /// This key sits under the "AddingStock" segment with a "SelectingStockQuant" suffix. It is
        /// a different entry from the one returned by TraceStorageBinAddingStockQuant just below.
        /// </summary>
        public static string TraceStorageBinAddingStockSelectingStockQuant() {
            return Manager.GetString("Trace_StorageBin_AddingStock_SelectingStockQuant", resourceCulture);
        }
        
        /// <summary>
        /// The key is "Trace_StorageBin_AddingStockQuant", with no underscore between "AddingStock"
        /// and "Quant". Adding one to match the sibling key above would point the lookup at a
        /// different entry.
        /// </summary>
        public static string TraceStorageBinAddingStockQuant() {
            return Manager.GetString("Trace_StorageBin_AddingStockQuant", resourceCulture);
        }
        
        /// <summary>
        /// This is the plain "RemovingStock" key, separate from the more specific "RemovingStock_…"
        /// entries that follow. Each of those has its own method and its own lookup.
        /// </summary>
        public static string TraceStorageBinRemovingStock() {
            return Manager.GetString("Trace_StorageBin_RemovingStock", resourceCulture);
        }
        
        /// <summary>
        /// The key ends in "_InsufficientStockAvailable". It is one of three "RemovingStock_"
        /// variants, and each variant is read independently, so changing one leaves the others
        /// untouched.
        /// </summary>
        public static string TraceStorageBinRemovingStockInsufficientStockAvailable() {
            return Manager.GetString("Trace_StorageBin_RemovingStock_InsufficientStockAvailable", resourceCulture);
        }
        
        /// <summary>
        /// This key mirrors the adding-stock key at the top of the file, with "RemovingStock" in
        /// place of "AddingStock". The two entries are still separate and can hold different text.
        /// </summary>
        public static string TraceStorageBinRemovingStockQuantityNotAPositiveNumber() {
            return Manager.GetString("Trace_StorageBin_RemovingStock_QuantityNotAPositiveNumber", resourceCulture);
        }
        
        public static string TraceStorageBinRemovingStockSelectingStockQuant() {
            return Manager.GetString("Trace_StorageBin_RemovingStock_SelectingStockQuant", resourceCulture);
        }
        
        /// <summary>
        /// As with the adding-stock pair, the key "Trace_StorageBin_RemovingStockQuant" joins
        /// "RemovingStock" and "Quant" with no underscore. It differs from the
        /// "_SelectingStockQuant" key above.
        /// </summary>
        public static string TraceStorageBinRemovingStockQuant() {
            return Manager.GetString("Trace_StorageBin_RemovingStockQuant", resourceCulture);
        }
        
        /// <summary>
        /// The key reads "Trace_SubscribeStep_AddingTriggeringEvent". Its counterparts for
        /// cancelling triggering events are looked up further down under "Trace_UnSubscribeStep_".
        /// </summary>
        public static string TraceSubscribeStepAddingTriggeringEvent() {
            return Manager.GetString("Trace_SubscribeStep_AddingTriggeringEvent", resourceCulture);
        }

        /// <summary>
        /// This begins the "Trace_SuspendStep_" group. This key carries a
        /// "SuspendedTokenInProcessCount" suffix, while the "Suspending…" keys that follow each
        /// name a different subject.
        /// </summary>
        public static string TraceSuspendStepSuspendedTokenInProcessCount() {
            return Manager.GetString("Trace_SuspendStep_SuspendedTokenInProcessCount", resourceCulture);
        }
        
        /// <summary>
        /// Each "Suspending…" method here reads a distinct key ("BatchLogic", "ObjectMovement",
        /// "Process", "RegulatorFlow", "TokenInProcess"). No method falls back to another, so a
        /// missing entry affects only its own method.
        /// </summary>
        public static string TraceSuspendStepSuspendingBatchLogic() {
            return Manager.GetString("Trace_SuspendStep_SuspendingBatchLogic", resourceCulture);
        }
        
        public static string TraceSuspendStepSuspendingObjectMovement() {
            return Manager.GetString("Trace_SuspendStep_SuspendingObjectMovement", resourceCulture);
        }
       
        public static string TraceSuspendStepSuspendingProcess() {
            return Manager.GetString("Trace_SuspendStep_SuspendingProcess", resourceCulture);
        }
        
        public static string TraceSuspendStepSuspendingRegulatorFlow() {
            return Manager.GetString("Trace_SuspendStep_SuspendingRegulatorFlow", resourceCulture);
        }
        
        public static string TraceSuspendStepSuspendingTokenInProcess() {
            return Manager.GetString("Trace_SuspendStep_SuspendingTokenInProcess", resourceCulture);
        }

        /// <summary>
        /// The key "Trace_SystemInitializationCompleted" has no step or element segment between
        /// "Trace" and the message name, unlike most keys in the file.
        /// </summary>
        public static string TraceSystemInitializationCompleted() {
            return Manager.GetString("Trace_SystemInitializationCompleted", resourceCulture);
        }
        
        /// <summary>
        /// This begins the "Trace_TableReferences_" keys: "ExplicitSelections", "NoReference",
        /// "PotentialRows" and "References". Each has its own method with the same single-line
        /// lookup.
        /// </summary>
        public static string TraceTableReferencesExplicitSelections() {
            return Manager.GetString("Trace_TableReferences_ExplicitSelections", resourceCulture);
        }
        
        public static string TraceTableReferencesNoReference() {
            return Manager.GetString("Trace_TableReferences_NoReference", resourceCulture);
        }
        
        public static string TraceTableReferencesPotentialRows() {
            return Manager.GetString("Trace_TableReferences_PotentialRows", resourceCulture);
        }
        
        public static string TraceTableReferencesReferences() {
            return Manager.GetString("Trace_TableReferences_References", resourceCulture);
        }
        
        /// <summary>
        /// The key uses the "TallyStatisticElement" segment. The "TallyStep" keys that follow form
        /// a separate family, even though both share the "Tally" prefix.
        /// </summary>
        public static string TraceTallyStatisticElementStoppingConditionDetected() {
            return Manager.GetString("Trace_TallyStatisticElement_StoppingConditionDetected", resourceCulture);
        }
        
        /// <summary>
        /// The key ends in "NumberOfObservationsIsNotPositiveQuantity". Its wording differs from
        /// the "QuantityNotAPositiveNumber" and "IsNotPositiveNumber" suffixes used by other steps,
        /// so keys cannot be derived from one common pattern.
        /// </summary>
        public static string TraceTallyStepNumberOfObservationsIsNotPositiveQuantity() {
            return Manager.GetString("Trace_TallyStep_NumberOfObservationsIsNotPositiveQuantity", resourceCulture);
        }
        
        public static string TraceTallyStepRecordingValue() {
            return Manager.GetString("Trace_TallyStep_RecordingValue", resourceCulture);
        }
        
        /// <summary>
        /// "RecordingValues" (plural) is a different key from "RecordingValue" just above. The two
        /// entries are looked up separately.
        /// </summary>
        public static string TraceTallyStepRecordingValues() {
            return Manager.GetString("Trace_TallyStep_RecordingValues", resourceCulture);
        }
        
        /// <summary>
        /// The key ends in "ValueIsNotANumber". It is the last of the "Trace_TallyStep_" entries.
        /// </summary>
        public static string TraceTallyStepValueIsNotANumber() {
            return Manager.GetString("Trace_TallyStep_ValueIsNotANumber", resourceCulture);
        }
        
        /// <summary>
        /// This begins the "Trace_TaskSequence_" keys, the largest single group in the file.
        /// Branch, loopback-branch, task and task-sequence entries are interleaved in alphabetical
        /// order of their suffixes.
        /// </summary>
        public static string TraceTaskSequenceBranchConditionResult() {
            return Manager.GetString("Trace_TaskSequence_BranchConditionResult", resourceCulture);
        }
        
        public static string TraceTaskSequenceBranchProbability() {
            return Manager.GetString("Trace_TaskSequence_BranchProbability", resourceCulture);
        }
        
        public static string TraceTaskSequenceCancellingTask() {
            return Manager.GetString("Trace_TaskSequence_CancellingTask", resourceCulture);
        }

        /// <summary>
        /// "EvaluatingConditionalBranch" and "EvaluatingConditionalLoopbackBranch" below are
        /// separate keys. The same split between a branch key and a loopback-branch key repeats for
        /// "ConditionResult", "Probability" and "Selecting".
        /// </summary>
        public static string TraceTaskSequenceEvaluatingConditionalBranch() {
            return Manager.GetString("Trace_TaskSequence_EvaluatingConditionalBranch", resourceCulture);
        }
        
        public static string TraceTaskSequenceEvaluatingConditionalLoopbackBranch() {
            return Manager.GetString("Trace_TaskSequence_EvaluatingConditionalLoopbackBranch", resourceCulture);
        }
        
        /// <summary>
        /// The key names an "IndependentProbabilisticBranch". The next key names a
        /// "ProbabilisticDecisionPoint", and the two are distinct entries.
        /// </summary>
        public static string TraceTaskSequenceEvaluatingIndependentProbabilisticBranch() {
            return Manager.GetString("Trace_TaskSequence_EvaluatingIndependentProbabilisticBranch", resourceCulture);
        }
        
        public static string TraceTaskSequenceEvaluatingProbabilisticDecisionPoint() {
            return Manager.GetString("Trace_TaskSequence_EvaluatingProbabilisticDecisionPoint", resourceCulture);
        }
        
        /// <summary>
        /// "FinishedTask" and "FinishedTaskSequence" are separate keys, and so are "StartingTask"
        /// and "StartingTaskSequence" further down. The longer key is not built from the shorter
        /// one.
        /// </summary>
        public static string TraceTaskSequenceFinishedTask() {
            return Manager.GetString("Trace_TaskSequence_FinishedTask", resourceCulture);
        }
        
        public static string TraceTaskSequenceFinishedTaskSequence() {
            return Manager.GetString("Trace_TaskSequence_FinishedTaskSequence", resourceCulture);
        }
        
        public static string TraceTaskSequenceLoopbackBranchConditionResult() {
            return Manager.GetString("Trace_TaskSequence_LoopbackBranchConditionResult", resourceCulture);
        }
        
        public static string TraceTaskSequenceLoopbackBranchProbability() {
            return Manager.GetString("Trace_TaskSequence_LoopbackBranchProbability", resourceCulture);
        }
        
        /// <summary>
        /// The key ends in "LoopbackFromToTaskIDNumberDescription". The next key swaps "TaskID" for
        /// "TaskSequence" and is a separate entry.
        /// </summary>
        public static string TraceTaskSequenceLoopbackFromToTaskIDNumberDescription() {
            return Manager.GetString("Trace_TaskSequence_LoopbackFromToTaskIDNumberDescription", resourceCulture);
        }
        
        public static string TraceTaskSequenceLoopbackFromToTaskSequenceNumberDescription() {
            return Manager.GetString("Trace_TaskSequence_LoopbackFromToTaskSequenceNumberDescription", resourceCulture);
        }
        
        /// <summary>
        /// The key reads "Trace_TaskSequence_NoBranchSelectedAtProbabilisticDecisionPoint". Like
        /// every method here, it takes no arguments, so nothing from a call's context is passed
        /// into the lookup.
        /// </summary>
        public static string TraceTaskSequenceNoBranchSelectedAtProbabilisticDecisionPoint() {
            return Manager.GetString("Trace_TaskSequence_NoBranchSelectedAtProbabilisticDecisionPoint", resourceCulture);
        }
        
        public static string TraceTaskSequenceSelectingBranch() {
            return Manager.GetString("Trace_TaskSequence_SelectingBranch", resourceCulture);
        }
        
        public static string TraceTaskSequenceSelectingLoopbackBranch() {
            return Manager.GetString("Trace_TaskSequence_SelectingLoopbackBranch", resourceCulture);
        }
        
        public static string TraceTaskSequenceStartingTask() {
            return Manager.GetString("Trace_TaskSequence_StartingTask", resourceCulture);
        }
        
        public static string TraceTaskSequenceStartingTaskSequence() {
            return Manager.GetString("Trace_TaskSequence_StartingTaskSequence", resourceCulture);
        }
        
        /// <summary>
        /// The key ends in "TaskAutoCancelTriggerDetected". It is the last of the
        /// "Trace_TaskSequence_" entries.
        /// </summary>
        public static string TraceTaskSequenceTaskAutoCancelTriggerDetected() {
            return Manager.GetString("Trace_TaskSequence_TaskAutoCancelTriggerDetected", resourceCulture);
        }
        
        /// <summary>
        /// This begins the "Trace_TimerElement_" keys. "EpsilonTimeInStateUntilNextEvent" and
        /// "EpsilonTimeUntilNextEvent" are paired with the non-epsilon keys further down, and all
        /// four are looked up separately.
        /// </summary>
        public static string TraceTimerElementEpsilonTimeInStateUntilNextEvent() {
            return Manager.GetString("Trace_TimerElement_EpsilonTimeInStateUntilNextEvent", resourceCulture);
        }
        
        public static string TraceTimerElementEpsilonTimeUntilNextEvent() {
            return Manager.GetString("Trace_TimerElement_EpsilonTimeUntilNextEvent", resourceCulture);
        }
        
        /// <summary>
        /// "FiringEvent", "ResettingTimer" and "StoppingConditionDetected" each have their own
        /// "Trace_TimerElement_" key. The stopping-condition key parallels the tally-statistic one
        /// above but is a different entry.
        /// </summary>
        public static string TraceTimerElementFiringEvent() {
            return Manager.GetString("Trace_TimerElement_FiringEvent", resourceCulture);
        }
        
        public static string TraceTimerElementResettingTimer() {
            return Manager.GetString("Trace_TimerElement_ResettingTimer", resourceCulture);
        }
        
        public static string TraceTimerElementStoppingConditionDetected() {
            return Manager.GetString("Trace_TimerElement_StoppingConditionDetected", resourceCulture);
        }
        
        public static string TraceTimerElementTimeInStateUntilNextEvent() {
            return Manager.GetString("Trace_TimerElement_TimeInStateUntilNextEvent", resourceCulture);
        }
        
        public static string TraceTimerElementTimeUntilNextEvent() {
            return Manager.GetString("Trace_TimerElement_TimeUntilNextEvent", resourceCulture);
        }
        
        /// <summary>
        /// The key ends in "TriggeringEventCountUntilNextEvent". It sits beside the time-based
        /// "UntilNextEvent" keys but is read on its own.
        /// </summary>
        public static string TraceTimerElementTriggeringEventCountUntilNextEvent() {
            return Manager.GetString("Trace_TimerElement_TriggeringEventCountUntilNextEvent", resourceCulture);
        }
        
        /// <summary>
        /// This begins the "Trace_TransferStep_" keys, which run up to the travel-step keys. The
        /// group contains the longest key literals in the file.
        /// </summary>
        public static string TraceTransferStepAddingEntityFlowTransferRequest() {
            return Manager.GetString("Trace_TransferStep_AddingEntityFlowTransferRequest", resourceCulture);
        }

        public static string TraceTransferStepAssigningEntityCurrentTravelMode() {
            return Manager.GetString("Trace_TransferStep_AssigningEntityCurrentTravelMode", resourceCulture);
        }

        /// <summary>
        /// The four constraint keys vary along two axes, Custom or Default and In or Out. Each of
        /// the four combinations has its own key.
        /// </summary>
        public static string TraceTransferStepCustomTransferInConstraintViolated() {
            return Manager.GetString("Trace_TransferStep_CustomTransferInConstraintViolated", resourceCulture);
        }
        
        public static string TraceTransferStepCustomTransferOutConstraintViolated() {
            return Manager.GetString("Trace_TransferStep_CustomTransferOutConstraintViolated", resourceCulture);
        }
        
        public static string TraceTransferStepDefaultTransferInConstraintViolated() {
            return Manager.GetString("Trace_TransferStep_DefaultTransferInConstraintViolated", resourceCulture);
        }
        
        public static string TraceTransferStepDefaultTransferOutConstraintViolated() {
            return Manager.GetString("Trace_TransferStep_DefaultTransferOutConstraintViolated", resourceCulture);
        }
        
        /// <summary>
        /// The key literal is split into two adjacent string literals joined with +. C# folds them
        /// into one constant at compile time, so the key looked up is the joined text ending in
        /// "ButOutboundLinkHasZeroCrossSectionalArea". Reflowing the split must keep every
        /// character.
        /// </summary>
        public static string TraceTransferStepDiscreteTransferByFlowConnectorEntityToOutboundLinkButOutboundLinkHasZeroCrossSectionalArea() {
            return Manager.GetString("Trace_TransferStep_DiscreteTransferByFlowConnectorEntityToOutboundLink_ButOutboundLinkHasZero" +
                    "CrossSectionalArea", resourceCulture);
        }
        
        public static string TraceTransferStepEntitySelectedNetworkTurnaround() {
            return Manager.GetString("Trace_TransferStep_EntitySelectedNetworkTurnaround", resourceCulture);
        }
        
        /// <summary>
        /// The "EntityTransferringInto…" keys cover Container, Node, NodeAssociatedObject and
        /// Station, and the next keys cover OntoLink and ToFreeSpace. Each destination has its own
        /// key.
        /// </summary>
        public static string TraceTransferStepEntityTransferringIntoContainer() {
            return Manager.GetString("Trace_TransferStep_EntityTransferringIntoContainer", resourceCulture);
        }
        
        public static string TraceTransferStepEntityTransferringIntoNode() {
            return Manager.GetString("Trace_TransferStep_EntityTransferringIntoNode", resourceCulture);
        }
        
        public static string TraceTransferStepEntityTransferringIntoNodeAssociatedObject() {
            return Manager.GetString("Trace_TransferStep_EntityTransferringIntoNodeAssociatedObject", resourceCulture);
        }
        
        public static string TraceTransferStepEntityTransferringIntoStation() {
            return Manager.GetString("Trace_TransferStep_EntityTransferringIntoStation", resourceCulture);
        }
        
        public static string TraceTransferStepEntityTransferringOntoLink() {
            return Manager.GetString("Trace_TransferStep_EntityTransferringOntoLink", resourceCulture);
        }
        
        public static string TraceTransferStepEntityTransferringToFreeSpace() {
            return Manager.GetString("Trace_TransferStep_EntityTransferringToFreeSpace", resourceCulture);
        }
        
        /// <summary>
        /// The three "EntityWaitingTo…" keys differ in destination (EnterLink, TransferIntoNode,
        /// TransferIntoStation). They are separate from the "Transferring" keys above.
        /// </summary>
        public static string TraceTransferStepEntityWaitingToEnterLink() {
            return Manager.GetString("Trace_TransferStep_EntityWaitingToEnterLink", resourceCulture);
        }
        
        public static string TraceTransferStepEntityWaitingToTransferIntoNode() {
            return Manager.GetString("Trace_TransferStep_EntityWaitingToTransferIntoNode", resourceCulture);
        }
        
        public static string TraceTransferStepEntityWaitingToTransferIntoStation() {
            return Manager.GetString("Trace_TransferStep_EntityWaitingToTransferIntoStation", resourceCulture);
        }
        
        /// <summary>
        /// This key is written as one unbroken literal. It differs from the split key above by
        /// having "FlowTransferToOutboundLink" in place of
        /// "DiscreteTransferByFlowConnectorEntityToOutboundLink".
        /// </summary>
        public static string TraceTransferStepFlowTransferToOutboundLinkButOutboundLinkHasZeroCrossSectionalArea() {
            return Manager.GetString("Trace_TransferStep_FlowTransferToOutboundLink_ButOutboundLinkHasZeroCrossSectionalArea", resourceCulture);
        }
        
        public static string TraceTransferStepIgnoringTransferToFreeSpace() {
            return Manager.GetString("Trace_TransferStep_IgnoringTransferToFreeSpace", resourceCulture);
        }
        
        /// <summary>
        /// "NetworkTurnaroundAtNodeFailed" and "NetworkTurnaroundAtNodeIsBlocked" are separate
        /// keys. The same Failed-versus-IsBlocked split recurs for the node, station, container and
        /// node-associated-object transfer keys below.
        /// </summary>
        public static string TraceTransferStepNetworkTurnaroundAtNodeFailed() {
            return Manager.GetString("Trace_TransferStep_NetworkTurnaroundAtNodeFailed", resourceCulture);
        }
        
        public static string TraceTransferStepNetworkTurnaroundAtNodeIsBlocked() {
            return Manager.GetString("Trace_TransferStep_NetworkTurnaroundAtNodeIsBlocked", resourceCulture);
        }
        
        public static string TraceTransferStepNodeHasNoOutboundLinks() {
            return Manager.GetString("Trace_TransferStep_NodeHasNoOutboundLinks", resourceCulture);
        }
        
        public static string TraceTransferStepNoFollowableTravelPathToDestinationUsingAssignedNetwork() {
            return Manager.GetString("Trace_TransferStep_NoFollowableTravelPathToDestinationUsingAssignedNetwork", resourceCulture);
        }
        
        public static string TraceTransferStepOutboundLinkHasNoFlowCapacity() {
            return Manager.GetString("Trace_TransferStep_OutboundLinkHasNoFlowCapacity", resourceCulture);
        }
        
        /// <summary>
        /// The key ends in "_EntityCurrentTravelModeIsNetworkOnly". Here the underscore after
        /// "ToFreeSpace" separates a cause from the base message name.
        /// </summary>
        public static string TraceTransferStepTransferFailedFromNodeToFreeSpaceEntityCurrentTravelModeIsNetworkOnly() {
            return Manager.GetString("Trace_TransferStep_TransferFailedFromNodeToFreeSpace_EntityCurrentTravelModeIsNetworkOnly", resourceCulture);
        }
        
        public static string TraceTransferStepTransferFailedFromNodeToOutboundLink() {
            return Manager.GetString("Trace_TransferStep_TransferFailedFromNodeToOutboundLink", resourceCulture);
        }
        
        /// <summary>
        /// The literal is split before its last character, so the key is the joined text ending in
        /// "FreeSpaceOnly". The trailing "y" belongs to the key and must not be dropped when the
        /// lines are edited.
        /// </summary>
        public static string TraceTransferStepTransferFailedFromNodeToOutboundLinkEntityCurrentTravelModeIsFreeSpaceOnly() {
            return Manager.GetString("Trace_TransferStep_TransferFailedFromNodeToOutboundLink_EntityCurrentTravelModeIsFreeSpaceOnl" +
                    "y", resourceCulture);
        }
        
        /// <summary>
        /// This key and the split key below extend "TransferFailedFromNodeToOutboundLink" with an
        /// underscore-separated cause. The plain base key is read by the method just above the
        /// split one.
        /// </summary>
        public static string TraceTransferStepTransferFailedFromNodeToOutboundLinkEntityHasNoNetworkAssigned() {
            return Manager.GetString("Trace_TransferStep_TransferFailedFromNodeToOutboundLink_EntityHasNoNetworkAssigned", resourceCulture);
        }
        
        /// <summary>
        /// This literal also splits mid-word, between "AssignedNetwo" and "rk". The compile-time
        /// join restores "AssignedNetwork", and that full text is the key.
        /// </summary>
        public static string TraceTransferStepTransferFailedFromNodeToOutboundLinkNoOutboundLinksFoundUsingAssignedNetwork() {
            return Manager.GetString("Trace_TransferStep_TransferFailedFromNodeToOutboundLink_NoOutboundLinksFoundUsingAssignedNetwo" +
                    "rk", resourceCulture);
        }
        
        public static string TraceTransferStepTransferFailedIntoContainer() {
            return Manager.GetString("Trace_TransferStep_TransferFailedIntoContainer", resourceCulture);
        }
        
        public static string TraceTransferStepTransferFailedIntoNode() {
            return Manager.GetString("Trace_TransferStep_TransferFailedIntoNode", resourceCulture);
        }
        
        public static string TraceTransferStepTransferFailedIntoNodeAssociatedObject() {
            return Manager.GetString("Trace_TransferStep_TransferFailedIntoNodeAssociatedObject", resourceCulture);
        }
        
        /// <summary>
        /// The key adds "_NotExternalInputNode" to the "TransferFailedIntoNodeAssociatedObject"
        /// base. The base has its own key in the method above.
        /// </summary>
        public static string TraceTransferStepTransferFailedIntoNodeAssociatedObjectNotExternalInputNode() {
            return Manager.GetString("Trace_TransferStep_TransferFailedIntoNodeAssociatedObject_NotExternalInputNode", resourceCulture);
        }
        
        public static string TraceTransferStepTransferFailedIntoStation() {
            return Manager.GetString("Trace_TransferStep_TransferFailedIntoStation", resourceCulture);
        }
        
        public static string TraceTransferStepTransferFailedToParentExternalNode() {
            return Manager.GetString("Trace_TransferStep_TransferFailedToParentExternalNode", resourceCulture);
        }
        
        /// <summary>
        /// The key adds "_DisabledNode" to the "TransferFailedToParentExternalNode" base, which is
        /// read by the method above.
        /// </summary>
        public static string TraceTransferStepTransferFailedToParentExternalNodeDisabledNode() {
            return Manager.GetString("Trace_TransferStep_TransferFailedToParentExternalNode_DisabledNode", resourceCulture);
        }
        
        public static string TraceTransferStepTransferFromNodeToOutboundLinkIsBlocked() {
            return Manager.GetString("Trace_TransferStep_TransferFromNodeToOutboundLinkIsBlocked", resourceCulture);
        }
        
        public static string TraceTransferStepTransferIntoContainerIsBlocked() {
            return Manager.GetString("Trace_TransferStep_TransferIntoContainerIsBlocked", resourceCulture);
        }
        
        public static string TraceTransferStepTransferIntoNodeAssociatedObjectIsBlocked() {
            return Manager.GetString("Trace_TransferStep_TransferIntoNodeAssociatedObjectIsBlocked", resourceCulture);
        }
        
        /// <summary>
        /// The key ends in "NotAllowedByEntityTransferInOutConstraints". The parent-external-node
        /// key further down ends the same way but is a separate entry.
        /// </summary>
        public static string TraceTransferStepTransferIntoNodeAssociatedObjectNotAllowedByEntityTransferInOutConstraints() {
            return Manager.GetString("Trace_TransferStep_TransferIntoNodeAssociatedObjectNotAllowedByEntityTransferInOutConstraints", resourceCulture);
        }
        
        public static string TraceTransferStepTransferIntoNodeIsBlocked() {
            return Manager.GetString("Trace_TransferStep_TransferIntoNodeIsBlocked", resourceCulture);
        }
        
        public static string TraceTransferStepTransferIntoStationIsBlocked() {
            return Manager.GetString("Trace_TransferStep_TransferIntoStationIsBlocked", resourceCulture);
        }
        
        public static string TraceTransferStepTransferToParentExternalNodeNotAllowedByEntityTransferInOutConstraints() {
            return Manager.GetString("Trace_TransferStep_TransferToParentExternalNodeNotAllowedByEntityTransferInOutConstraints", resourceCulture);
        }
        
        /// <summary>
        /// This begins the "Trace_TravelStep_" keys. "Accelerating" and "Decelerating" to target
        /// movement rate are separate entries, and so are the "SettingEndingMovementRate" and
        /// "SettingMaximumMovementRate" keys.
        /// </summary>
        public static string TraceTravelStepAcceleratingToTargetMovementRate() {
            return Manager.GetString("Trace_TravelStep_AcceleratingToTargetMovementRate", resourceCulture);
        }
        
        public static string TraceTravelStepCancellingTravel() {
            return Manager.GetString("Trace_TravelStep_CancellingTravel", resourceCulture);
        }
        
        public static string TraceTravelStepDeceleratingToTargetMovementRate() {
            return Manager.GetString("Trace_TravelStep_DeceleratingToTargetMovementRate", resourceCulture);
        }
        
        public static string TraceTravelStepFinishedTravel() {
            return Manager.GetString("Trace_TravelStep_FinishedTravel", resourceCulture);
        }
        
        public static string TraceTravelStepSettingEndingMovementRate() {
            return Manager.GetString("Trace_TravelStep_SettingEndingMovementRate", resourceCulture);
        }
        
        public static string TraceTravelStepSettingMaximumMovementRate() {
            return Manager.GetString("Trace_TravelStep_SettingMaximumMovementRate", resourceCulture);
        }

        /// <summary>
        /// "StartingTravel", "SuspendingTravel", "CancellingTravel" and "FinishedTravel" each have
        /// their own key. They are listed alphabetically rather than in any order of use.
        /// </summary>
        public static string TraceTravelStepStartingTravel() {
            return Manager.GetString("Trace_TravelStep_StartingTravel", resourceCulture);
        }
        
        public static string TraceTravelStepSuspendingTravel() {
            return Manager.GetString("Trace_TravelStep_SuspendingTravel", resourceCulture);
        }
        
        /// <summary>
        /// The key uses the "Trace_UnBatch_" prefix with no "Step". Only the scheduling key further
        /// down uses "Trace_UnBatchStep_", so the two prefixes name different families.
        /// </summary>
        public static string TraceUnBatchIgnoringAttemptToRemoveBatchMembersNonpositiveQuantity() {
            return Manager.GetString("Trace_UnBatch_IgnoringAttemptToRemoveBatchMembers_NonpositiveQuantity", resourceCulture);
        }
        
        /// <summary>
        /// "RemovedBatchMembers", "RemovingBatchMember" and "RemovingBatchMembers" are three
        /// distinct keys. They differ only in tense and plurality.
        /// </summary>
        public static string TraceUnBatchRemovedBatchMembers() {
            return Manager.GetString("Trace_UnBatch_RemovedBatchMembers", resourceCulture);
        }
        
        public static string TraceUnBatchRemovingBatchMember() {
            return Manager.GetString("Trace_UnBatch_RemovingBatchMember", resourceCulture);
        }
        
        public static string TraceUnBatchRemovingBatchMembers() {
            return Manager.GetString("Trace_UnBatch_RemovingBatchMembers", resourceCulture);
        }
        
        /// <summary>
        /// The key reads "Trace_UnBatchStep_SchedulingExecutionOfNewToken", the one "UnBatchStep"
        /// entry in the file.
        /// </summary>
        public static string TraceUnBatchStepSchedulingExecutionOfNewToken() {
            return Manager.GetString("Trace_UnBatchStep_SchedulingExecutionOfNewToken", resourceCulture);
        }
        
        /// <summary>
        /// The two "Trace_UnReserveStep_" validation keys differ as
        /// "NumberCapacityUnitsIsNotPositiveNumber" and "QuantityIsNotPositiveNumber". The
        /// "ReservedResourceNotFound" key follows them.
        /// </summary>
        public static string TraceUnReserveStepNumberCapacityUnitsIsNotPositiveNumber() {
            return Manager.GetString("Trace_UnReserveStep_NumberCapacityUnitsIsNotPositiveNumber", resourceCulture);
        }
        
        public static string TraceUnReserveStepQuantityIsNotPositiveNumber() {
            return Manager.GetString("Trace_UnReserveStep_QuantityIsNotPositiveNumber", resourceCulture);
        }
        
        public static string TraceUnReserveStepReservedResourceNotFound() {
            return Manager.GetString("Trace_UnReserveStep_ReservedResourceNotFound", resourceCulture);
        }
        
        /// <summary>
        /// The "Trace_UnSetRowStep_" keys come in pairs: one ends "ForObjectOrElement" and the
        /// other "ForToken". The pattern covers not found, removing all, and removing one
        /// reference.
        /// </summary>
        public static string TraceUnSetRowStepNoTableRowReferenceFoundForObjectOrElement() {
            return Manager.GetString("Trace_UnSetRowStep_NoTableRowReferenceFoundForObjectOrElement", resourceCulture);
        }
        
        public static string TraceUnSetRowStepNoTableRowReferenceFoundForToken() {
            return Manager.GetString("Trace_UnSetRowStep_NoTableRowReferenceFoundForToken", resourceCulture);
        }
        
        public static string TraceUnSetRowStepRemovingAllTableRowReferencesForObjectOrElement() {
            return Manager.GetString("Trace_UnSetRowStep_RemovingAllTableRowReferencesForObjectOrElement", resourceCulture);
        }
        
        public static string TraceUnSetRowStepRemovingAllTableRowReferencesForToken() {
            return Manager.GetString("Trace_UnSetRowStep_RemovingAllTableRowReferencesForToken", resourceCulture);
        }
        
        public static string TraceUnSetRowStepRemovingTableRowReferenceForObjectOrElement() {
            return Manager.GetString("Trace_UnSetRowStep_RemovingTableRowReferenceForObjectOrElement", resourceCulture);
        }
 
        public static string TraceUnSetRowStepRemovingTableRowReferenceForToken() {
            return Manager.GetString("Trace_UnSetRowStep_RemovingTableRowReferenceForToken", resourceCulture);
        }
        
        /// <summary>
        /// "CancellingAllTriggeringEvents" and "CancellingTriggeringEvent" are separate keys under
        /// "Trace_UnSubscribeStep_".
        /// </summary>
        public static string TraceUnSubscribeStepCancellingAllTriggeringEvents() {
            return Manager.GetString("Trace_UnSubscribeStep_CancellingAllTriggeringEvents", resourceCulture);
        }
        
        public static string TraceUnSubscribeStepCancellingTriggeringEvent() {
            return Manager.GetString("Trace_UnSubscribeStep_CancellingTriggeringEvent", resourceCulture);
        }
        
        /// <summary>
        /// The key reads "Trace_VisitNodeStep_ExecutingOnVisitingNodeProcess". It is the only
        /// "VisitNodeStep" entry here.
        /// </summary>
        public static string TraceVisitNodeStepExecutingOnVisitingNodeProcess() {
            return Manager.GetString("Trace_VisitNodeStep_ExecutingOnVisitingNodeProcess", resourceCulture);
        }
        
        public static string TraceWaitStepReleasingToken() {
            return Manager.GetString("Trace_WaitStep_ReleasingToken", resourceCulture);
        }
        
        /// <summary>
        /// The "Trace_WaitStep_" keys split waiting for one event from "WaitingUntilAllEvents" and
        /// "WaitingUntilAnyEvent". The releasing key above is separate from all three.
        /// </summary>
        public static string TraceWaitStepWaitingForEvent() {
            return Manager.GetString("Trace_WaitStep_WaitingForEvent", resourceCulture);
        }
        
        public static string TraceWaitStepWaitingUntilAllEvents() {
            return Manager.GetString("Trace_WaitStep_WaitingUntilAllEvents", resourceCulture);
        }
        
        public static string TraceWaitStepWaitingUntilAnyEvent() {
            return Manager.GetString("Trace_WaitStep_WaitingUntilAnyEvent", resourceCulture);
        }
        
        /// <summary>
        /// These three keys have no underscores at all ("TracePerformanceObservation" plus the
        /// "FastForward" and "Run" suffixes). Each key equals its method name exactly, unlike the
        /// underscore-style keys above.
        /// </summary>
        public static string TracePerformanceObservation() {
            return Manager.GetString("TracePerformanceObservation", resourceCulture);
        }
        
        public static string TracePerformanceObservationFastForward() {
            return Manager.GetString("TracePerformanceObservationFastForward", resourceCulture);
        }

        public static string TracePerformanceObservationRun() {
            return Manager.GetString("TracePerformanceObservationRun", resourceCulture);
        }
        
        /// <summary>
        /// From here on the keys follow a "Transfer_&lt;Property&gt;_Description" and
        /// "Transfer_&lt;Property&gt;_DisplayName" pattern. Each property has two methods that read
        /// two separate entries.
        /// </summary>
        public static string TransferContainerNameDescription() {
            return Manager.GetString("Transfer_ContainerName_Description", resourceCulture);
        }
        
        public static string TransferContainerNameDisplayName() {
            return Manager.GetString("Transfer_ContainerName_DisplayName", resourceCulture);
        }
        
        public static string TransferEntityObjectDescription() {
            return Manager.GetString("Transfer_EntityObject_Description", resourceCulture);
        }
        
        public static string TransferEntityObjectDisplayName() {
            return Manager.GetString("Transfer_EntityObject_DisplayName", resourceCulture);
        }
        
        public static string TransferEntityTypeDescription() {
            return Manager.GetString("Transfer_EntityType_Description", resourceCulture);
        }

        public static string TransferEntityTypeDisplayName() {
            return Manager.GetString("Transfer_EntityType_DisplayName", resourceCulture);
        }

        public static string TransferExternalNodeNameDescription() {
            return Manager.GetString("Transfer_ExternalNodeName_Description", resourceCulture);
        }

        public static string TransferExternalNodeNameDisplayName() {
            return Manager.GetString("Transfer_ExternalNodeName_DisplayName", resourceCulture);
        }
        
        public static string TransferFacilityNameDescription() {
            return Manager.GetString("Transfer_FacilityName_Description", resourceCulture);
        }
        
        public static string TransferFacilityNameDisplayName() {
            return Manager.GetString("Transfer_FacilityName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// "FailedExit" and "OkExit" each have a Description and a DisplayName key. The pairs are
        /// read independently, so changing one leaves the other untouched.
        /// </summary>
        public static string TransferFailedExitDescription() {
            return Manager.GetString("Transfer_FailedExit_Description", resourceCulture);
        }

        public static string TransferFailedExitDisplayName() {
            return Manager.GetString("Transfer_FailedExit_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The key segment is "FailIfBlocked". It is distinct from the "FailedExit" segment just
        /// above, even though both start with "Fail".
        /// </summary>
        public static string TransferFailIfBlockedDescription() {
            return Manager.GetString("Transfer_FailIfBlocked_Description", resourceCulture);
        }

        public static string TransferFailIfBlockedDisplayName() {
            return Manager.GetString("Transfer_FailIfBlocked_DisplayName", resourceCulture);
        }
        
        public static string TransferFlowRegulatorNameDescription() {
            return Manager.GetString("Transfer_FlowRegulatorName_Description", resourceCulture);
        }
        
        public static string TransferFlowRegulatorNameDisplayName() {
            return Manager.GetString("Transfer_FlowRegulatorName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The "FromType" pair here and the "ToType" pair near the end follow the same Description
        /// and DisplayName pattern. They are not adjacent because the methods are in alphabetical
        /// key order.
        /// </summary>
        public static string TransferFromTypeDescription() {
            return Manager.GetString("Transfer_FromType_Description", resourceCulture);
        }
        
        public static string TransferFromTypeDisplayName() {
            return Manager.GetString("Transfer_FromType_DisplayName", resourceCulture);
        }
        
        public static string TransferNodeNameDescription() {
            return Manager.GetString("Transfer_NodeName_Description", resourceCulture);
        }

        public static string TransferNodeNameDisplayName() {
            return Manager.GetString("Transfer_NodeName_DisplayName", resourceCulture);
        }

        public static string TransferOkExitDescription() {
            return Manager.GetString("Transfer_OkExit_Description", resourceCulture);
        }
        
        public static string TransferOkExitDisplayName() {
            return Manager.GetString("Transfer_OkExit_DisplayName", resourceCulture);
        }
        
        public static string TransferOutboundLinkNameDescription() {
            return Manager.GetString("Transfer_OutboundLinkName_Description", resourceCulture);
        }
        
        public static string TransferOutboundLinkNameDisplayName() {
            return Manager.GetString("Transfer_OutboundLinkName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// "OutboundLinkName", "OutboundLinkPreference" and "OutboundLinkRule" are three separate
        /// property segments. Each has its own Description and DisplayName keys.
        /// </summary>
        public static string TransferOutboundLinkPreferenceDescription() {
            return Manager.GetString("Transfer_OutboundLinkPreference_Description", resourceCulture);
        }
        
        public static string TransferOutboundLinkPreferenceDisplayName() {
            return Manager.GetString("Transfer_OutboundLinkPreference_DisplayName", resourceCulture);
        }
        
        public static string TransferOutboundLinkRuleDescription() {
            return Manager.GetString("Transfer_OutboundLinkRule_Description", resourceCulture);
        }
        
        public static string TransferOutboundLinkRuleDisplayName() {
            return Manager.GetString("Transfer_OutboundLinkRule_DisplayName", resourceCulture);
        }
        
        public static string TransferPathPlannerNameDescription() {
            return Manager.GetString("Transfer_PathPlannerName_Description", resourceCulture);
        }
        
        public static string TransferPathPlannerNameDisplayName() {
            return Manager.GetString("Transfer_PathPlannerName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The "RandomNumberStream" segment follows the same two-key pattern. Only the key literal
        /// ties each method to its entry.
        /// </summary>
        public static string TransferRandomNumberStreamDescription() {
            return Manager.GetString("Transfer_RandomNumberStream_Description", resourceCulture);
        }
        
        public static string TransferRandomNumberStreamDisplayName() {
            return Manager.GetString("Transfer_RandomNumberStream_DisplayName", resourceCulture);
        }
        
        public static string TransferStationNameDescription() {
            return Manager.GetString("Transfer_StationName_Description", resourceCulture);
        }
        
        public static string TransferStationNameDisplayName() {
            return Manager.GetString("Transfer_StationName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The "TokenWaitAction" pair is the last "Transfer_" property before the "ToType" pair.
        /// </summary>
        public static string TransferTokenWaitActionDescription() {
            return Manager.GetString("Transfer_TokenWaitAction_Description", resourceCulture);
        }
        
        public static string TransferTokenWaitActionDisplayName() {
            return Manager.GetString("Transfer_TokenWaitAction_DisplayName", resourceCulture);
        }
        
        public static string TransferToTypeDescription() {
            return Manager.GetString("Transfer_ToType_Description", resourceCulture);
        }
        
        public static string TransferToTypeDisplayName() {
            return Manager.GetString("Transfer_ToType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// This begins the "Transporter_" keys. This first key has no property segment, just
        /// "Transporter_Description".
        /// </summary>
        public static string TransporterDescription() {
            return Manager.GetString("Transporter_Description", resourceCulture);
        }
        
        public static string TransporterInitialRideCapacityDescription() {
            return Manager.GetString("Transporter_InitialRideCapacity_Description", resourceCulture);
        }
        
        public static string TransporterInitialRideCapacityDisplayName() {
            return Manager.GetString("Transporter_InitialRideCapacity_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The three "NumberRiders" keys differ as plain, "_Loading" and "_Unloading". Each is a
        /// Description key, and each has its own method.
        /// </summary>
        public static string TransporterNumberRidersDescription() {
            return Manager.GetString("Transporter_NumberRiders_Description", resourceCulture);
        }
        
        public static string TransporterNumberRidersLoadingDescription() {
            return Manager.GetString("Transporter_NumberRiders_Loading_Description", resourceCulture);
        }
        
        public static string TransporterNumberRidersUnloadingDescription() {
            return Manager.GetString("Transporter_NumberRiders_Unloading_Description", resourceCulture);
        }
        
        public static string TransporterRideStationDescription() {
            return Manager.GetString("Transporter_RideStation_Description", resourceCulture);
        }

        /// <summary>
        /// "Transporter_RideStationLoad_Description" and
        /// "Transporter_RideStationOverload_Description" join "Load" and "Overload" to
        /// "RideStation" with no underscore. The plain "RideStation" key above is a separate entry.
        /// </summary>
        public static string TransporterRideStationLoadDescription() {
            return Manager.GetString("Transporter_RideStationLoad_Description", resourceCulture);
        }
        
        public static string TransporterRideStationOverloadDescription() {
            return Manager.GetString("Transporter_RideStationOverload_Description", resourceCulture);
        }
        
        /// <summary>
        /// The "TransportCostPerRider" segment has both a Description and a DisplayName key, so it
        /// follows the two-key pattern used for the transfer properties.
        /// </summary>
        public static string TransporterTransportCostPerRiderDescription() {
            return Manager.GetString("Transporter_TransportCostPerRider_Description", resourceCulture);
        }
        
        public static string TransporterTransportCostPerRiderDisplayName() {
            return Manager.GetString("Transporter_TransportCostPerRider_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The last key in the file reads "Transporter_TransportCostRate_Description". Like every
        /// method here, it returns Manager.GetString's result unchanged.
        /// </summary>
        public static string TransporterTransportCostRateDescription() {
            return Manager.GetString("Transporter_TransportCostRate_Description", resourceCulture);
        }
    }
}
