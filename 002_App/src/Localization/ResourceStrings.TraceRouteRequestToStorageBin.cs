/*
 * Returns translated trace message text, one accessor per entry, from a set of static methods that
 * take no arguments. Each method calls Manager.GetString with a fixed key and the class's
 * resourceCulture field. Those two static members are the only state the methods share. They are
 * read on every call and nothing is cached here, so a change to resourceCulture affects the next
 * call of any accessor. Each key is Trace_ followed by underscore-separated segments, and the
 * method name is that key with the prefix and the underscores removed. The methods do not depend
 * on one another and can be called in any order.
 */
namespace Localization {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class ResourceStrings {
        
        /// <summary>
        /// Looks up Trace_RouteRequest_CheckingDestinationNodeAvailability. The name follows the
        /// file's rule: drop Trace_, then join RouteRequest and
        /// CheckingDestinationNodeAvailability. Keeping that rule when adding entries means a key
        /// can be found from its accessor by a plain text search.
        /// </summary>
        public static string RouteRequestCheckingDestinationNodeAvailability() {
            // The key is an ordinary string literal with no link to the resource file that can be
            // checked at build time. A misspelled key only shows up when this lookup runs.
            return Manager.GetString("Trace_RouteRequest_CheckingDestinationNodeAvailability", resourceCulture);
        }
        
        /// <summary>
        /// A third segment after the second underscore marks a sub-message of
        /// CheckingDestinationNodeAvailability. Here that segment is CheckingRouteConstraintLogic,
        /// and the accessor name simply appends it.
        /// </summary>
        public static string RouteRequestCheckingDestinationNodeAvailabilityCheckingRouteConstraintLogic() {
            // The + joins constant literals into one constant string. The key passed to GetString
            // is therefore the full ..._CheckingRouteConstraintLogic name, and splitting the
            // literal does not change the lookup.
            return Manager.GetString("Trace_RouteRequest_CheckingDestinationNodeAvailability_CheckingRouteConstraintLogic" +
                    "", resourceCulture);
        }
        
        /// <summary>
        /// The split here falls inside a word: "...DestinationSelectionConditi" + "onReturnedFalse"
        /// joins to ..._DestinationSelectionConditionReturnedFalse. A text search for the whole key
        /// will not match this source line, so search for a fragment when tracing a message back to
        /// its accessor.
        /// </summary>
        public static string RouteRequestCheckingDestinationNodeAvailabilityDestinationSelectionConditionReturnedFalse() {
            return Manager.GetString("Trace_RouteRequest_CheckingDestinationNodeAvailability_DestinationSelectionConditi" +
                    "onReturnedFalse", resourceCulture);
        }
        
        /// <summary>
        /// This pairs with the OnEvaluatingRouteRequestProcessReturnedFalse accessor further down.
        /// Both keys share the CheckingDestinationNodeAvailability prefix and differ only in the
        /// last segment, Executing... versus ...ReturnedFalse, so each resolves its own entry.
        /// </summary>
        public static string RouteRequestCheckingDestinationNodeAvailabilityExecutingOnEvaluatingRouteRequestProcess() {
            return Manager.GetString("Trace_RouteRequest_CheckingDestinationNodeAvailability_ExecutingOnEvaluatingRouteR" +
                    "equestProcess", resourceCulture);
        }
        
        /// <summary>
        /// Like every accessor here, this passes resourceCulture at call time. The text returned
        /// follows the culture set when the call happens, not the culture in effect when the class
        /// was first used.
        /// </summary>
        public static string RouteRequestCheckingDestinationNodeAvailabilityIsCancelledDestinationNodeAssignment() {
            return Manager.GetString("Trace_RouteRequest_CheckingDestinationNodeAvailability_IsCancelledDestinationNodeAs" +
                    "signment", resourceCulture);
        }
        
        /// <summary>
        /// This is distinct from RoutingGroupNoSpaceAvailableAtAnyDestination further down. That
        /// key uses the Trace_RoutingGroup_ prefix and the final segment
        /// NoSpaceAvailableAtAnyDestination, so the two messages are separate resource entries.
        /// </summary>
        public static string RouteRequestCheckingDestinationNodeAvailabilityNoSpaceAvailable() {
            return Manager.GetString("Trace_RouteRequest_CheckingDestinationNodeAvailability_NoSpaceAvailable", resourceCulture);
        }
        
        public static string RouteRequestCheckingDestinationNodeAvailabilityOnEvaluatingRouteRequestProcessReturnedFalse() {
            return Manager.GetString("Trace_RouteRequest_CheckingDestinationNodeAvailability_OnEvaluatingRouteRequestProc" +
                    "essReturnedFalse", resourceCulture);
        }
        
        /// <summary>
        /// This is the nested form of RouteRequestRouteConstraintLogicIsNotSatisfied further down.
        /// This key puts CheckingDestinationNodeAvailability between RouteRequest and
        /// RouteConstraintLogicIsNotSatisfied, so the two accessors read different entries despite
        /// their similar names.
        /// </summary>
        public static string RouteRequestCheckingDestinationNodeAvailabilityRouteConstraintLogicIsNotSatisfied() {
            return Manager.GetString("Trace_RouteRequest_CheckingDestinationNodeAvailability_RouteConstraintLogicIsNotSat" +
                    "isfied", resourceCulture);
        }
        
        /// <summary>
        /// StipulatedNodeListRequirementPreventingAssignment and the RoutingDependency accessor
        /// after it are two separate keys under the same prefix. They are not one message chosen by
        /// a parameter, so a caller picks between them by calling the matching method.
        /// </summary>
        public static string RouteRequestCheckingDestinationNodeAvailabilityStipulatedNodeListRequirementPreventingAssignment() {
            return Manager.GetString("Trace_RouteRequest_CheckingDestinationNodeAvailability_StipulatedNodeListRequiremen" +
                    "tPreventingAssignment", resourceCulture);
        }
        
        /// <summary>
        /// The method name comes from the joined key, ..._StipulatedNodeListRoutingDep +
        /// endencyPreventingAssignment. The name therefore reads
        /// StipulatedNodeListRoutingDependencyPreventingAssignment with no break.
        /// </summary>
        public static string RouteRequestCheckingDestinationNodeAvailabilityStipulatedNodeListRoutingDependencyPreventingAssignment() {
            return Manager.GetString("Trace_RouteRequest_CheckingDestinationNodeAvailability_StipulatedNodeListRoutingDep" +
                    "endencyPreventingAssignment", resourceCulture);
        }
        
        /// <summary>
        /// Note the plural: this key is Trace_RouteRequest_CheckingDestinationNodesAvailability. It
        /// differs by one letter from the singular ...CheckingDestinationNodeAvailability at the
        /// top, and the two method names differ by that same letter, so an autocomplete slip picks
        /// the other message.
        /// </summary>
        public static string RouteRequestCheckingDestinationNodesAvailability() {
            return Manager.GetString("Trace_RouteRequest_CheckingDestinationNodesAvailability", resourceCulture);
        }
        
        /// <summary>
        /// This has a twin under the SetNode prefix,
        /// SetNodeCheckingReservationsToSatisfyRouteConstraintLogic. The two keys differ only in
        /// the RouteRequest versus SetNode segment and look up different entries.
        /// </summary>
        public static string RouteRequestCheckingReservationsToSatisfyRouteConstraintLogic() {
            return Manager.GetString("Trace_RouteRequest_CheckingReservationsToSatisfyRouteConstraintLogic", resourceCulture);
        }
        
        public static string RouteRequestCheckingRouteConstraintLogic() {
            return Manager.GetString("Trace_RouteRequest_CheckingRouteConstraintLogic", resourceCulture);
        }
        
        /// <summary>
        /// This is the Finished counterpart of RouteRequestCheckingDestinationNodeAvailability. The
        /// two are separate keys, and this accessor only returns text without tracking whether a
        /// Checking message came first.
        /// </summary>
        public static string RouteRequestFinishedCheckingDestinationNodeAvailability() {
            return Manager.GetString("Trace_RouteRequest_FinishedCheckingDestinationNodeAvailability", resourceCulture);
        }
        
        /// <summary>
        /// This keeps the same singular and plural split as the Checking pair above. It reads
        /// ...FinishedCheckingDestinationNodesAvailability, with Nodes, not the singular key in the
        /// accessor just before it.
        /// </summary>
        public static string RouteRequestFinishedCheckingDestinationNodesAvailability() {
            return Manager.GetString("Trace_RouteRequest_FinishedCheckingDestinationNodesAvailability", resourceCulture);
        }
        
        /// <summary>
        /// This top-level RouteConstraintLogicIsNotSatisfied key has no
        /// CheckingDestinationNodeAvailability segment. A SetNode version of it appears further
        /// down under Trace_SetNode_.
        /// </summary>
        public static string RouteRequestRouteConstraintLogicIsNotSatisfied() {
            return Manager.GetString("Trace_RouteRequest_RouteConstraintLogicIsNotSatisfied", resourceCulture);
        }
        
        /// <summary>
        /// The TryingAssignDestinationNode segment groups this Executing... key with the
        /// ReturnedFalse key after it. Both are long enough that the literal is split at a point
        /// inside OnConfirmingDestinationAssignmentProcess.
        /// </summary>
        public static string RouteRequestTryingAssignDestinationNodeExecutingOnConfirmingDestinationAssignmentProcess() {
            return Manager.GetString("Trace_RouteRequest_TryingAssignDestinationNode_ExecutingOnConfirmingDestinationAssi" +
                    "gnmentProcess", resourceCulture);
        }
        
        /// <summary>
        /// This joins to ..._OnConfirmingDestinationAssignmentProcessReturnedFalse. Compare
        /// RoutingGroupOnConfirmingDestinationAssignmentProcessWillAlwaysReturnFalse further down,
        /// which has a different prefix and final segment.
        /// </summary>
        public static string RouteRequestTryingAssignDestinationNodeOnConfirmingDestinationAssignmentProcessReturnedFalse() {
            return Manager.GetString("Trace_RouteRequest_TryingAssignDestinationNode_OnConfirmingDestinationAssignmentPro" +
                    "cessReturnedFalse", resourceCulture);
        }
        
        /// <summary>
        /// WaitingToBeAssignedDestinationNode is a single-segment key under Trace_RouteRequest_, so
        /// the literal fits unsplit and the method name is simply RouteRequest plus that segment.
        /// </summary>
        public static string RouteRequestWaitingToBeAssignedDestinationNode() {
            return Manager.GetString("Trace_RouteRequest_WaitingToBeAssignedDestinationNode", resourceCulture);
        }
        
        /// <summary>
        /// This starts the Trace_RoutingGroup_ entries. Its final segment,
        /// AssigningDestinationNode, also appears under SelectDropoffStep, SelectVisitStep and
        /// SetNodeStep, and each prefix is its own resource entry.
        /// </summary>
        public static string RoutingGroupAssigningDestinationNode() {
            return Manager.GetString("Trace_RoutingGroup_AssigningDestinationNode", resourceCulture);
        }
        
        public static string RoutingGroupCheckingRouteRequestQueue() {
            return Manager.GetString("Trace_RoutingGroup_CheckingRouteRequestQueue", resourceCulture);
        }
        
        /// <summary>
        /// This differs from RouteRequestCheckingDestinationNodeAvailabilityNoSpaceAvailable near
        /// the top in both prefix and the AtAnyDestination suffix. Swapping the two accessors
        /// changes which message is logged.
        /// </summary>
        public static string RoutingGroupNoSpaceAvailableAtAnyDestination() {
            return Manager.GetString("Trace_RoutingGroup_NoSpaceAvailableAtAnyDestination", resourceCulture);
        }
        
        /// <summary>
        /// The "WillAlwaysReturnFalse" wording lives only in the key and the text it retrieves.
        /// This method checks nothing and enforces no outcome; it returns the looked-up string as
        /// it is.
        /// </summary>
        public static string RoutingGroupOnConfirmingDestinationAssignmentProcessWillAlwaysReturnFalse() {
            return Manager.GetString("Trace_RoutingGroup_OnConfirmingDestinationAssignmentProcessWillAlwaysReturnFalse", resourceCulture);
        }
        
        /// <summary>
        /// This is the evaluating-process counterpart of the accessor above. The keys share the
        /// RoutingGroup prefix and the WillAlwaysReturnFalse ending and differ in the
        /// OnEvaluatingRouteRequestProcess segment.
        /// </summary>
        public static string RoutingGroupOnEvaluatingRouteRequestProcessWillAlwaysReturnFalse() {
            return Manager.GetString("Trace_RoutingGroup_OnEvaluatingRouteRequestProcessWillAlwaysReturnFalse", resourceCulture);
        }
        
        /// <summary>
        /// SelectingRouteRequestQueueItem and CheckingRouteQueue above are independent lookups.
        /// Nothing here ties them together or requires one to be fetched before the other.
        /// </summary>
        public static string RoutingGroupSelectingRouteRequestQueueItem() {
            return Manager.GetString("Trace_RoutingGroup_SelectingRouteRequestQueueItem", resourceCulture);
        }
        
        /// <summary>
        /// This is the single entry under Trace_RuntimeStateAssignment_. The accessor name joins
        /// RuntimeStateAssignment and AssigningValue with no separator.
        /// </summary>
        public static string RuntimeStateAssignmentAssigningValue() {
            return Manager.GetString("Trace_RuntimeStateAssignment_AssigningValue", resourceCulture);
        }
        
        /// <summary>
        /// These are the three Trace_ScanStep_ entries: EvaluatingScanCondition, ReleasingToken and
        /// WaitingForScanCondition. Each accessor returns only its own fixed message.
        /// </summary>
        public static string ScanStepEvaluatingScanCondition() {
            return Manager.GetString("Trace_ScanStep_EvaluatingScanCondition", resourceCulture);
        }
        
        public static string ScanStepReleasingToken() {
            return Manager.GetString("Trace_ScanStep_ReleasingToken", resourceCulture);
        }
        
        public static string ScanStepWaitingForScanCondition() {
            return Manager.GetString("Trace_ScanStep_WaitingForScanCondition", resourceCulture);
        }
        
        /// <summary>
        /// The Trace_SearchStep_ group starts here and runs through the SearchType accessors. Like
        /// the rest, each method maps one fixed key to one returned string, with no inputs.
        /// </summary>
        public static string SearchStepCreatedTokenForFoundItem() {
            return Manager.GetString("Trace_SearchStep_CreatedTokenForFoundItem", resourceCulture);
        }
        
        public static string SearchStepIndexRangeOfSearch() {
            return Manager.GetString("Trace_SearchStep_IndexRangeOfSearch", resourceCulture);
        }
        
        public static string SearchStepItemFound() {
            return Manager.GetString("Trace_SearchStep_ItemFound", resourceCulture);
        }
        
        /// <summary>
        /// NumberItemsFound here and SavingNumberFound further down are separate keys. Both mention
        /// a found count, but each accessor reads its own entry.
        /// </summary>
        public static string SearchStepNumberItemsFound() {
            return Manager.GetString("Trace_SearchStep_NumberItemsFound", resourceCulture);
        }
        
        /// <summary>
        /// ResolvingSetTableRowConflict sits under SearchStep, not SetRowStep, even though it names
        /// a table row. The prefix in the key, not the wording, decides which group it belongs to.
        /// </summary>
        public static string SearchStepResolvingSetTableRowConflict() {
            return Manager.GetString("Trace_SearchStep_ResolvingSetTableRowConflict", resourceCulture);
        }
        
        /// <summary>
        /// SavingIndexFound, SavingNumberFound and SavingSearchExpressionSum share the Saving
        /// prefix in the final segment but are three separate entries.
        /// </summary>
        public static string SearchStepSavingIndexFound() {
            return Manager.GetString("Trace_SearchStep_SavingIndexFound", resourceCulture);
        }
        
        public static string SearchStepSavingNumberFound() {
            return Manager.GetString("Trace_SearchStep_SavingNumberFound", resourceCulture);
        }
        
        public static string SearchStepSavingSearchExpressionSum() {
            return Manager.GetString("Trace_SearchStep_SavingSearchExpressionSum", resourceCulture);
        }
        
        /// <summary>
        /// SchedulingExecutionOfNewToken is separate from CreatedTokenForFoundItem at the start of
        /// this group. Each is fetched by its own call.
        /// </summary>
        public static string SearchStepSchedulingExecutionOfNewToken() {
            return Manager.GetString("Trace_SearchStep_SchedulingExecutionOfNewToken", resourceCulture);
        }
        
        public static string SearchStepSearchingCollection() {
            return Manager.GetString("Trace_SearchStep_SearchingCollection", resourceCulture);
        }
        
        /// <summary>
        /// There are six SearchType accessors: Backward and Forward, their SumExpression forms, and
        /// the Maximize and Minimize expression forms. Choosing among them happens in the caller,
        /// since each method returns one fixed key.
        /// </summary>
        public static string SearchStepSearchTypeBackward() {
            return Manager.GetString("Trace_SearchStep_SearchTypeBackward", resourceCulture);
        }
        
        /// <summary>
        /// This key appends SumExpression to SearchTypeBackward without an underscore. The entry is
        /// Trace_SearchStep_SearchTypeBackwardSumExpression, a sibling of the plain Backward key,
        /// not a sub-message of it.
        /// </summary>
        public static string SearchStepSearchTypeBackwardSumExpression() {
            return Manager.GetString("Trace_SearchStep_SearchTypeBackwardSumExpression", resourceCulture);
        }
        
        public static string SearchStepSearchTypeForward() {
            return Manager.GetString("Trace_SearchStep_SearchTypeForward", resourceCulture);
        }
        
        public static string SearchStepSearchTypeForwardSumExpression() {
            return Manager.GetString("Trace_SearchStep_SearchTypeForwardSumExpression", resourceCulture);
        }
        
        /// <summary>
        /// Maximize and Minimize carry Expression directly in the segment name. They have no plain
        /// version without Expression, unlike Forward and Backward.
        /// </summary>
        public static string SearchStepSearchTypeMaximizeExpression() {
            return Manager.GetString("Trace_SearchStep_SearchTypeMaximizeExpression", resourceCulture);
        }
        
        public static string SearchStepSearchTypeMinimizeExpression() {
            return Manager.GetString("Trace_SearchStep_SearchTypeMinimizeExpression", resourceCulture);
        }
        
        /// <summary>
        /// This starts the Trace_SelectDropoffStep_ entries. This one shares its final segment,
        /// AssigningDestinationNode, with SelectVisitStep and SetNodeStep, and each prefix resolves
        /// its own entry.
        /// </summary>
        public static string SelectDropoffStepAssigningDestinationNode() {
            return Manager.GetString("Trace_SelectDropoffStep_AssigningDestinationNode", resourceCulture);
        }
        
        public static string SelectDropoffStepFailedToSelectDestination() {
            return Manager.GetString("Trace_SelectDropoffStep_FailedToSelectDestination", resourceCulture);
        }
        
        /// <summary>
        /// The key joins to ..._IneligibleSelectDropoffSelection_NoTravelPathToDropoffLocation. It
        /// is the only SelectDropoffStep key with a third segment, which is why the method name is
        /// this long.
        /// </summary>
        public static string SelectDropoffStepIneligibleSelectDropoffSelectionNoTravelPathToDropoffLocation() {
            return Manager.GetString("Trace_SelectDropoffStep_IneligibleSelectDropoffSelection_NoTravelPathToDropoffLocat" +
                    "ion", resourceCulture);
        }
        
        /// <summary>
        /// SearchingRideStationContentsQueue is the SelectDropoffStep counterpart of
        /// SelectVisitStepSearchingVisitRequestQueue. The two keys differ in both the prefix and
        /// the queue named.
        /// </summary>
        public static string SelectDropoffStepSearchingRideStationContentsQueue() {
            return Manager.GetString("Trace_SelectDropoffStep_SearchingRideStationContentsQueue", resourceCulture);
        }
        
        public static string SelectVisitStepAssigningDestinationNode() {
            return Manager.GetString("Trace_SelectVisitStep_AssigningDestinationNode", resourceCulture);
        }
        
        /// <summary>
        /// FailedToSelectVisit mirrors SelectDropoffStepFailedToSelectDestination above. The final
        /// segments differ, Visit versus Destination, so the texts are separate entries.
        /// </summary>
        public static string SelectVisitStepFailedToSelectVisit() {
            return Manager.GetString("Trace_SelectVisitStep_FailedToSelectVisit", resourceCulture);
        }
        
        /// <summary>
        /// This and the accessor after it differ only in the last word of the key, DropoffLocation
        /// versus PickupLocation. Both sit under the IneligibleRidePickupRequest segment.
        /// </summary>
        public static string SelectVisitStepIneligibleRidePickupRequestNoTravelPathToDropoffLocation() {
            return Manager.GetString("Trace_SelectVisitStep_IneligibleRidePickupRequest_NoTravelPathToDropoffLocation", resourceCulture);
        }
        
        public static string SelectVisitStepIneligibleRidePickupRequestNoTravelPathToPickupLocation() {
            return Manager.GetString("Trace_SelectVisitStep_IneligibleRidePickupRequest_NoTravelPathToPickupLocation", resourceCulture);
        }
        
        public static string SelectVisitStepSearchingVisitRequestQueue() {
            return Manager.GetString("Trace_SelectVisitStep_SearchingVisitRequestQueue", resourceCulture);
        }
        
        /// <summary>
        /// This is the single Trace_SetNetworkStep_ entry, AssigningNewNetworkValue.
        /// </summary>
        public static string SetNetworkStepAssigningNewNetworkValue() {
            return Manager.GetString("Trace_SetNetworkStep_AssigningNewNetworkValue", resourceCulture);
        }
        
        /// <summary>
        /// This starts the five Trace_SetNode_ keys. Each has a counterpart with the same trailing
        /// segments under Trace_RouteRequest_ above:
        /// CheckingDestinationNodeAvailability_CheckingRouteConstraintLogic, its IsNotSatisfied
        /// form, CheckingReservations..., CheckingRouteConstraintLogic and
        /// RouteConstraintLogicIsNotSatisfied.
        /// </summary>
        public static string SetNodeCheckingDestinationNodeAvailabilityCheckingRouteConstraintLogic() {
            return Manager.GetString("Trace_SetNode_CheckingDestinationNodeAvailability_CheckingRouteConstraintLogic" +
                    "", resourceCulture);
        }
        
        /// <summary>
        /// The split falls before the final "d" of Satisfied. The joined key is
        /// ..._RouteConstraintLogicIsNotSatisfied under the SetNode
        /// CheckingDestinationNodeAvailability segment.
        /// </summary>
        public static string SetNodeCheckingDestinationNodeAvailabilityRouteConstraintLogicIsNotSatisfied() {
            return Manager.GetString("Trace_SetNode_CheckingDestinationNodeAvailability_RouteConstraintLogicIsNotSatisfie" +
                    "d", resourceCulture);
        }
        
        public static string SetNodeCheckingReservationsToSatisfyRouteConstraintLogic() {
            return Manager.GetString("Trace_SetNode_CheckingReservationsToSatisfyRouteConstraintLogic", resourceCulture);
        }
        
        public static string SetNodeCheckingRouteConstraintLogic() {
            return Manager.GetString("Trace_SetNode_CheckingRouteConstraintLogic", resourceCulture);
        }
        
        /// <summary>
        /// This is the top-level SetNode form without the CheckingDestinationNodeAvailability
        /// segment. It pairs with RouteRequestRouteConstraintLogicIsNotSatisfied above.
        /// </summary>
        public static string SetNodeRouteConstraintLogicIsNotSatisfied() {
            return Manager.GetString("Trace_SetNode_RouteConstraintLogicIsNotSatisfied", resourceCulture);
        }
        
        /// <summary>
        /// The prefix here is Trace_SetNodeStep_, not Trace_SetNode_ as in the five accessors
        /// above. The method name still begins SetNode, so the group a key belongs to shows only in
        /// the literal.
        /// </summary>
        public static string SetNodeStepAssigningDestinationNode() {
            return Manager.GetString("Trace_SetNodeStep_AssigningDestinationNode", resourceCulture);
        }
        
        /// <summary>
        /// The four SetRowStep keys form a two-by-two set: RemovingAll... versus Setting..., each
        /// for ObjectOrElement and for Token. The plural TableRowReferences marks the removing
        /// forms, and the singular TableRowReference marks the setting forms.
        /// </summary>
        public static string SetRowStepRemovingAllTableRowReferencesForObjectOrElement() {
            return Manager.GetString("Trace_SetRowStep_RemovingAllTableRowReferencesForObjectOrElement", resourceCulture);
        }
        
        public static string SetRowStepRemovingAllTableRowReferencesForToken() {
            return Manager.GetString("Trace_SetRowStep_RemovingAllTableRowReferencesForToken", resourceCulture);
        }
        
        public static string SetRowStepSettingTableRowReferenceForObjectOrElement() {
            return Manager.GetString("Trace_SetRowStep_SettingTableRowReferenceForObjectOrElement", resourceCulture);
        }
        
        public static string SetRowStepSettingTableRowReferenceForToken() {
            return Manager.GetString("Trace_SetRowStep_SettingTableRowReferenceForToken", resourceCulture);
        }
        
        /// <summary>
        /// This is the single Trace_SetWorkScheduleStep_ entry, AssigningWorkSchedule.
        /// </summary>
        public static string SetWorkScheduleStepAssigningWorkSchedule() {
            return Manager.GetString("Trace_SetWorkScheduleStep_AssigningWorkSchedule", resourceCulture);
        }
        
        /// <summary>
        /// FailedToStartActivity is a sibling of the StartingActivity keys that follow, not nested
        /// under them. It has no third segment.
        /// </summary>
        public static string StartActivityStepFailedToStartActivity() {
            return Manager.GetString("Trace_StartActivityStep_FailedToStartActivity", resourceCulture);
        }
        
        /// <summary>
        /// The StartingActivity segment takes a third segment, MultipleBatches here and SingleBatch
        /// next. A caller chooses the accessor to match the batch count it has, since neither
        /// method takes that count as input.
        /// </summary>
        public static string StartActivityStepStartingActivityMultipleBatches() {
            return Manager.GetString("Trace_StartActivityStep_StartingActivity_MultipleBatches", resourceCulture);
        }
        
        public static string StartActivityStepStartingActivitySingleBatch() {
            return Manager.GetString("Trace_StartActivityStep_StartingActivity_SingleBatch", resourceCulture);
        }
        
        /// <summary>
        /// This is the single Trace_StartOperationStep_ entry.
        /// </summary>
        public static string StartOperationStepStartingOperation() {
            return Manager.GetString("Trace_StartOperationStep_StartingOperation", resourceCulture);
        }
        
        /// <summary>
        /// This is the single Trace_StateStatisticElement_ entry, StoppingConditionDetected.
        /// </summary>
        public static string StateStatisticElementStoppingConditionDetected() {
            return Manager.GetString("Trace_StateStatisticElement_StoppingConditionDetected", resourceCulture);
        }
        
        /// <summary>
        /// The key prefix is Trace_Station_, and "Entity" belongs to the next segment,
        /// EntityBalkingAtEntering. The method name StationEntity... runs the two together.
        /// </summary>
        public static string StationEntityBalkingAtEntering() {
            return Manager.GetString("Trace_Station_EntityBalkingAtEntering", resourceCulture);
        }
        
        /// <summary>
        /// The DueToBeingBlocked form is a separate key, not the plain EntityBalkingAtEntering key
        /// with a suffix added at run time.
        /// </summary>
        public static string StationEntityBalkingAtEnteringDueToBeingBlocked() {
            return Manager.GetString("Trace_Station_EntityBalkingAtEnteringDueToBeingBlocked", resourceCulture);
        }
        
        /// <summary>
        /// Conditional and probabilistic balk decisions use two separate keys, this one and the
        /// next. Each is fetched by its own method.
        /// </summary>
        public static string StationEntityEvaluatingConditionalBalkEnteringDecision() {
            return Manager.GetString("Trace_Station_EntityEvaluatingConditionalBalkEnteringDecision", resourceCulture);
        }
        
        public static string StationEntityEvaluatingProbabilisticBalkEnteringDecision() {
            return Manager.GetString("Trace_Station_EntityEvaluatingProbabilisticBalkEnteringDecision", resourceCulture);
        }
        
        public static string StationEntityReneging() {
            return Manager.GetString("Trace_Station_EntityReneging", resourceCulture);
        }
        
        /// <summary>
        /// RemovingEntityFromQueueState has no Entity prefix in its segment, unlike the other
        /// Station keys. Its method name is therefore StationRemoving..., not StationEntity....
        /// </summary>
        public static string StationRemovingEntityFromQueueState() {
            return Manager.GetString("Trace_Station_RemovingEntityFromQueueState", resourceCulture);
        }
        
        /// <summary>
        /// These are the two Trace_StepExitPoint_ entries: WaitingForOtherProcessesToComplete and
        /// WaitingToContinueExecutionOfSuspendedProcess.
        /// </summary>
        public static string StepExitPointWaitingForOtherProcessesToComplete() {
            return Manager.GetString("Trace_StepExitPoint_WaitingForOtherProcessesToComplete", resourceCulture);
        }
        
        public static string StepExitPointWaitingToContinueExecutionOfSuspendedProcess() {
            return Manager.GetString("Trace_StepExitPoint_WaitingToContinueExecutionOfSuspendedProcess", resourceCulture);
        }
        
        /// <summary>
        /// The Stipulate group has eight keys: NodeListRequirement, NodeListRoutingDependency,
        /// ResourceAllocationDependency and ResourceListRequirement, each with a ...Skipped twin.
        /// Skipped is appended to the segment rather than added as a new one.
        /// </summary>
        public static string StipulateAddingNodeListRequirement() {
            return Manager.GetString("Trace_Stipulate_AddingNodeListRequirement", resourceCulture);
        }
        
        public static string StipulateAddingNodeListRequirementSkipped() {
            return Manager.GetString("Trace_Stipulate_AddingNodeListRequirementSkipped", resourceCulture);
        }
        
        public static string StipulateAddingNodeListRoutingDependency() {
            return Manager.GetString("Trace_Stipulate_AddingNodeListRoutingDependency", resourceCulture);
        }
        
        public static string StipulateAddingNodeListRoutingDependencySkipped() {
            return Manager.GetString("Trace_Stipulate_AddingNodeListRoutingDependencySkipped", resourceCulture);
        }
        
        public static string StipulateAddingResourceAllocationDependency() {
            return Manager.GetString("Trace_Stipulate_AddingResourceAllocationDependency", resourceCulture);
        }
        
        public static string StipulateAddingResourceAllocationDependencySkipped() {
            return Manager.GetString("Trace_Stipulate_AddingResourceAllocationDependencySkipped", resourceCulture);
        }
        
        public static string StipulateAddingResourceListRequirement() {
            return Manager.GetString("Trace_Stipulate_AddingResourceListRequirement", resourceCulture);
        }
        
        public static string StipulateAddingResourceListRequirementSkipped() {
            return Manager.GetString("Trace_Stipulate_AddingResourceListRequirementSkipped", resourceCulture);
        }
        
        /// <summary>
        /// This starts the five Trace_StockConsumptionRequirement_ entries: Backordering,
        /// BackorderMaxWaitTimeExpired, Cancelling, RemovingBackorder and Waiting.
        /// </summary>
        public static string StockConsumptionRequirementBackordering() {
            return Manager.GetString("Trace_StockConsumptionRequirement_Backordering", resourceCulture);
        }
        
        public static string StockConsumptionRequirementBackorderMaxWaitTimeExpired() {
            return Manager.GetString("Trace_StockConsumptionRequirement_BackorderMaxWaitTimeExpired", resourceCulture);
        }
        
        public static string StockConsumptionRequirementCancelling() {
            return Manager.GetString("Trace_StockConsumptionRequirement_Cancelling", resourceCulture);
        }
        
        public static string StockConsumptionRequirementRemovingBackorder() {
            return Manager.GetString("Trace_StockConsumptionRequirement_RemovingBackorder", resourceCulture);
        }
        
        public static string StockConsumptionRequirementWaiting() {
            return Manager.GetString("Trace_StockConsumptionRequirement_Waiting", resourceCulture);
        }
        
        /// <summary>
        /// The StockReservation keys cover three actions, Cancelling, Completing and Creating, each
        /// for StockPutawayReservation and StockRemovalReservation, for six entries in all.
        /// </summary>
        public static string StockReservationCancellingStockPutawayReservation() {
            return Manager.GetString("Trace_StockReservation_CancellingStockPutawayReservation", resourceCulture);
        }
        
        public static string StockReservationCancellingStockRemovalReservation() {
            return Manager.GetString("Trace_StockReservation_CancellingStockRemovalReservation", resourceCulture);
        }
        
        public static string StockReservationCompletingStockPutawayReservation() {
            return Manager.GetString("Trace_StockReservation_CompletingStockPutawayReservation", resourceCulture);
        }
        
        public static string StockReservationCompletingStockRemovalReservation() {
            return Manager.GetString("Trace_StockReservation_CompletingStockRemovalReservation", resourceCulture);
        }
        
        public static string StockReservationCreatingStockPutawayReservation() {
            return Manager.GetString("Trace_StockReservation_CreatingStockPutawayReservation", resourceCulture);
        }
        
        public static string StockReservationCreatingStockRemovalReservation() {
            return Manager.GetString("Trace_StockReservation_CreatingStockRemovalReservation", resourceCulture);
        }
        
        /// <summary>
        /// This starts the StockSelectionRule putaway family. There are 22
        /// EvaluatingStockPutawayRequirement keys, and the 22 EvaluatingStockRemovalRequirement
        /// keys further down mirror them one for one, differing only in Putaway versus Removal.
        /// </summary>
        public static string StockSelectionRuleEvaluatingStockPutawayRequirement() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementCheckingChildStorageAreas() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_CheckingChildStorageArea" +
                    "s", resourceCulture);
        }
        
        /// <summary>
        /// CheckingChildStorageBinQuants and CheckingChildStorageBinsQuants (two accessors on)
        /// differ by one "s" in Bin/Bins. They are distinct keys, and the same near-duplicate pair
        /// appears for the Descendant and SelectionFailed forms.
        /// </summary>
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementCheckingChildStorageBinQuants() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_CheckingChildStorageBinQ" +
                    "uants", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementCheckingChildStorageBins() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_CheckingChildStorageBins", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementCheckingChildStorageBinsQuants() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_CheckingChildStorageBinsQ" +
                    "uants", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementCheckingDescendantStorageBinQuants() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_CheckingDescendantStorage" +
                    "BinQuants", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementCheckingDescendantStorageBins() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_CheckingDescendantStorage" +
                    "Bins", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementCheckingDescendantStorageBinsQuants() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_CheckingDescendantStorage" +
                    "BinsQuants", resourceCulture);
        }
        
        /// <summary>
        /// The SelectionFailed keys, ChildStorageArea, ChildStorageBin, ChildStorageBinQuant and
        /// their Bins and Descendant variants, each pair with a Checking... or Selecting... key of
        /// the same subject. Each is looked up on its own.
        /// </summary>
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementChildStorageAreaSelectionFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_ChildStorageAreaSelectionF" +
                    "ailed", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementChildStorageBinQuantSelectionFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_ChildStorageBinQuantSele" +
                    "ctionFailed", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementChildStorageBinSelectionFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_ChildStorageBinSelectionF" +
                    "ailed", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementChildStorageBinsQuantSelectionFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_ChildStorageBinsQuantSele" +
                    "ctionFailed", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementDescendantStorageBinQuantSelectionFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_DescendantStorageBinQuant" +
                    "SelectionFailed", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementDescendantStorageBinSelectionFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_DescendantStorageBinSelec" +
                    "tionFailed", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementDescendantStorageBinsQuantSelectionFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_DescendantStorageBinsQuan" +
                    "tSelectionFailed", resourceCulture);
        }
        
        /// <summary>
        /// ResolvedRules here is under Trace_StockSelectionRule_.
        /// StockSelectionRulesListEvaluatingStockPutawayRequirementResolvedRules further down has
        /// the RulesList prefix and reads a different entry.
        /// </summary>
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementResolvedRules() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_ResolvedRules", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementSelectingChildStorageArea() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_SelectingChildStorageArea" +
                    "", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementSelectingChildStorageBin() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_SelectingChildStorageBin", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementSelectingChildStorageBinQuant() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_SelectingChildStorageBinQ" +
                    "uant", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementSelectingDescendantStorageBin() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_SelectingDescendantStorag" +
                    "eBin", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementSelectingDescendantStorageBinQuant() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_SelectingDescendantStorag" +
                    "eBinQuant", resourceCulture);
        }
        
        /// <summary>
        /// This is the last putaway key. TryCreateStockReservationFailed is split before "Failed",
        /// and the joined key ends ..._TryCreateStockReservationFailed.
        /// </summary>
        public static string StockSelectionRuleEvaluatingStockPutawayRequirementTryCreateStockReservationFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockPutawayRequirement_TryCreateStockReservation" +
                    "Failed", resourceCulture);
        }
        
        /// <summary>
        /// This starts the removal family. Its keys match the putaway ones above segment for
        /// segment, with EvaluatingStockRemovalRequirement in place of
        /// EvaluatingStockPutawayRequirement.
        /// </summary>
        public static string StockSelectionRuleEvaluatingStockRemovalRequirement() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementCheckingChildStorageAreas() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_CheckingChildStorageAreas", resourceCulture);
        }
        
        /// <summary>
        /// The same Bin/Bins near-duplicate applies here. This key is
        /// CheckingChildStorageBinQuants, while CheckingChildStorageBinsQuants is two accessors
        /// further on.
        /// </summary>
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementCheckingChildStorageBinQuants() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_CheckingChildStorageBinQ" +
                    "uants", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementCheckingChildStorageBins() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_CheckingChildStorageBins", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementCheckingChildStorageBinsQuants() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_CheckingChildStorageBinsQ" +
                    "uants", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementCheckingDescendantStorageBinQuants() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_CheckingDescendantStorage" +
                    "BinQuants", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementCheckingDescendantStorageBins() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_CheckingDescendantStorage" +
                    "Bins", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementCheckingDescendantStorageBinsQuants() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_CheckingDescendantStorage" +
                    "BinsQuants", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementChildStorageAreaSelectionFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_ChildStorageAreaSelection" +
                    "Failed", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementChildStorageBinQuantSelectionFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_ChildStorageBinQuantSele" +
                    "ctionFailed", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementChildStorageBinSelectionFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_ChildStorageBinSelection" +
                    "Failed", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementChildStorageBinsQuantSelectionFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_ChildStorageBinsQuantSele" +
                    "ctionFailed", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementDescendantStorageBinQuantSelectionFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_DescendantStorageBinQuant" +
                    "SelectionFailed", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementDescendantStorageBinSelectionFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_DescendantStorageBinSele" +
                    "ctionFailed", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementDescendantStorageBinsQuantSelectionFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_DescendantStorageBinsQuan" +
                    "tSelectionFailed", resourceCulture);
        }
        
        /// <summary>
        /// ResolvedRules for removal. Its failure counterpart,
        /// StockSelectionRuleStockRemovalRequirementEvaluationFailedNoResolvedRules, sits further
        /// down under a differently shaped key with no Evaluating segment.
        /// </summary>
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementResolvedRules() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_ResolvedRules", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementSelectingChildStorageArea() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_SelectingChildStorageArea" +
                    "", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementSelectingChildStorageBin() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_SelectingChildStorageBin", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementSelectingChildStorageBinQuant() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_SelectingChildStorageBinQ" +
                    "uant", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementSelectingDescendantStorageBin() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_SelectingDescendantStorag" +
                    "eBin", resourceCulture);
        }
        
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementSelectingDescendantStorageBinQuant() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_SelectingDescendantStorag" +
                    "eBinQuant", resourceCulture);
        }
        
        /// <summary>
        /// This is the last removal key. It mirrors the putaway TryCreateStockReservationFailed key
        /// above, with only the requirement segment changed.
        /// </summary>
        public static string StockSelectionRuleEvaluatingStockRemovalRequirementTryCreateStockReservationFailed() {
            return Manager.GetString("Trace_StockSelectionRule_EvaluatingStockRemovalRequirement_TryCreateStockReservation" +
                    "Failed", resourceCulture);
        }
        
        /// <summary>
        /// These are the two SelectionFailedReason keys, EmptyCandidatesList and
        /// NoEligibleCandidatesFound. They are separate entries, and the caller chooses which
        /// reason text to fetch.
        /// </summary>
        public static string StockSelectionRuleSelectionFailedReasonEmptyCandidatesList() {
            return Manager.GetString("Trace_StockSelectionRule_SelectionFailedReason_EmptyCandidatesList", resourceCulture);
        }
        
        public static string StockSelectionRuleSelectionFailedReasonNoEligibleCandidatesFound() {
            return Manager.GetString("Trace_StockSelectionRule_SelectionFailedReason_NoEligibleCandidatesFound", resourceCulture);
        }
        
        /// <summary>
        /// The EvaluationFailed_NoResolvedRules keys exist once for putaway and once for removal
        /// under StockSelectionRule. The same pair appears again under StockSelectionRulesList.
        /// </summary>
        public static string StockSelectionRuleStockPutawayRequirementEvaluationFailedNoResolvedRules() {
            return Manager.GetString("Trace_StockSelectionRule_StockPutawayRequirementEvaluationFailed_NoResolvedRules", resourceCulture);
        }
        
        public static string StockSelectionRuleStockRemovalRequirementEvaluationFailedNoResolvedRules() {
            return Manager.GetString("Trace_StockSelectionRule_StockRemovalRequirementEvaluationFailed_NoResolvedRules", resourceCulture);
        }
        
        /// <summary>
        /// This starts the Trace_StockSelectionRulesList_ entries. The prefix differs from
        /// Trace_StockSelectionRule_ only by "sList", so the method names differ the same way.
        /// Check the prefix when copying an accessor name.
        /// </summary>
        public static string StockSelectionRulesListEvaluatingStockPutawayRequirement() {
            return Manager.GetString("Trace_StockSelectionRulesList_EvaluatingStockPutawayRequirement", resourceCulture);
        }
        
        public static string StockSelectionRulesListEvaluatingStockPutawayRequirementResolvedRules() {
            return Manager.GetString("Trace_StockSelectionRulesList_EvaluatingStockPutawayRequirement_ResolvedRules", resourceCulture);
        }
        
        public static string StockSelectionRulesListEvaluatingStockRemovalRequirement() {
            return Manager.GetString("Trace_StockSelectionRulesList_EvaluatingStockRemovalRequirement", resourceCulture);
        }
        
        public static string StockSelectionRulesListEvaluatingStockRemovalRequirementResolvedRules() {
            return Manager.GetString("Trace_StockSelectionRulesList_EvaluatingStockRemovalRequirement_ResolvedRules", resourceCulture);
        }
        
        /// <summary>
        /// SearchPhaseParameters exists only under the RulesList prefix. No StockSelectionRule key
        /// has this segment.
        /// </summary>
        public static string StockSelectionRulesListSearchPhaseParameters() {
            return Manager.GetString("Trace_StockSelectionRulesList_SearchPhaseParameters", resourceCulture);
        }
        
        public static string StockSelectionRulesListStockPutawayRequirementEvaluationFailedNoResolvedRules() {
            // The split leaves a lone "s" on the second literal. The joined key is
            // ..._StockPutawayRequirementEvaluationFailed_NoResolvedRules.
            return Manager.GetString("Trace_StockSelectionRulesList_StockPutawayRequirementEvaluationFailed_NoResolvedRule" +
                    "s", resourceCulture);
        }
        
        public static string StockSelectionRulesListStockRemovalRequirementEvaluationFailedNoResolvedRules() {
            return Manager.GetString("Trace_StockSelectionRulesList_StockRemovalRequirementEvaluationFailed_NoResolvedRule" +
                    "s", resourceCulture);
        }
        
        /// <summary>
        /// These are the two Trace_StorageBin_ entries. AddingStock_InsufficientCapacityAvailable
        /// is a sub-message of AddingStock, and its third segment is appended to the method name
        /// with the underscore dropped.
        /// </summary>
        public static string StorageBinAddingStock() {
            return Manager.GetString("Trace_StorageBin_AddingStock", resourceCulture);
        }
        
        public static string StorageBinAddingStockInsufficientCapacityAvailable() {
            return Manager.GetString("Trace_StorageBin_AddingStock_InsufficientCapacityAvailable", resourceCulture);
        }
    }
}
