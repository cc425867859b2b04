/*
 * Maps fixed trace-message keys to parameterless static accessors. Each method passes one
 * hard-coded key, always starting with Trace_, together with resourceCulture to Manager.GetString
 * and returns that result unchanged. The methods keep no state and cache nothing, so every call
 * makes a fresh lookup using whatever culture resourceCulture holds at that moment. The accessors
 * do not depend on each other and can be called in any order; Manager and resourceCulture are all
 * they share. Each method name is its key with the Trace_ prefix and every underscore removed, and
 * the methods are listed alphabetically by key, ignoring case, with an underscore sorting before
 * letters.
 */
namespace Localization {
    
    
    /// <summary>
    ///   A strongly-typed resource class.
    /// </summary>
    internal partial class ResourceStrings {
        
        /// <summary>
        /// Every accessor in this class carries this attribute. The global:: prefix makes the
        /// attribute name resolve from the root namespace, so a type or namespace named System or
        /// Runtime inside Localization cannot capture it. It also lets the file compile with no
        /// using directives at all. The methods are public but sit inside an internal class, so
        /// callers outside the assembly cannot reach them.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptStepInterruptedProcessDelay() {
            // Tracing the key: strip the method name InterruptStepInterruptedProcessDelay back
            // into group InterruptStep and event InterruptedProcessDelay, then add the Trace_
            // prefix and an underscore between them to get
            // Trace_InterruptStep_InterruptedProcessDelay. Renaming the method does not change the
            // key. Editing this literal changes which resource entry every caller receives.
            return Manager.GetString("Trace_InterruptStep_InterruptedProcessDelay", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptStepSavingNumberInterrupted() {
            // This method adds no fallback text and no null check. Whatever Manager.GetString
            // yields for this key, including its answer for a key it lacks, goes straight back to
            // the caller.
            return Manager.GetString("Trace_InterruptStep_SavingNumberInterrupted", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptStepSavingRemainingTime() {
            // resourceCulture is read on every call, not captured once. If it is reassigned
            // between two calls to this method, the second call asks Manager for the new culture.
            return Manager.GetString("Trace_InterruptStep_SavingRemainingTime", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InterruptStepTotalProcessDelaysInterrupted() {
            // Last key in the InterruptStep group. InventoryData comes next because, ignoring
            // case, the third letters compare t in Interrupt against v in Inventory.
            return Manager.GetString("Trace_InterruptStep_TotalProcessDelaysInterrupted", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryDataBalkAtBackorderConditionResult() {
            // This key and the next share the stem Trace_InventoryData_BalkAtBackorder and differ
            // only in the suffix, ConditionResult versus Probability. Because the lookup matches
            // the whole key exactly, a one-character change in either suffix makes the call ask
            // for a different key.
            return Manager.GetString("Trace_InventoryData_BalkAtBackorderConditionResult", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryDataBalkAtBackorderProbability() {
            return Manager.GetString("Trace_InventoryData_BalkAtBackorderProbability", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryDataCancellingStockReservations() {
            // The key ends in the plural CancellingStockReservations. It is separate from
            // Trace_InventoryStockReservation_CancellingStockReservation, which is read by
            // InventoryStockReservationCancellingStockReservation further down, so editing one
            // entry leaves the other text unchanged even though the names look alike.
            return Manager.GetString("Trace_InventoryData_CancellingStockReservations", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryDataCheckingAllocationQueue() {
            // Its event name, CheckingAllocationQueue, also appears under the Resource group, read
            // by ResourceCheckingAllocationQueue. The group segment is part of the key, so the two
            // accessors return independent strings.
            return Manager.GetString("Trace_InventoryData_CheckingAllocationQueue", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryDataCheckingReplenishmentPolicy() {
            return Manager.GetString("Trace_InventoryData_CheckingReplenishmentPolicy", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryDataConsumingStock() {
            // Pairs with InventoryDataProducingStock below. Each reads its own key,
            // Trace_InventoryData_ConsumingStock here and Trace_InventoryData_ProducingStock
            // there, so their texts can differ or change separately.
            return Manager.GetString("Trace_InventoryData_ConsumingStock", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryDataEvaluatingBalkAtBackorderCondition() {
            // EvaluatingBalkAtBackorderCondition does not sit next to
            // BalkAtBackorderConditionResult because the sort uses the whole event segment: B
            // comes first, then C for CancellingStockReservations, CheckingAllocationQueue,
            // CheckingReplenishmentPolicy and ConsumingStock, and only then E.
            return Manager.GetString("Trace_InventoryData_EvaluatingBalkAtBackorderCondition", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryDataEvaluatingBalkAtBackorderProbability() {
            return Manager.GetString("Trace_InventoryData_EvaluatingBalkAtBackorderProbability", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryDataOutOfStock() {
            // Resolves Trace_InventoryData_OutOfStock. Its position between the two Evaluating
            // keys and ProducingStock follows from E, then O, then P at the start of the event
            // segment.
            return Manager.GetString("Trace_InventoryData_OutOfStock", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryDataProducingStock() {
            return Manager.GetString("Trace_InventoryData_ProducingStock", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryDataReplenishmentPolicyCheckResult() {
            // Compare InventoryDataCheckingReplenishmentPolicy above. Both mention the
            // replenishment policy but have different keys, and CheckingReplenishmentPolicy sorts
            // earlier because its event segment begins with C rather than R.
            return Manager.GetString("Trace_InventoryData_ReplenishmentPolicyCheckResult", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryDataSchedulingProduceStock() {
            // Resolves Trace_InventoryData_SchedulingProduceStock. Its event segment starts with
            // S, so it follows ReplenishmentPolicyCheckResult and precedes
            // SelectingAllocationQueueItem, where the second letters compare c against e.
            return Manager.GetString("Trace_InventoryData_SchedulingProduceStock", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryDataSelectingAllocationQueueItem() {
            // Final InventoryData key. InventoryStockReservation follows because, once the common
            // stem Inventory is set aside, D compares before S.
            return Manager.GetString("Trace_InventoryData_SelectingAllocationQueueItem", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryStockReservationCancellingStockReservation() {
            // Cancelling, Completing and Creating share the group InventoryStockReservation. Their
            // event segments sort by second letter: a, then o, then r.
            return Manager.GetString("Trace_InventoryStockReservation_CancellingStockReservation", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryStockReservationCompletingStockReservation() {
            // Resolves Trace_InventoryStockReservation_CompletingStockReservation. Only the event
            // segment differs from the keys on either side, so a slip in the shared group segment
            // would make this call ask for a different key.
            return Manager.GetString("Trace_InventoryStockReservation_CompletingStockReservation", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string InventoryStockReservationCreatingStockReservation() {
            // Last of the three InventoryStockReservation keys. Note the singular StockReservation
            // in this group, unlike the plural CancellingStockReservations under InventoryData.
            return Manager.GetString("Trace_InventoryStockReservation_CreatingStockReservation", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string LinkCannotMoveMovementSetToZero() {
            // A three-segment key: Trace_Link_CannotMove_MovementSetToZero. The method name drops
            // both inner underscores, so the key cannot be rebuilt from the name alone; copy the
            // literal exactly when adding a similar accessor.
            return Manager.GetString("Trace_Link_CannotMove_MovementSetToZero", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string LinkMovementConstrained() {
            // Resolves Trace_Link_MovementConstrained, a two-segment key. It sorts after
            // CannotMove_MovementSetToZero because C precedes M.
            return Manager.GetString("Trace_Link_MovementConstrained", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string MonitorElementDetectedCrossingStateChange() {
            // MonitorElement has three keys. DetectedCrossingStateChange and
            // DetectedDiscreteStateChange share the Detected stem and the StateChange ending, and
            // differ only in Crossing versus Discrete.
            return Manager.GetString("Trace_MonitorElement_DetectedCrossingStateChange", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string MonitorElementDetectedDiscreteStateChange() {
            // Resolves Trace_MonitorElement_DetectedDiscreteStateChange. It follows the Crossing
            // key because, after the shared Detected stem, c precedes d.
            return Manager.GetString("Trace_MonitorElement_DetectedDiscreteStateChange", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string MonitorElementFiringEvent() {
            // Resolves Trace_MonitorElement_FiringEvent. F follows D, so this key closes the
            // MonitorElement group.
            return Manager.GetString("Trace_MonitorElement_FiringEvent", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string MoveStepRequestingMovementOfResources() {
            // MoveStep is a single-key group. Its key,
            // Trace_MoveStep_RequestingMovementOfResources, sorts after MonitorElement because the
            // third letters compare n against v.
            return Manager.GetString("Trace_MoveStep_RequestingMovementOfResources", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NeuralNetworkAddingTrainingDataRecord() {
            // Start of the NeuralNetwork group's six keys. AddingTrainingDataRecord comes first
            // because A precedes every other event initial in the group.
            return Manager.GetString("Trace_NeuralNetwork_AddingTrainingDataRecord", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NeuralNetworkRunning() {
            // Running precedes RunResult because, ignoring case, the fourth letters of the event
            // segment compare n against r. An ordering that is case-sensitive, or that uses the
            // method names alone, need not agree.
            return Manager.GetString("Trace_NeuralNetwork_Running", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NeuralNetworkRunResult() {
            // Resolves Trace_NeuralNetwork_RunResult. Only the event segment sets it apart from
            // the Running key above.
            return Manager.GetString("Trace_NeuralNetwork_RunResult", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NeuralNetworkSavingActual() {
            // SavingActual and SavingInputs share the Saving stem; after it, A precedes I.
            return Manager.GetString("Trace_NeuralNetwork_SavingActual", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NeuralNetworkSavingInputs() {
            // Resolves Trace_NeuralNetwork_SavingInputs. It is independent of the SavingActual
            // entry even though both keys have the same shape.
            return Manager.GetString("Trace_NeuralNetwork_SavingInputs", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NeuralNetworkUntrainedResult() {
            // Last NeuralNetwork key, Trace_NeuralNetwork_UntrainedResult. U follows every other
            // event initial in the group.
            return Manager.GetString("Trace_NeuralNetwork_UntrainedResult", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyConstraintStepLoggingConstraintEnd() {
            // LoggingConstraintEnd precedes LoggingConstraintStart because, after the shared stem,
            // E comes before S.
            return Manager.GetString("Trace_NotifyConstraintStep_LoggingConstraintEnd", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyConstraintStepLoggingConstraintStart() {
            // Resolves Trace_NotifyConstraintStep_LoggingConstraintStart. It pairs with the End
            // key above, but each has its own entry.
            return Manager.GetString("Trace_NotifyConstraintStep_LoggingConstraintStart", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectReleasedResourceCapacity() {
            // Object is a two-key group: ReleasedResourceCapacity, then SeizedResourceCapacity,
            // ordered R before S.
            return Manager.GetString("Trace_Object_ReleasedResourceCapacity", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectSeizedResourceCapacity() {
            // Resolves Trace_Object_SeizedResourceCapacity. Its capacity wording is separate from
            // every entry under the Resource groups further down.
            return Manager.GetString("Trace_Object_SeizedResourceCapacity", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ParkStepParkFailedUnableToDetermineNodeLocation() {
            // Its reason segment, UnableToDetermineNodeLocation, also appears under
            // PickupStep_PickupFailed, read by
            // PickupStepPickupFailedUnableToDetermineNodeLocation. The keys differ in group and
            // middle segment, so the two texts are separate entries.
            return Manager.GetString("Trace_ParkStep_ParkFailed_UnableToDetermineNodeLocation", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PathPlannerCheckingPlanPathCondition() {
            // PathPlanner has five keys. CheckingPlanPathCondition sorts before CheckingRequest
            // because, after Checking, P precedes R.
            return Manager.GetString("Trace_PathPlanner_CheckingPlanPathCondition", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PathPlannerCheckingRequest() {
            // When one key is a prefix of another, the shorter one comes first, which is why
            // CheckingRequest sits directly above CheckingRequestQueue.
            return Manager.GetString("Trace_PathPlanner_CheckingRequest", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PathPlannerCheckingRequestQueue() {
            // Resolves Trace_PathPlanner_CheckingRequestQueue. This key and the one above differ
            // by the trailing Queue alone, so dropping it would make this call read the other
            // entry.
            return Manager.GetString("Trace_PathPlanner_CheckingRequestQueue", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PathPlannerIneligibleDestinationNode() {
            return Manager.GetString("Trace_PathPlanner_IneligibleDestinationNode", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PathPlannerPlanPathConditionNotSatisfied() {
            // Compare the first PathPlanner key, CheckingPlanPathCondition. Both involve the
            // plan-path condition but have different keys and separate texts.
            return Manager.GetString("Trace_PathPlanner_PlanPathConditionNotSatisfied", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PickupStepDelayingForLoadTime() {
            // PickupStep holds eleven keys. DelayingForLoadTime comes first because D precedes the
            // event initials I, P and S.
            return Manager.GetString("Trace_PickupStep_DelayingForLoadTime", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PickupStepIneligibleRidePickupRequestNoTravelPathToDropoffLocation() {
            // IneligibleRidePickupRequest is a middle segment shared by five keys, each naming a
            // different reason after the second underscore. Here the reason is
            // NoTravelPathToDropoffLocation, giving
            // Trace_PickupStep_IneligibleRidePickupRequest_NoTravelPathToDropoffLocation.
            return Manager.GetString("Trace_PickupStep_IneligibleRidePickupRequest_NoTravelPathToDropoffLocation", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PickupStepIneligibleRidePickupRequestOnEvaluatingRideFalse() {
            // Resolves the OnEvaluatingRideFalse reason. It follows NoTravelPath because N
            // precedes O.
            return Manager.GetString("Trace_PickupStep_IneligibleRidePickupRequest_OnEvaluatingRideFalse", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PickupStepIneligibleRidePickupRequestOnEvaluatingRiderAtPickupFalse() {
            // OnEvaluatingRideFalse precedes OnEvaluatingRiderAtPickupFalse because, ignoring
            // case, the letter after Ride compares f against r.
            return Manager.GetString("Trace_PickupStep_IneligibleRidePickupRequest_OnEvaluatingRiderAtPickupFalse", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PickupStepIneligibleRidePickupRequestRideSelectionConditionFalse() {
            // Resolves Trace_PickupStep_IneligibleRidePickupRequest_RideSelectionConditionFalse.
            // It sorts after both OnEvaluating reasons since R follows O.
            return Manager.GetString("Trace_PickupStep_IneligibleRidePickupRequest_RideSelectionConditionFalse", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PickupStepIneligibleRidePickupRequestTransporterIsReservedResource() {
            // Last of the five Ineligible reasons, TransporterIsReservedResource. PlanVisitStep
            // has a reason with the same name under its own key, read by
            // PlanVisitStepIneligibleRidePickupRequestTransporterIsReservedResource.
            return Manager.GetString("Trace_PickupStep_IneligibleRidePickupRequest_TransporterIsReservedResource", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PickupStepPickingUpRider() {
            // PickingUpRider comes before the PickupFailed keys because the fifth letters of the
            // event segment compare i against u.
            return Manager.GetString("Trace_PickupStep_PickingUpRider", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PickupStepPickupFailedAlreadyLoadedToRideCapacity() {
            // The first of three PickupFailed_ keys, each with its own third segment:
            // AlreadyLoadedToRideCapacity, NoEligiblePickupRequests and
            // UnableToDetermineNodeLocation, in A, N, U order.
            return Manager.GetString("Trace_PickupStep_PickupFailed_AlreadyLoadedToRideCapacity", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PickupStepPickupFailedNoEligiblePickupRequests() {
            // Resolves Trace_PickupStep_PickupFailed_NoEligiblePickupRequests. It shares only the
            // group and the PickupFailed segment with the keys around it.
            return Manager.GetString("Trace_PickupStep_PickupFailed_NoEligiblePickupRequests", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PickupStepPickupFailedUnableToDetermineNodeLocation() {
            // Resolves Trace_PickupStep_PickupFailed_UnableToDetermineNodeLocation. ParkStep has a
            // similar reason under its own key.
            return Manager.GetString("Trace_PickupStep_PickupFailed_UnableToDetermineNodeLocation", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PickupStepSearchingRidePickupQueue() {
            // Last PickupStep key, SearchingRidePickupQueue. S follows every other event initial
            // in the group.
            return Manager.GetString("Trace_PickupStep_SearchingRidePickupQueue", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlannedPathReservingLink() {
            // PlannedPath sorts before PlanPathRequest because, ignoring case, the fifth letters
            // compare n in Plann against p in PlanP. A case-sensitive ordinal sort would put
            // PlanPathRequest first, since P is 80 and n is 110.
            return Manager.GetString("Trace_PlannedPath_ReservingLink", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlannedPathUnreservingLink() {
            // Resolves Trace_PlannedPath_UnreservingLink, the partner of ReservingLink above. Each
            // has its own entry.
            return Manager.GetString("Trace_PlannedPath_UnreservingLink", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanPathRequestCheckingLinkAvailability() {
            // PlanPathRequest has nine keys. The two Checking keys come first, ordered Link before
            // Path.
            return Manager.GetString("Trace_PlanPathRequest_CheckingLinkAvailability", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanPathRequestCheckingPathAvailability() {
            // Resolves Trace_PlanPathRequest_CheckingPathAvailability. It has its own entry even
            // though the PathAvailabilityCheckFailed keys below share its subject.
            return Manager.GetString("Trace_PlanPathRequest_CheckingPathAvailability", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanPathRequestCompleted() {
            // Completed precedes Failed: C before F in the event segment.
            return Manager.GetString("Trace_PlanPathRequest_Completed", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanPathRequestFailed() {
            // Resolves Trace_PlanPathRequest_Failed, a short two-segment key. The more specific
            // failure reasons have their own three-segment keys below.
            return Manager.GetString("Trace_PlanPathRequest_Failed", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanPathRequestLinkAvailabilityCheckFailedInsufficientTravelerCapacityAvailable() {
            // The key literal is followed by + "", an empty string. Both operands are constants,
            // so C# joins them at compile time, and the call receives exactly
            // Trace_PlanPathRequest_LinkAvailabilityCheckFailed_InsufficientTravelerCapacityAvailable
            // with nothing added.
            return Manager.GetString("Trace_PlanPathRequest_LinkAvailabilityCheckFailed_InsufficientTravelerCapacityAvailable" +
                    "", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanPathRequestLinkAvailabilityCheckFailedOncomingTraffic() {
            return Manager.GetString("Trace_PlanPathRequest_LinkAvailabilityCheckFailed_OncomingTraffic", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanPathRequestNew() {
            // Resolves Trace_PlanPathRequest_New. N places it after the LinkAvailability key and
            // before the PathAvailability keys, following L, N, P.
            return Manager.GetString("Trace_PlanPathRequest_New", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanPathRequestPathAvailabilityCheckFailedBlockingLink() {
            // BlockingLink and NetworkPathNotFound share the PathAvailabilityCheckFailed segment;
            // after it, B precedes N.
            return Manager.GetString("Trace_PlanPathRequest_PathAvailabilityCheckFailed_BlockingLink", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanPathRequestPathAvailabilityCheckFailedNetworkPathNotFound() {
            // Resolves Trace_PlanPathRequest_PathAvailabilityCheckFailed_NetworkPathNotFound, the
            // last PlanPathRequest key.
            return Manager.GetString("Trace_PlanPathRequest_PathAvailabilityCheckFailed_NetworkPathNotFound", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanVisitStepFailedToPlanVisit() {
            // PlanVisitStep starts with FailedToPlanVisit; F precedes I, the initial of the
            // Ineligible keys that follow.
            return Manager.GetString("Trace_PlanVisitStep_FailedToPlanVisit", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanVisitStepIneligibleRidePickupRequestNoTravelPathToDropoffLocation() {
            // PlanVisitStep repeats the IneligibleRidePickupRequest segment used by PickupStep,
            // but under its own group.
            // Trace_PlanVisitStep_IneligibleRidePickupRequest_NoTravelPathToDropoffLocation and
            // the PickupStep key with the same reason are separate entries.
            return Manager.GetString("Trace_PlanVisitStep_IneligibleRidePickupRequest_NoTravelPathToDropoffLocation", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanVisitStepIneligibleRidePickupRequestNoTravelPathToPickupLocation() {
            // NoTravelPathToPickupLocation follows NoTravelPathToDropoffLocation because, after
            // NoTravelPathTo, D precedes P.
            return Manager.GetString("Trace_PlanVisitStep_IneligibleRidePickupRequest_NoTravelPathToPickupLocation", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanVisitStepIneligibleRidePickupRequestOnEvaluatingRideFalse() {
            // Resolves the OnEvaluatingRideFalse reason for PlanVisitStep. It precedes
            // OnEvaluatingRiderReservationFalse because the letter after Ride compares f against
            // r.
            return Manager.GetString("Trace_PlanVisitStep_IneligibleRidePickupRequest_OnEvaluatingRideFalse", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanVisitStepIneligibleRidePickupRequestOnEvaluatingRiderReservationFalse() {
            // Its reason, OnEvaluatingRiderReservationFalse, differs from the PickupStep reason
            // OnEvaluatingRiderAtPickupFalse. The two groups do not share every reason name.
            return Manager.GetString("Trace_PlanVisitStep_IneligibleRidePickupRequest_OnEvaluatingRiderReservationFalse", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanVisitStepIneligibleRidePickupRequestRideSelectionConditionFalse() {
            // Resolves
            // Trace_PlanVisitStep_IneligibleRidePickupRequest_RideSelectionConditionFalse.
            return Manager.GetString("Trace_PlanVisitStep_IneligibleRidePickupRequest_RideSelectionConditionFalse", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanVisitStepIneligibleRidePickupRequestTransporterIsReservedResource() {
            // Resolves the TransporterIsReservedResource reason, the last of the PlanVisitStep
            // Ineligible keys.
            return Manager.GetString("Trace_PlanVisitStep_IneligibleRidePickupRequest_TransporterIsReservedResource", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string PlanVisitStepSearchingGlobalVisitRequestQueue() {
            // Last PlanVisitStep key, SearchingGlobalVisitRequestQueue. S follows the other event
            // initials F and I.
            return Manager.GetString("Trace_PlanVisitStep_SearchingGlobalVisitRequestQueue", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessIgnoringAttemptToExecuteDisabledProcess() {
            // The two Process keys differ only after IgnoringAttemptTo, Execute versus Schedule; E
            // precedes S.
            return Manager.GetString("Trace_Process_IgnoringAttemptToExecuteDisabledProcess", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProcessIgnoringAttemptToScheduleExecutionOfDisabledProcess() {
            // Resolves Trace_Process_IgnoringAttemptToScheduleExecutionOfDisabledProcess. It
            // shares the DisabledProcess ending with the key above, but has its own entry.
            return Manager.GetString("Trace_Process_IgnoringAttemptToScheduleExecutionOfDisabledProcess", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProduceStepQuantityIsNotPositiveNumber() {
            // Resolves Trace_ProduceStep_QuantityIsNotPositiveNumber.
            // ReserveStepQuantityIsNotPositiveNumber reads a key with the same event name under
            // ReserveStep, so changing one text leaves the other alone.
            return Manager.GetString("Trace_ProduceStep_QuantityIsNotPositiveNumber", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectedStockAllocationCheckingStockAvailability() {
            // ProjectedStockAllocation follows ProduceStep because the fourth letters compare d
            // against j. Its first two keys are Checking and FinishedChecking StockAvailability.
            return Manager.GetString("Trace_ProjectedStockAllocation_CheckingStockAvailability", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectedStockAllocationFinishedCheckingStockAvailability() {
            // Resolves Trace_ProjectedStockAllocation_FinishedCheckingStockAvailability. It pairs
            // with CheckingStockAvailability above through separate entries.
            return Manager.GetString("Trace_ProjectedStockAllocation_FinishedCheckingStockAvailability", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectedStockAllocationPartialAllocationConditionNotSatisfied() {
            // Resolves the PartialAllocationConditionNotSatisfied key. P places it after the C and
            // F keys and before the two Value keys.
            return Manager.GetString("Trace_ProjectedStockAllocation_PartialAllocationConditionNotSatisfied", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectedStockAllocationValueAdjusted() {
            // ValueAdjusted precedes ValueCalculated because, after Value, A comes before C.
            return Manager.GetString("Trace_ProjectedStockAllocation_ValueAdjusted", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ProjectedStockAllocationValueCalculated() {
            // Last ProjectedStockAllocation key, Trace_ProjectedStockAllocation_ValueCalculated.
            return Manager.GetString("Trace_ProjectedStockAllocation_ValueCalculated", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorCannotCreateOutputFlowReceiverForAReason() {
            // The Regulator_ group has eight keys. CannotCreateOutputFlowReceiverForAReason comes
            // first because its event segment begins with Ca, ahead of Cr in
            // CreatingNewInboundFlow.
            return Manager.GetString("Trace_Regulator_CannotCreateOutputFlowReceiverForAReason", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorCreatingNewInboundFlow() {
            // Resolves Trace_Regulator_CreatingNewInboundFlow. It sorts before FinishingTransfer
            // because C precedes F.
            return Manager.GetString("Trace_Regulator_CreatingNewInboundFlow", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorFinishingTransfer() {
            // Resolves Trace_Regulator_FinishingTransfer. The FinishAllOutboundFlows key below is
            // a different, three-segment key.
            return Manager.GetString("Trace_Regulator_FinishingTransfer", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorSelectingNextTransfer() {
            // SelectingNextTransfer is a prefix of the four keys that follow, each adding a third
            // segment after another underscore. Being the shortest, it sorts first.
            return Manager.GetString("Trace_Regulator_SelectingNextTransfer", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorSelectingNextTransferAlreadyHasInboundFlow() {
            // Resolves the AlreadyHasInboundFlow variant. A is the lowest initial among the four
            // third segments.
            return Manager.GetString("Trace_Regulator_SelectingNextTransfer_AlreadyHasInboundFlow", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorSelectingNextTransferFinishAllOutboundFlows() {
            // Resolves Trace_Regulator_SelectingNextTransfer_FinishAllOutboundFlows. It follows
            // AlreadyHasInboundFlow because A precedes F.
            return Manager.GetString("Trace_Regulator_SelectingNextTransfer_FinishAllOutboundFlows", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorSelectingNextTransferNeedsInboundFlow() {
            // Resolves the NeedsInboundFlow variant. N places it between FinishAllOutboundFlows
            // and ShuttingDown.
            return Manager.GetString("Trace_Regulator_SelectingNextTransfer_NeedsInboundFlow", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorSelectingNextTransferShuttingDownFlowAndSelectingNextTransfer() {
            // Last Regulator_ key. Its third segment, ShuttingDownFlowAndSelectingNextTransfer,
            // repeats words from the middle segment, but the full key is still unique.
            return Manager.GetString("Trace_Regulator_SelectingNextTransfer_ShuttingDownFlowAndSelectingNextTransfer", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorFlowEntityLocationUnknown() {
            // A three-segment key, Trace_RegulatorFlow_EntityLocation_Unknown. RegulatorFlow sorts
            // after every Regulator_ key because the underscore is placed before letters.
            return Manager.GetString("Trace_RegulatorFlow_EntityLocation_Unknown", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorFlowOldValueUnspecified() {
            // Resolves Trace_RegulatorFlow_OldValue_Unspecified. E precedes O, so it follows
            // EntityLocation_Unknown.
            return Manager.GetString("Trace_RegulatorFlow_OldValue_Unspecified", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorFlowInboundConstrainVolume() {
            // This key is Trace_RegulatorFlowInbound_ConstrainVolume, with no underscore between
            // Flow and Inbound. Building it as Trace_RegulatorFlow_Inbound_ConstrainVolume from
            // the method name would ask for a different key.
            return Manager.GetString("Trace_RegulatorFlowInbound_ConstrainVolume", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorFlowInboundConstrainWeight() {
            // Inbound has four keys: Constrain and Starve, each for Volume and Weight. Volume
            // precedes Weight within each pair.
            return Manager.GetString("Trace_RegulatorFlowInbound_ConstrainWeight", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorFlowInboundStarveVolume() {
            // Resolves Trace_RegulatorFlowInbound_StarveVolume. Starve follows Constrain because S
            // comes after C.
            return Manager.GetString("Trace_RegulatorFlowInbound_StarveVolume", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorFlowInboundStarveWeight() {
            return Manager.GetString("Trace_RegulatorFlowInbound_StarveWeight", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorFlowOutboundConstrainVolume() {
            // Outbound mirrors Inbound with four keys of the same shape, giving eight
            // RegulatorFlowInbound and RegulatorFlowOutbound accessors in all. Every one reads a
            // separate entry.
            return Manager.GetString("Trace_RegulatorFlowOutbound_ConstrainVolume", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorFlowOutboundConstrainWeight() {
            // Resolves Trace_RegulatorFlowOutbound_ConstrainWeight. It pairs with ConstrainVolume
            // above.
            return Manager.GetString("Trace_RegulatorFlowOutbound_ConstrainWeight", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorFlowOutboundStarveVolume() {
            // Resolves Trace_RegulatorFlowOutbound_StarveVolume. It matches the Inbound key of the
            // same name in all but the direction segment.
            return Manager.GetString("Trace_RegulatorFlowOutbound_StarveVolume", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RegulatorFlowOutboundStarveWeight() {
            // Last Regulator key, Trace_RegulatorFlowOutbound_StarveWeight.
            return Manager.GetString("Trace_RegulatorFlowOutbound_StarveWeight", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ReleaseBatchEarlyTriggerActivated() {
            // Activated precedes Deactivated because A comes before D. Both keys carry the group
            // ReleaseBatchEarlyTrigger.
            return Manager.GetString("Trace_ReleaseBatchEarlyTrigger_Activated", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ReleaseBatchEarlyTriggerDeactivated() {
            // Resolves Trace_ReleaseBatchEarlyTrigger_Deactivated. ReleaseStep follows because,
            // after Release, B precedes S.
            return Manager.GetString("Trace_ReleaseBatchEarlyTrigger_Deactivated", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ReleaseStepAttemptingToReleaseResources() {
            // ReleaseStep has one key here, AttemptingToReleaseResources.
            return Manager.GetString("Trace_ReleaseStep_AttemptingToReleaseResources", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RemoveRowsStepRemovedActiveRow() {
            // RemovedActiveRow precedes RemovedRows because, after Removed, A comes before R.
            return Manager.GetString("Trace_RemoveRowsStep_RemovedActiveRow", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RemoveRowsStepRemovedRows() {
            // Resolves Trace_RemoveRowsStep_RemovedRows. RemoveStep follows because the seventh
            // letters compare r against s.
            return Manager.GetString("Trace_RemoveRowsStep_RemovedRows", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RemoveStepObjectNotFoundInQueue() {
            // RemoveStep has four keys. ObjectNotFoundInQueue is first because O precedes R and S.
            return Manager.GetString("Trace_RemoveStep_ObjectNotFoundInQueue", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RemoveStepRemovingObjectAtRankIndexFromQueue() {
            // RemovingObjectAtRankIndexFromQueue precedes RemovingObjectFromQueue because, after
            // RemovingObject, A comes before F.
            return Manager.GetString("Trace_RemoveStep_RemovingObjectAtRankIndexFromQueue", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RemoveStepRemovingObjectFromQueue() {
            // Resolves Trace_RemoveStep_RemovingObjectFromQueue. The rank-index variant above is a
            // separate entry.
            return Manager.GetString("Trace_RemoveStep_RemovingObjectFromQueue", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RemoveStepSchedulingExecutionOfNewToken() {
            // Last RemoveStep key, SchedulingExecutionOfNewToken.
            return Manager.GetString("Trace_RemoveStep_SchedulingExecutionOfNewToken", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RemoveStorageLocationsStepChildStorageAreaNotFound() {
            // RemoveStorageLocationsStep follows RemoveStep because, after RemoveSt, o comes after
            // e. Its four keys pair a not-found and a removing message for both Area and Bin.
            return Manager.GetString("Trace_RemoveStorageLocationsStep_ChildStorageAreaNotFound", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RemoveStorageLocationsStepChildStorageBinNotFound() {
            // Resolves Trace_RemoveStorageLocationsStep_ChildStorageBinNotFound. It follows the
            // Area variant because A precedes B.
            return Manager.GetString("Trace_RemoveStorageLocationsStep_ChildStorageBinNotFound", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RemoveStorageLocationsStepRemovingChildStorageArea() {
            // Resolves the RemovingChildStorageArea key. R follows C, so the Removing pair comes
            // after both NotFound keys.
            return Manager.GetString("Trace_RemoveStorageLocationsStep_RemovingChildStorageArea", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RemoveStorageLocationsStepRemovingChildStorageBin() {
            // Resolves Trace_RemoveStorageLocationsStep_RemovingChildStorageBin, the last key in
            // its group.
            return Manager.GetString("Trace_RemoveStorageLocationsStep_RemovingChildStorageBin", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ReserveStepNumberCapacityUnitsIsNotPositiveNumber() {
            // NumberCapacityUnitsIsNotPositiveNumber precedes QuantityIsNotPositiveNumber because
            // N comes before Q.
            return Manager.GetString("Trace_ReserveStep_NumberCapacityUnitsIsNotPositiveNumber", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ReserveStepQuantityIsNotPositiveNumber() {
            // This event name matches the ProduceStep key, but the ReserveStep group segment makes
            // it a separate entry.
            return Manager.GetString("Trace_ReserveStep_QuantityIsNotPositiveNumber", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceCancellingResourceReservation() {
            // The Resource_ group has seven keys. It sorts before ResourceAutoState because the
            // underscore is placed ahead of letters.
            return Manager.GetString("Trace_Resource_CancellingResourceReservation", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceCheckingAllocationQueue() {
            // Resolves Trace_Resource_CheckingAllocationQueue.
            // InventoryDataCheckingAllocationQueue has an entry with the same event name under a
            // different group.
            return Manager.GetString("Trace_Resource_CheckingAllocationQueue", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceIsFullyAllocatedOrOffShift() {
            return Manager.GetString("Trace_Resource_IsFullyAllocatedOrOffShift", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceOnEvaluatingSeizeRequestProcessWillAlwaysReturnFalse() {
            // Resolves the Resource_ key OnEvaluatingSeizeRequestProcessWillAlwaysReturnFalse. The
            // accessor only returns the text; it does not evaluate anything itself.
            return Manager.GetString("Trace_Resource_OnEvaluatingSeizeRequestProcessWillAlwaysReturnFalse", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceReservingResource() {
            // Resolves Trace_Resource_ReservingResource. Its event segment begins with R, so it
            // follows OnEvaluating.
            return Manager.GetString("Trace_Resource_ReservingResource", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSelectingAllocationQueueItem() {
            // Resolves Trace_Resource_SelectingAllocationQueueItem. InventoryData has a key with
            // the same event name.
            return Manager.GetString("Trace_Resource_SelectingAllocationQueueItem", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceUnableToContinueCheckingAllocationQueue() {
            // Last Resource_ key, UnableToContinueCheckingAllocationQueue.
            return Manager.GetString("Trace_Resource_UnableToContinueCheckingAllocationQueue", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceAutoStateStateChanged() {
            // Resolves Trace_ResourceAutoState_StateChanged, a single-key group between Resource_
            // and ResourceMoveRequest.
            return Manager.GetString("Trace_ResourceAutoState_StateChanged", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceMoveRequestAcceptingRequest() {
            // ResourceMoveRequest has six keys. AcceptingRequest and CancellingRequest come first,
            // ordered A before C.
            return Manager.GetString("Trace_ResourceMoveRequest_AcceptingRequest", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceMoveRequestCancellingRequest() {
            // The event name CancellingRequest is also used under ResourceSeizeRequest and
            // RouteRequest. Each of the three has its own key and text.
            return Manager.GetString("Trace_ResourceMoveRequest_CancellingRequest", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceMoveRequestCheckingResourceAvailabilityFollowableTravelPathNotFound() {
            // A three-segment key under the CheckingResourceAvailability segment, ending
            // FollowableTravelPathNotFound.
            return Manager.GetString("Trace_ResourceMoveRequest_CheckingResourceAvailability_FollowableTravelPathNotFound", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceMoveRequestCheckingResourceAvailabilityOnEvaluatingMoveRequestProcessReturnedFalse() {
            // The literal is split in the middle of ReturnedFalse. C# joins the two constant
            // pieces at compile time, so the key is
            // Trace_ResourceMoveRequest_CheckingResourceAvailability_OnEvaluatingMoveRequestProcessReturnedFalse.
            return Manager.GetString("Trace_ResourceMoveRequest_CheckingResourceAvailability_OnEvaluatingMoveRequestProcessRe" +
                    "turnedFalse", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceMoveRequestCompletedRequest() {
            // Resolves Trace_ResourceMoveRequest_CompletedRequest. After Co, m precedes nothing
            // shorter, and CompletedRequest sorts after every Checking key.
            return Manager.GetString("Trace_ResourceMoveRequest_CompletedRequest", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceMoveRequestWaitingForResourceToAcceptRequest() {
            // Last ResourceMoveRequest key, WaitingForResourceToAcceptRequest.
            return Manager.GetString("Trace_ResourceMoveRequest_WaitingForResourceToAcceptRequest", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceRequirementEmptyResourceList() {
            // ResourceRequirement has three keys: EmptyResourceList, then the two NonPositive keys
            // ordered Number before Units.
            return Manager.GetString("Trace_ResourceRequirement_EmptyResourceList", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceRequirementNonPositiveNumberOfResources() {
            // ResourceSeizeRequest has a NonPositiveNumberOfResources reason of its own, under
            // CheckingResourceAvailability. That is a separate key from this one.
            return Manager.GetString("Trace_ResourceRequirement_NonPositiveNumberOfResources", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceRequirementNonPositiveUnitsPerResource() {
            // Resolves Trace_ResourceRequirement_NonPositiveUnitsPerResource. It has the same
            // wording as the ResourceSeizeRequest reason but its own entry.
            return Manager.GetString("Trace_ResourceRequirement_NonPositiveUnitsPerResource", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCancellingRequest() {
            // ResourceSeizeRequest is the largest group here, with twenty-three keys.
            // CancellingRequest comes first.
            return Manager.GetString("Trace_ResourceSeizeRequest_CancellingRequest", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingRemainingNumberResourcesRequired() {
            // CheckingRemaining precedes CheckingReservations and CheckingResource because, after
            // CheckingRe, m comes before s.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingRemainingNumberResourcesRequired", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingReservationsToSatisfySeizeConstraintLogic() {
            // Resolves the CheckingReservationsToSatisfySeizeConstraintLogic key. After
            // CheckingRes, e precedes o, so it comes before CheckingResource.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingReservationsToSatisfySeizeConstraintLogic", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingResourceAvailability() {
            // CheckingResourceAvailability is a prefix of the nine three-segment keys that follow.
            // Being the shortest, it sorts first.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingResourceAvailability", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingResourceAvailabilityCheckingSeizeConstraintLogic() {
            // This key puts CheckingSeizeConstraintLogic under CheckingResourceAvailability_. A
            // separate two-segment key, Trace_ResourceSeizeRequest_CheckingSeizeConstraintLogic,
            // is read by ResourceSeizeRequestCheckingSeizeConstraintLogic; the two texts are
            // independent.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingResourceAvailability_CheckingSeizeConstraintLogic", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingResourceAvailabilityExecutingOnEvaluatingSeizeRequestProcess() {
            // The key is split across two literals, joined at compile time into the single key
            // ending ExecutingOnEvaluatingSeizeRequestProcess.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingResourceAvailability_ExecutingOnEvaluatingSeizeReque" +
                    "stProcess", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingResourceAvailabilityInsufficientCapacityAvailable() {
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingResourceAvailability_InsufficientCapacityAvailable", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingResourceAvailabilityNonPositiveNumberOfResources() {
            // Resolves the NonPositiveNumberOfResources reason under CheckingResourceAvailability.
            // It is separate from the ResourceRequirement key with the same ending.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingResourceAvailability_NonPositiveNumberOfResources", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingResourceAvailabilityNonPositiveUnitsPerResource() {
            // Resolves the NonPositiveUnitsPerResource reason. After NonPositive, N precedes U.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingResourceAvailability_NonPositiveUnitsPerResource", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingResourceAvailabilityOnEvaluatingSeizeRequestProcessReturnedFalse() {
            // The split literal joins at compile time into a key ending
            // OnEvaluatingSeizeRequestProcessReturnedFalse. The split falls between R and
            // eturnedFalse.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingResourceAvailability_OnEvaluatingSeizeRequestProcessR" +
                    "eturnedFalse", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingResourceAvailabilityResourceSelectionConditionReturnedFalse() {
            // The joined key ends ResourceSelectionConditionReturnedFalse. R sorts it after the
            // OnEvaluating reason.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingResourceAvailability_ResourceSelectionConditionRetur" +
                    "nedFalse", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingResourceAvailabilitySeizeConstraintLogicIsNotSatisfied() {
            // The joined key ends SeizeConstraintLogicIsNotSatisfied. A two-segment key with the
            // same ending, read by ResourceSeizeRequestSeizeConstraintLogicIsNotSatisfied, is a
            // different entry.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingResourceAvailability_SeizeConstraintLogicIsNotSatisf" +
                    "ied", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingResourceAvailabilityStipulatedResourceAllocationDependencyPreventingSeize() {
            // The two Stipulated keys differ at AllocationDependency versus ListRequirement; A
            // precedes L.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingResourceAvailability_StipulatedResourceAllocationDep" +
                    "endencyPreventingSeize", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingResourceAvailabilityStipulatedResourceListRequirementPreventingSeize() {
            // The joined key ends StipulatedResourceListRequirementPreventingSeize, the last
            // CheckingResourceAvailability reason.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingResourceAvailability_StipulatedResourceListRequirem" +
                    "entPreventingSeize", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingResourcesAvailability() {
            // The plural Resources separates this key from
            // Trace_ResourceSeizeRequest_CheckingResourceAvailability. Dropping one s would make
            // this call read that other entry.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingResourcesAvailability", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingResourcesAvailabilityToSatisfyMustSimultaneouslySeizeRequirement() {
            // The joined key ends
            // CheckingResourcesAvailabilityToSatisfyMustSimultaneouslySeizeRequirement. As a
            // longer key with the CheckingResourcesAvailability prefix, it sorts after that key.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingResourcesAvailabilityToSatisfyMustSimultaneouslySeiz" +
                    "eRequirement", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCheckingSeizeConstraintLogic() {
            // Two-segment CheckingSeizeConstraintLogic, separate from the
            // CheckingResourceAvailability_ variant. S follows Resources after CheckingRe.
            return Manager.GetString("Trace_ResourceSeizeRequest_CheckingSeizeConstraintLogic", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestCompletedSeizeOfResources() {
            // Resolves Trace_ResourceSeizeRequest_CompletedSeizeOfResources.
            return Manager.GetString("Trace_ResourceSeizeRequest_CompletedSeizeOfResources", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestFinishedCheckingResourceAvailability() {
            // The two Finished keys differ by the s in Resource versus Resources, in the same way
            // as their Checking counterparts.
            return Manager.GetString("Trace_ResourceSeizeRequest_FinishedCheckingResourceAvailability", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestFinishedCheckingResourcesAvailability() {
            // Resolves the plural FinishedCheckingResourcesAvailability key.
            return Manager.GetString("Trace_ResourceSeizeRequest_FinishedCheckingResourcesAvailability", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestSeizeConstraintLogicIsNotSatisfied() {
            // Resolves the two-segment SeizeConstraintLogicIsNotSatisfied key.
            return Manager.GetString("Trace_ResourceSeizeRequest_SeizeConstraintLogicIsNotSatisfied", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestUnableToSatisfyMustSimultaneouslySeizeRequirement() {
            // Resolves the UnableToSatisfyMustSimultaneouslySeizeRequirement key. U sorts it
            // before WaitingToSeizeResources.
            return Manager.GetString("Trace_ResourceSeizeRequest_UnableToSatisfyMustSimultaneouslySeizeRequirement", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResourceSeizeRequestWaitingToSeizeResources() {
            // Last ResourceSeizeRequest key, WaitingToSeizeResources.
            return Manager.GetString("Trace_ResourceSeizeRequest_WaitingToSeizeResources", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RestartRunStepRestartingRun() {
            // RestartingRun is a prefix of RestartingRun_InteractiveMode, so it sorts first.
            return Manager.GetString("Trace_RestartRunStep_RestartingRun", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RestartRunStepRestartingRunInteractiveMode() {
            // Three-segment key, Trace_RestartRunStep_RestartingRun_InteractiveMode, with its own
            // text.
            return Manager.GetString("Trace_RestartRunStep_RestartingRun_InteractiveMode", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResumeStepResumedTokenInProcessCount() {
            // ResumedTokenInProcessCount precedes every Resuming key because, after Resum, e comes
            // before i.
            return Manager.GetString("Trace_ResumeStep_ResumedTokenInProcessCount", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResumeStepResumingBatchLogic() {
            // The Resuming keys follow their object names in order: BatchLogic, ObjectMovement,
            // Process, RegulatorFlow, TokenInProcess.
            return Manager.GetString("Trace_ResumeStep_ResumingBatchLogic", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResumeStepResumingObjectMovement() {
            // Resolves Trace_ResumeStep_ResumingObjectMovement.
            return Manager.GetString("Trace_ResumeStep_ResumingObjectMovement", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResumeStepResumingProcess() {
            // Resolves Trace_ResumeStep_ResumingProcess. Pr precedes Re in RegulatorFlow.
            return Manager.GetString("Trace_ResumeStep_ResumingProcess", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResumeStepResumingRegulatorFlow() {
            // Resolves Trace_ResumeStep_ResumingRegulatorFlow.
            return Manager.GetString("Trace_ResumeStep_ResumingRegulatorFlow", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ResumeStepResumingTokenInProcess() {
            // ResumingTokenInProcess and ResumedTokenInProcessCount differ in both verb form and
            // the trailing Count, so they are separate entries.
            return Manager.GetString("Trace_ResumeStep_ResumingTokenInProcess", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RidePickupRequestRideReservationAccepted() {
            // RidePickupRequest has one key, RideReservationAccepted. It sorts before RideStep
            // because P precedes S.
            return Manager.GetString("Trace_RidePickupRequest_RideReservationAccepted", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RideStepEntityInsertedIntoRidePickupQueue() {
            return Manager.GetString("Trace_RideStep_EntityInsertedIntoRidePickupQueue", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RideStepEntityPlacedInGlobalVisitRequestQueue() {
            // Resolves Trace_RideStep_EntityPlacedInGlobalVisitRequestQueue.
            return Manager.GetString("Trace_RideStep_EntityPlacedInGlobalVisitRequestQueue", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RideStepIgnoringRideRequestTransporterListIsEmpty() {
            return Manager.GetString("Trace_RideStep_IgnoringRideRequest_TransporterListIsEmpty", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string RouteRequestCancellingRequest() {
            // Last accessor in the class. Its key, Trace_RouteRequest_CancellingRequest, shares
            // the event name CancellingRequest with the ResourceMoveRequest and
            // ResourceSeizeRequest keys, but each reads its own entry.
            return Manager.GetString("Trace_RouteRequest_CancellingRequest", resourceCulture);
        }
    }
}
