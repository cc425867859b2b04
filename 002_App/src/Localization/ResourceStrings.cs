/*
 * Turns each fixed resource key into a static, parameterless method that passes the key and
 * resourceCulture to Manager.GetString and returns the result unchanged. Every key is a string
 * literal written into its method. The method name is not used at run time, so renaming a method
 * never changes which entry is read. The methods keep no state and cache nothing. Each call reads
 * resourceCulture again, so a culture change between two calls can give different text for the
 * same method. Declaration order has no effect on lookup; the methods simply follow the
 * alphabetical order of their keys.
 */
namespace Localization {
    internal partial class ResourceStrings {
        
        /// <summary>
        /// Shows the usual naming pattern: the method name is the key with its underscores removed.
        /// Error_SizeState_AssigningNegativeValue becomes ErrorSizeStateAssigningNegativeValue.
        /// That pattern is a convention only; the link between name and key is the literal below.
        /// </summary>
        public static string ErrorSizeStateAssigningNegativeValue() {
            return Manager.GetString("Error_SizeState_AssigningNegativeValue", resourceCulture);
        }
        
        /// <summary>
        /// This method and the next read two separate Error_StartActivityStep keys. Each message
        /// can therefore be reworded or translated without touching the other, even though both
        /// concern the same step.
        /// </summary>
        public static string ErrorStartActivityStepEntityHasNotEndedPreviousActivity() {
            return Manager.GetString("Error_StartActivityStep_EntityHasNotEndedPreviousActivity", resourceCulture);
        }
        
        public static string ErrorStartActivityStepEntityNotPerformingAnOperation() {
            return Manager.GetString("Error_StartActivityStep_EntityNotPerformingAnOperation", resourceCulture);
        }
        
        /// <summary>
        /// The key is a plain string, so the compiler cannot catch a mistyped or misplaced
        /// underscore here. Such a slip would compile and simply ask Manager for a different key.
        /// </summary>
        public static string ErrorStartOperationStepEntityAlreadyPerformingOperation() {
            return Manager.GetString("Error_StartOperationStep_EntityAlreadyPerformingOperation", resourceCulture);
        }
        
        /// <summary>
        /// The two StorageArea keys differ only in their last words, AreaReference and
        /// BinReference. Swapping the two literals would still compile and run, but each method
        /// would return the other's message.
        /// </summary>
        public static string ErrorStorageAreaDuplicateOrCircularStorageAreaReference() {
            return Manager.GetString("Error_StorageArea_DuplicateOrCircularStorageAreaReference", resourceCulture);
        }
        
        public static string ErrorStorageAreaDuplicateOrCircularStorageBinReference() {
            return Manager.GetString("Error_StorageArea_DuplicateOrCircularStorageBinReference", resourceCulture);
        }
        
        /// <summary>
        /// Error_String_Json, Error_String_RegEx and Error_String_Replace share one prefix. The
        /// method names keep the key casing, Json and RegEx, so the key can be found by putting the
        /// underscores back.
        /// </summary>
        public static string ErrorStringJson() {
            return Manager.GetString("Error_String_Json", resourceCulture);
        }
        
        public static string ErrorStringRegEx() {
            return Manager.GetString("Error_String_RegEx", resourceCulture);
        }
        
        public static string ErrorStringReplace() {
            return Manager.GetString("Error_String_Replace", resourceCulture);
        }
        
        public static string ErrorSuspendResumeStepObjectDoesNotHaveMovementCharacteristics() {
            return Manager.GetString("Error_SuspendResumeStep_ObjectDoesNotHaveMovementCharacteristics", resourceCulture);
        }
        
        /// <summary>
        /// The key names a system exception, but this method builds and throws nothing. Like every
        /// accessor here, it only looks up and returns the text.
        /// </summary>
        public static string ErrorSystemExceptionInvalidQueueInsertion() {
            return Manager.GetString("Error_SystemException_InvalidQueueInsertion", resourceCulture);
        }
        
        /// <summary>
        /// These four TableIndex keys split column problems from row problems. No method takes an
        /// argument, so no column or row value is passed into the lookup.
        /// </summary>
        public static string ErrorTableIndexColumnIndexOfIncorrectType() {
            return Manager.GetString("Error_TableIndex_ColumnIndexOfIncorrectType", resourceCulture);
        }
        
        public static string ErrorTableIndexColumnIndexOutOfRange() {
            return Manager.GetString("Error_TableIndex_ColumnIndexOutOfRange", resourceCulture);
        }
        
        public static string ErrorTableIndexNoPropertySpecified() {
            return Manager.GetString("Error_TableIndex_NoPropertySpecified", resourceCulture);
        }
        
        public static string ErrorTableIndexRowIndexOfIncorrectType() {
            return Manager.GetString("Error_TableIndex_RowIndexOfIncorrectType", resourceCulture);
        }
        
        /// <summary>
        /// Error_TableOrRepeatGroupFunction_UnableToFindARowIndex keeps the single-letter word A in
        /// the method name, as ...FindARowIndex, because only the underscores are removed.
        /// </summary>
        public static string ErrorTableOrRepeatGroupFunctionUnableToFindARowIndex() {
            return Manager.GetString("Error_TableOrRepeatGroupFunction_UnableToFindARowIndex", resourceCulture);
        }
        
        /// <summary>
        /// Ending comes before Starting only because E sorts before S. The two keys are read
        /// independently, so their order in the file does not matter.
        /// </summary>
        public static string ErrorTablePropertySumEndingRowOutOfRange() {
            return Manager.GetString("Error_TablePropertySum_EndingRowOutOfRange", resourceCulture);
        }
        
        public static string ErrorTablePropertySumStartingRowOutOfRange() {
            return Manager.GetString("Error_TablePropertySum_StartingRowOutOfRange", resourceCulture);
        }
        
        /// <summary>
        /// Error_TableRowConflict has no middle segment, so its method name is the key with just
        /// one underscore removed.
        /// </summary>
        public static string ErrorTableRowConflict() {
            return Manager.GetString("Error_TableRowConflict", resourceCulture);
        }
        
        /// <summary>
        /// Compare this key with the next one. Error_TableWorkSchedule_TableNotFound has two
        /// underscores, but the next key,
        /// Error_TableWorkScheduleEndExpressionBeforeStartExpression, has only one. A key therefore
        /// cannot be rebuilt from a method name by adding underscores back; it has to be read from
        /// the literal.
        /// </summary>
        public static string ErrorTableWorkScheduleTableNotFound() {
            return Manager.GetString("Error_TableWorkSchedule_TableNotFound", resourceCulture);
        }
        
        public static string ErrorTableWorkScheduleEndExpressionBeforeStartExpression() {
            return Manager.GetString("Error_TableWorkScheduleEndExpressionBeforeStartExpression", resourceCulture);
        }
        
        /// <summary>
        /// The Exception suffix is part of the key Error_TallyStep_UnitTypeMismatchException. The
        /// method still returns only a string.
        /// </summary>
        public static string ErrorTallyStepUnitTypeMismatchException() {
            return Manager.GetString("Error_TallyStep_UnitTypeMismatchException", resourceCulture);
        }
        
        public static string ErrorTaskDependencyPropertyInvalidTaskDependencyValue() {
            return Manager.GetString("Error_TaskDependencyProperty_InvalidTaskDependencyValue", resourceCulture);
        }
        
        /// <summary>
        /// The TaskSequence keys group into plain task rules, loopback-branch rules and
        /// decision-point rules. Each key sits under its own prefix segment and has its own
        /// accessor.
        /// </summary>
        public static string ErrorTaskSequenceCircularDependencyBetweenTasksDetected() {
            return Manager.GetString("Error_TaskSequence_CircularDependencyBetweenTasksDetected", resourceCulture);
        }
        
        /// <summary>
        /// This key has three segments after Error: TaskSequence, LoopbackBranch and
        /// BranchProbabilityOutOfRange. Removing every underscore joins LoopbackBranch to
        /// BranchProbability, which is where the repeated word BranchBranch in the method name
        /// comes from.
        /// </summary>
        public static string ErrorTaskSequenceLoopbackBranchBranchProbabilityOutOfRange() {
            return Manager.GetString("Error_TaskSequence_LoopbackBranch_BranchProbabilityOutOfRange", resourceCulture);
        }
        
        /// <summary>
        /// These four loopback keys cover Starting or Ending combined with TaskIDNumber or
        /// TaskSequenceNumber. That makes 2 × 2 = 4 entries, and each combination has its own
        /// literal and method.
        /// </summary>
        public static string ErrorTaskSequenceLoopbackBranchUnableToFindEndingTaskIDNumber() {
            return Manager.GetString("Error_TaskSequence_LoopbackBranch_UnableToFindEndingTaskIDNumber", resourceCulture);
        }
        
        public static string ErrorTaskSequenceLoopbackBranchUnableToFindEndingTaskSequenceNumber() {
            return Manager.GetString("Error_TaskSequence_LoopbackBranch_UnableToFindEndingTaskSequenceNumber", resourceCulture);
        }
        
        public static string ErrorTaskSequenceLoopbackBranchUnableToFindStartingTaskIDNumber() {
            return Manager.GetString("Error_TaskSequence_LoopbackBranch_UnableToFindStartingTaskIDNumber", resourceCulture);
        }
        
        public static string ErrorTaskSequenceLoopbackBranchUnableToFindStartingTaskSequenceNumber() {
            return Manager.GetString("Error_TaskSequence_LoopbackBranch_UnableToFindStartingTaskSequenceNumber", resourceCulture);
        }
        
        public static string ErrorTaskSequenceLoopbackBranchUnableToResetTask() {
            return Manager.GetString("Error_TaskSequence_LoopbackBranch_UnableToResetTask", resourceCulture);
        }
        
        /// <summary>
        /// Error_TaskSequence_ProbabilisticDecisionPoint_SumOfBranchProbabilitiesOutOfRange is
        /// separate from the two single-branch probability keys. Changing its text does not affect
        /// them.
        /// </summary>
        public static string ErrorTaskSequenceProbabilisticDecisionPointSumOfBranchProbabilitiesOutOfRange() {
            return Manager.GetString("Error_TaskSequence_ProbabilisticDecisionPoint_SumOfBranchProbabilitiesOutOfRange", resourceCulture);
        }
        
        /// <summary>
        /// Error_TaskSequence_Task_BranchProbabilityOutOfRange and the loopback key above both end
        /// in BranchProbabilityOutOfRange. Their middle segments, Task and LoopbackBranch, keep
        /// them apart as two distinct entries.
        /// </summary>
        public static string ErrorTaskSequenceTaskBranchProbabilityOutOfRange() {
            return Manager.GetString("Error_TaskSequence_Task_BranchProbabilityOutOfRange", resourceCulture);
        }
        
        /// <summary>
        /// The Predecessor and Successor keys form two mirrored pairs, Duplicate and UnableToFind.
        /// Each of the four has its own method, so either side can be worded differently.
        /// </summary>
        public static string ErrorTaskSequenceTaskDuplicatePredecessorTaskIDNumbers() {
            return Manager.GetString("Error_TaskSequence_Task_DuplicatePredecessorTaskIDNumbers", resourceCulture);
        }
        
        public static string ErrorTaskSequenceTaskDuplicateSuccessorTaskIDNumbers() {
            return Manager.GetString("Error_TaskSequence_Task_DuplicateSuccessorTaskIDNumbers", resourceCulture);
        }
        
        public static string ErrorTaskSequenceTaskUnableToFindPredecessorTaskIDNumber() {
            return Manager.GetString("Error_TaskSequence_Task_UnableToFindPredecessorTaskIDNumber", resourceCulture);
        }
        
        public static string ErrorTaskSequenceTaskUnableToFindSuccessorTaskIDNumber() {
            return Manager.GetString("Error_TaskSequence_Task_UnableToFindSuccessorTaskIDNumber", resourceCulture);
        }
        
        /// <summary>
        /// Error_TimeIndexedFunctionUnavailable has no step or element segment, unlike its
        /// neighbours, so only one underscore is dropped to form the method name.
        /// </summary>
        public static string ErrorTimeIndexedFunctionUnavailable() {
            return Manager.GetString("Error_TimeIndexedFunctionUnavailable", resourceCulture);
        }
        
        /// <summary>
        /// Error_Timer_ArrivalEventsPerTimeSlot_MaximumSizeLimitExceeded has two segments after the
        /// prefix. The method name joins all three parts.
        /// </summary>
        public static string ErrorTimerArrivalEventsPerTimeSlotMaximumSizeLimitExceeded() {
            return Manager.GetString("Error_Timer_ArrivalEventsPerTimeSlot_MaximumSizeLimitExceeded", resourceCulture);
        }
        
        /// <summary>
        /// These seven TransferStep keys share the Error_TransferStep_ prefix. Each one reads a
        /// different entry, so a message can be changed for one case without affecting the others.
        /// </summary>
        public static string ErrorTransferStepFromToNotSupported() {
            return Manager.GetString("Error_TransferStep_FromToNotSupported", resourceCulture);
        }
        
        public static string ErrorTransferStepInvalidContainerParentObjectReference() {
            return Manager.GetString("Error_TransferStep_InvalidContainerParentObjectReference", resourceCulture);
        }
        
        /// <summary>
        /// The suffix InvalidEntityCurrentLocationTransitionState also appears under UnParkStep
        /// further down. These are two different keys, so the two steps can show different wording.
        /// </summary>
        public static string ErrorTransferStepInvalidEntityCurrentLocationTransitionState() {
            return Manager.GetString("Error_TransferStep_InvalidEntityCurrentLocationTransitionState", resourceCulture);
        }
        
        public static string ErrorTransferStepInvalidEntityCurrentLocationType() {
            return Manager.GetString("Error_TransferStep_InvalidEntityCurrentLocationType", resourceCulture);
        }
        
        public static string ErrorTransferStepInvalidStationParentObjectReference() {
            return Manager.GetString("Error_TransferStep_InvalidStationParentObjectReference", resourceCulture);
        }
        
        public static string ErrorTransferStepObjectTypeDoesNotSupportFacilityView() {
            return Manager.GetString("Error_TransferStep_ObjectTypeDoesNotSupportFacilityView", resourceCulture);
        }
        
        public static string ErrorTransferStepSpecificOutboundLinkNotFound() {
            return Manager.GetString("Error_TransferStep_SpecificOutboundLinkNotFound", resourceCulture);
        }
        
        /// <summary>
        /// The first two TravelStep keys concern where the entity and the destination are. The four
        /// that follow concern movement values: acceleration, deceleration, ending rate and maximum
        /// rate.
        /// </summary>
        public static string ErrorTravelStepDestinationObjectNotLocatedInSameFacilityAsEntity() {
            return Manager.GetString("Error_TravelStep_DestinationObjectNotLocatedInSameFacilityAsEntity", resourceCulture);
        }
        
        public static string ErrorTravelStepEntityNotLocatedInFreeSpace() {
            return Manager.GetString("Error_TravelStep_EntityNotLocatedInFreeSpace", resourceCulture);
        }
        
        /// <summary>
        /// Each movement value has its own key instead of one shared message. A caller picks the
        /// method that matches the value it is reporting.
        /// </summary>
        public static string ErrorTravelStepInvalidAccelerationValue() {
            return Manager.GetString("Error_TravelStep_InvalidAccelerationValue", resourceCulture);
        }
        
        public static string ErrorTravelStepInvalidDecelerationValue() {
            return Manager.GetString("Error_TravelStep_InvalidDecelerationValue", resourceCulture);
        }
        
        public static string ErrorTravelStepInvalidEndingMovementRateValue() {
            return Manager.GetString("Error_TravelStep_InvalidEndingMovementRateValue", resourceCulture);
        }
        
        public static string ErrorTravelStepInvalidMaximumMovementRateValue() {
            return Manager.GetString("Error_TravelStep_InvalidMaximumMovementRateValue", resourceCulture);
        }
        
        /// <summary>
        /// Error_UnableToExecuteProcess_UsingEntityInstanceType puts its main segment right after
        /// Error. The method name simply joins the three parts.
        /// </summary>
        public static string ErrorUnableToExecuteProcessUsingEntityInstanceType() {
            return Manager.GetString("Error_UnableToExecuteProcess_UsingEntityInstanceType", resourceCulture);
        }
        
        public static string ErrorUnableToGetReferencedPropertyValue() {
            return Manager.GetString("Error_UnableToGetReferencedPropertyValue", resourceCulture);
        }
        
        public static string ErrorUnableToResolveKeyword() {
            return Manager.GetString("Error_UnableToResolveKeyword", resourceCulture);
        }
        
        /// <summary>
        /// The mixed casing UnPark is kept exactly as in the key
        /// Error_UnParkStep_EntityIsNotParked. Key lookup may be case sensitive, so the literal
        /// should keep this casing.
        /// </summary>
        public static string ErrorUnParkStepEntityIsNotParked() {
            return Manager.GetString("Error_UnParkStep_EntityIsNotParked", resourceCulture);
        }
        
        public static string ErrorUnParkStepInvalidEntityCurrentLocationTransitionState() {
            return Manager.GetString("Error_UnParkStep_InvalidEntityCurrentLocationTransitionState", resourceCulture);
        }
        
        /// <summary>
        /// The ForObjectOrElement and ForToken keys differ only in their middle segment. Both
        /// methods end in UnsetTableReference but read separate entries.
        /// </summary>
        public static string ErrorUnSetRowStepForObjectOrElementUnsetTableReference() {
            return Manager.GetString("Error_UnSetRowStep_ForObjectOrElement_UnsetTableReference", resourceCulture);
        }
        
        public static string ErrorUnSetRowStepForTokenUnsetTableReference() {
            return Manager.GetString("Error_UnSetRowStep_ForToken_UnsetTableReference", resourceCulture);
        }
        
        /// <summary>
        /// Initialize and Shutdown each have their own key under Error_UserDefinedElement_. Both
        /// are looked up at call time like any other entry.
        /// </summary>
        public static string ErrorUserDefinedElementInitializeException() {
            return Manager.GetString("Error_UserDefinedElement_InitializeException", resourceCulture);
        }
        
        public static string ErrorUserDefinedElementShutdownException() {
            return Manager.GetString("Error_UserDefinedElement_ShutdownException", resourceCulture);
        }
        
        /// <summary>
        /// The two UserStep keys cover different cases, an alternate exit and a calendar event.
        /// They share nothing but the prefix.
        /// </summary>
        public static string ErrorUserStepAlternateExitButOnlyOneDefined() {
            return Manager.GetString("Error_UserStep_AlternateExitButOnlyOneDefined", resourceCulture);
        }
        
        public static string ErrorUserStepCalendarEventButNoWait() {
            return Manager.GetString("Error_UserStep_CalendarEventButNoWait", resourceCulture);
        }
        
        public static string ErrorVisitNodeStepEntityLocationNotNode() {
            return Manager.GetString("Error_VisitNodeStep_EntityLocationNotNode", resourceCulture);
        }
        
        /// <summary>
        /// Volume, and Weight on the next method, each have their own AssigningNegativeValue key,
        /// as Size does at the top of the file. The three state kinds can therefore word their
        /// messages separately.
        /// </summary>
        public static string ErrorVolumeStateAssigningNegativeValue() {
            return Manager.GetString("Error_VolumeState_AssigningNegativeValue", resourceCulture);
        }
        
        public static string ErrorWeightStateAssigningNegativeValue() {
            return Manager.GetString("Error_WeightState_AssigningNegativeValue", resourceCulture);
        }
        
        public static string ErrorZeroReferencingRepeatGroupTuples() {
            return Manager.GetString("Error_ZeroReferencingRepeatGroupTuples", resourceCulture);
        }
        
        /// <summary>
        /// From here on, the keys use no underscore after Error. ErrorCannotFindReference is both
        /// the key and the method name, while a key such as Error_CannotFindReference would be a
        /// different entry. Removing underscores can map two different keys to one method name, so
        /// a key that clashes this way needs a method named some other way.
        /// </summary>
        public static string ErrorCannotFindReference() {
            return Manager.GetString("ErrorCannotFindReference", resourceCulture);
        }
        
        public static string ErrorDifferentTypeFromProperty() {
            return Manager.GetString("ErrorDifferentTypeFromProperty", resourceCulture);
        }
        
        public static string ErrorDuplicateIdentifier() {
            return Manager.GetString("ErrorDuplicateIdentifier", resourceCulture);
        }
        
        public static string ErrorEmptyIdentifier() {
            return Manager.GetString("ErrorEmptyIdentifier", resourceCulture);
        }
        
        public static string ErrorExpressionResultIsNotListReference() {
            return Manager.GetString("ErrorExpressionResultIsNotListReference", resourceCulture);
        }
        
        public static string ErrorInvalidArrayIndices() {
            return Manager.GetString("ErrorInvalidArrayIndices", resourceCulture);
        }
        
        public static string ErrorInvalidArraySyntax() {
            return Manager.GetString("ErrorInvalidArraySyntax", resourceCulture);
        }
        
        /// <summary>
        /// Six keys, for AND, EQ, GT, LT, NOT and OR, end in an upper-case operator tag. That tag
        /// is part of the key text and is copied exactly into each method name.
        /// </summary>
        public static string ErrorInvalidCharFollowingAND() {
            return Manager.GetString("ErrorInvalidCharFollowingAND", resourceCulture);
        }
        
        public static string ErrorInvalidCharFollowingEQ() {
            return Manager.GetString("ErrorInvalidCharFollowingEQ", resourceCulture);
        }
        
        public static string ErrorInvalidCharFollowingGT() {
            return Manager.GetString("ErrorInvalidCharFollowingGT", resourceCulture);
        }
        
        public static string ErrorInvalidCharFollowingLT() {
            return Manager.GetString("ErrorInvalidCharFollowingLT", resourceCulture);
        }
        
        public static string ErrorInvalidCharFollowingNOT() {
            return Manager.GetString("ErrorInvalidCharFollowingNOT", resourceCulture);
        }
        
        public static string ErrorInvalidCharFollowingOR() {
            return Manager.GetString("ErrorInvalidCharFollowingOR", resourceCulture);
        }
        
        /// <summary>
        /// The ErrorInvalid keys that follow are all read one at a time. No method passes any
        /// detail, such as the bad comma or identifier, into the lookup.
        /// </summary>
        public static string ErrorInvalidComma() {
            return Manager.GetString("ErrorInvalidComma", resourceCulture);
        }
        
        public static string ErrorInvalidElementFunction() {
            return Manager.GetString("ErrorInvalidElementFunction", resourceCulture);
        }
        
        public static string ErrorInvalidExternalNode() {
            return Manager.GetString("ErrorInvalidExternalNode", resourceCulture);
        }
        
        public static string ErrorInvalidForeignStateReference() {
            return Manager.GetString("ErrorInvalidForeignStateReference", resourceCulture);
        }
        
        public static string ErrorInvalidIdentifier() {
            return Manager.GetString("ErrorInvalidIdentifier", resourceCulture);
        }
        
        public static string ErrorInvalidIndexing() {
            return Manager.GetString("ErrorInvalidIndexing", resourceCulture);
        }
        
        public static string ErrorInvalidIndexValue() {
            return Manager.GetString("ErrorInvalidIndexValue", resourceCulture);
        }
        
        public static string ErrorInvalidIndirectReferenceToNetwork() {
            return Manager.GetString("ErrorInvalidIndirectReferenceToNetwork", resourceCulture);
        }
        
        public static string ErrorInvalidListReference() {
            return Manager.GetString("ErrorInvalidListReference", resourceCulture);
        }
        
        public static string ErrorInvalidListType() {
            return Manager.GetString("ErrorInvalidListType", resourceCulture);
        }
        
        /// <summary>
        /// These two keys mix the styles: ErrorInvalidNonStandardIdentifier has no underscore after
        /// Error, but an underscore comes before InteractiveRename and UsedInExpression. Dropping
        /// that one underscore gives the method names.
        /// </summary>
        public static string ErrorInvalidNonStandardIdentifierInteractiveRename() {
            return Manager.GetString("ErrorInvalidNonStandardIdentifier_InteractiveRename", resourceCulture);
        }
        
        public static string ErrorInvalidNonStandardIdentifierUsedInExpression() {
            return Manager.GetString("ErrorInvalidNonStandardIdentifier_UsedInExpression", resourceCulture);
        }
        
        public static string ErrorInvalidNumberOfParameters() {
            return Manager.GetString("ErrorInvalidNumberOfParameters", resourceCulture);
        }
        
        public static string ErrorInvalidNumericString() {
            return Manager.GetString("ErrorInvalidNumericString", resourceCulture);
        }
        
        public static string ErrorInvalidPropertyReference() {
            return Manager.GetString("ErrorInvalidPropertyReference", resourceCulture);
        }
        
        public static string ErrorInvalidRoundDigits() {
            return Manager.GetString("ErrorInvalidRoundDigits", resourceCulture);
        }
        
        public static string ErrorInvalidScheduleReference() {
            return Manager.GetString("ErrorInvalidScheduleReference", resourceCulture);
        }
        
        public static string ErrorInvalidStateFunction() {
            return Manager.GetString("ErrorInvalidStateFunction", resourceCulture);
        }
        
        public static string ErrorInvalidStateIndex() {
            return Manager.GetString("ErrorInvalidStateIndex", resourceCulture);
        }
        
        public static string ErrorInvalidStateParameter() {
            return Manager.GetString("ErrorInvalidStateParameter", resourceCulture);
        }
        
        public static string ErrorInvalidStateSpecialization() {
            return Manager.GetString("ErrorInvalidStateSpecialization", resourceCulture);
        }
        
        public static string ErrorInvalidStringIndex() {
            return Manager.GetString("ErrorInvalidStringIndex", resourceCulture);
        }
        
        public static string ErrorInvalidStringLength() {
            return Manager.GetString("ErrorInvalidStringLength", resourceCulture);
        }
        
        public static string ErrorInvalidStringLiteral() {
            return Manager.GetString("ErrorInvalidStringLiteral", resourceCulture);
        }
        
        public static string ErrorInvalidSyntax() {
            return Manager.GetString("ErrorInvalidSyntax", resourceCulture);
        }
        
        public static string ErrorInvalidTypes() {
            return Manager.GetString("ErrorInvalidTypes", resourceCulture);
        }
        
        /// <summary>
        /// The ErrorMessage_ keys join the prefix ErrorMessage to the suffix with one underscore.
        /// For example, ErrorMessage_AssociatedObject becomes ErrorMessageAssociatedObject.
        /// </summary>
        public static string ErrorMessageAssociatedObject() {
            return Manager.GetString("ErrorMessage_AssociatedObject", resourceCulture);
        }
        
        public static string ErrorMessageCandidateObject() {
            return Manager.GetString("ErrorMessage_CandidateObject", resourceCulture);
        }
        
        public static string ErrorMessageContextObject() {
            return Manager.GetString("ErrorMessage_ContextObject", resourceCulture);
        }
        
        public static string ErrorMessageParentObject() {
            return Manager.GetString("ErrorMessage_ParentObject", resourceCulture);
        }
        
        public static string ErrorMessageTableSelections() {
            return Manager.GetString("ErrorMessage_TableSelections", resourceCulture);
        }
        
        public static string ErrorMissingParameters() {
            return Manager.GetString("ErrorMissingParameters", resourceCulture);
        }
        
        /// <summary>
        /// GreaterThanOrEqualToZero, which allows 0, and GreaterThanZero, which does not, are
        /// separate keys. Picking the wrong method returns the wrong bound in the message with no
        /// compile-time warning.
        /// </summary>
        public static string ErrorMustBeGreaterThanOrEqualToZero() {
            return Manager.GetString("ErrorMustBeGreaterThanOrEqualToZero", resourceCulture);
        }
        
        public static string ErrorMustBeGreaterThanZero() {
            return Manager.GetString("ErrorMustBeGreaterThanZero", resourceCulture);
        }
        
        public static string ErrorNoChildForObject() {
            return Manager.GetString("ErrorNoChildForObject", resourceCulture);
        }
        
        public static string ErrorNoElementReferenceToResolveIdentifier() {
            return Manager.GetString("ErrorNoElementReferenceToResolveIdentifier", resourceCulture);
        }
        
        public static string ErrorObjectInstancePropertyExpressionNoObjectType() {
            return Manager.GetString("ErrorObjectInstancePropertyExpressionNoObjectType", resourceCulture);
        }
        
        public static string ErrorObjectInstancePropertyExpressionWrongObjectType() {
            return Manager.GetString("ErrorObjectInstancePropertyExpressionWrongObjectType", resourceCulture);
        }
        
        /// <summary>
        /// Eleven ErrorRenaming...ToExistingName keys follow, one for each kind: ChangeoverMatrix,
        /// Constraint, DayPattern, Experiment, FunctionTable, Model, Response, Scenario, Table,
        /// Target and WorkSchedule. Each kind has its own literal.
        /// </summary>
        public static string ErrorRenamingChangeoverMatrixToExistingName() {
            return Manager.GetString("ErrorRenamingChangeoverMatrixToExistingName", resourceCulture);
        }
        
        public static string ErrorRenamingConstraintToExistingName() {
            return Manager.GetString("ErrorRenamingConstraintToExistingName", resourceCulture);
        }
        
        public static string ErrorRenamingDayPatternToExistingName() {
            return Manager.GetString("ErrorRenamingDayPatternToExistingName", resourceCulture);
        }
        
        public static string ErrorRenamingExperimentToExistingName() {
            return Manager.GetString("ErrorRenamingExperimentToExistingName", resourceCulture);
        }
        
        public static string ErrorRenamingFunctionTableToExistingName() {
            return Manager.GetString("ErrorRenamingFunctionTableToExistingName", resourceCulture);
        }
        
        public static string ErrorRenamingModelToExistingName() {
            return Manager.GetString("ErrorRenamingModelToExistingName", resourceCulture);
        }
        
        public static string ErrorRenamingResponseToExistingName() {
            return Manager.GetString("ErrorRenamingResponseToExistingName", resourceCulture);
        }
        
        public static string ErrorRenamingScenarioToExistingName() {
            return Manager.GetString("ErrorRenamingScenarioToExistingName", resourceCulture);
        }
        
        public static string ErrorRenamingTableToExistingName() {
            return Manager.GetString("ErrorRenamingTableToExistingName", resourceCulture);
        }
        
        public static string ErrorRenamingTargetToExistingName() {
            return Manager.GetString("ErrorRenamingTargetToExistingName", resourceCulture);
        }
        
        public static string ErrorRenamingWorkScheduleToExistingName() {
            return Manager.GetString("ErrorRenamingWorkScheduleToExistingName", resourceCulture);
        }
        
        public static string ErrorRequiredValueNotSpecified() {
            return Manager.GetString("ErrorRequiredValueNotSpecified", resourceCulture);
        }
        
        public static string ErrorReservedIdentifier() {
            return Manager.GetString("ErrorReservedIdentifier", resourceCulture);
        }
        
        public static string ErrorTheSpecifiedNameWasNotFound() {
            return Manager.GetString("ErrorTheSpecifiedNameWasNotFound", resourceCulture);
        }
        
        /// <summary>
        /// The Brackets and Paratheses keys are separate entries. Here the method name and the key
        /// text are identical, and changing one does not change the other.
        /// </summary>
        public static string ErrorUnbalancedBrackets() {
            return Manager.GetString("ErrorUnbalancedBrackets", resourceCulture);
        }
        
        public static string ErrorUnbalancedParatheses() {
            return Manager.GetString("ErrorUnbalancedParatheses", resourceCulture);
        }
        
        public static string ErrorUndefinedJobTable() {
            return Manager.GetString("ErrorUndefinedJobTable", resourceCulture);
        }
        
        /// <summary>
        /// Both keys concern using a state as a size index. One covers a non-numeric state and the
        /// other a size state, and each has its own method.
        /// </summary>
        public static string ErrorUsingNonNumericStateAsSizeIndex() {
            return Manager.GetString("ErrorUsingNonNumericStateAsSizeIndex", resourceCulture);
        }
        
        public static string ErrorUsingSizeStateAsSizeIndex() {
            return Manager.GetString("ErrorUsingSizeStateAsSizeIndex", resourceCulture);
        }
        
        /// <summary>
        /// The Evaluation keys have no underscores, so each method name equals its key. Six entries
        /// follow, including a short form and a form with a summary.
        /// </summary>
        public static string EvaluationEdition() {
            return Manager.GetString("EvaluationEdition", resourceCulture);
        }
        
        public static string EvaluationEditionShort() {
            return Manager.GetString("EvaluationEditionShort", resourceCulture);
        }
        
        public static string EvaluationNotification() {
            return Manager.GetString("EvaluationNotification", resourceCulture);
        }
        
        public static string EvaluationStartupMessage() {
            return Manager.GetString("EvaluationStartupMessage", resourceCulture);
        }
        
        public static string EvaluationStartupMessageWithSummary() {
            return Manager.GetString("EvaluationStartupMessageWithSummary", resourceCulture);
        }
        
        public static string EvaluationVersionFailOpen() {
            return Manager.GetString("EvaluationVersionFailOpen", resourceCulture);
        }
        
        /// <summary>
        /// The Event_ keys use a Class segment for the class name, its plural and its description.
        /// They also use PropertyDescription and PropertyName segments for three properties:
        /// Description, Name and Public.
        /// </summary>
        public static string EventClassDescription() {
            return Manager.GetString("Event_ClassDescription", resourceCulture);
        }
        
        public static string EventClassName() {
            return Manager.GetString("Event_ClassName", resourceCulture);
        }
        
        public static string EventClassNamePluralForm() {
            return Manager.GetString("Event_ClassName_PluralForm", resourceCulture);
        }
        
        /// <summary>
        /// Event_PropertyDescription_Description joins to EventPropertyDescriptionDescription. The
        /// first Description is part of the group segment and the second names the property being
        /// described.
        /// </summary>
        public static string EventPropertyDescriptionDescription() {
            return Manager.GetString("Event_PropertyDescription_Description", resourceCulture);
        }
        
        public static string EventPropertyDescriptionName() {
            return Manager.GetString("Event_PropertyDescription_Name", resourceCulture);
        }
        
        public static string EventPropertyDescriptionPublic() {
            return Manager.GetString("Event_PropertyDescription_Public", resourceCulture);
        }
        
        public static string EventPropertyNameDescription() {
            return Manager.GetString("Event_PropertyName_Description", resourceCulture);
        }
        
        public static string EventPropertyNameName() {
            return Manager.GetString("Event_PropertyName_Name", resourceCulture);
        }
        
        public static string EventPropertyNamePublic() {
            return Manager.GetString("Event_PropertyName_Public", resourceCulture);
        }
        
        /// <summary>
        /// EventProperty_ClassName has an underscore only after EventProperty. A key written
        /// Event_PropertyClassName would collapse to the same method name, EventPropertyClassName,
        /// so the two could not both get methods under this naming.
        /// </summary>
        public static string EventPropertyClassName() {
            return Manager.GetString("EventProperty_ClassName", resourceCulture);
        }
        
        public static string EventPropertyLongDescription() {
            return Manager.GetString("EventProperty_LongDescription", resourceCulture);
        }
        
        public static string EventPropertyShortDescription() {
            return Manager.GetString("EventProperty_ShortDescription", resourceCulture);
        }
        
        /// <summary>
        /// ExclusionExpressionProperty has no underscores and no Error or group prefix. The method
        /// name is identical to the key.
        /// </summary>
        public static string ExclusionExpressionProperty() {
            return Manager.GetString("ExclusionExpressionProperty", resourceCulture);
        }
        
        /// <summary>
        /// The Execute_ keys come in Description and DisplayName pairs for
        /// CopyCreatedTokensTableRowReferences, ProcessName and TokenWaitAction. Each half of a
        /// pair is a separate entry.
        /// </summary>
        public static string ExecuteCopyCreatedTokensTableRowReferencesDescription() {
            return Manager.GetString("Execute_CopyCreatedTokensTableRowReferences_Description", resourceCulture);
        }
        
        public static string ExecuteCopyCreatedTokensTableRowReferencesDisplayName() {
            return Manager.GetString("Execute_CopyCreatedTokensTableRowReferences_DisplayName", resourceCulture);
        }
        
        public static string ExecuteProcessNameDescription() {
            return Manager.GetString("Execute_ProcessName_Description", resourceCulture);
        }
        
        public static string ExecuteProcessNameDisplayName() {
            return Manager.GetString("Execute_ProcessName_DisplayName", resourceCulture);
        }
        
        public static string ExecuteTokenWaitActionDescription() {
            return Manager.GetString("Execute_TokenWaitAction_Description", resourceCulture);
        }
        
        public static string ExecuteTokenWaitActionDisplayName() {
            return Manager.GetString("Execute_TokenWaitAction_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// These two keys use a Prop and PropDescription suffix with no underscores. That differs
        /// from the _Description and _DisplayName pairs around them, so the literal must be written
        /// exactly as it stands.
        /// </summary>
        public static string ExhaustiveConstraintCheckingProp() {
            return Manager.GetString("ExhaustiveConstraintCheckingProp", resourceCulture);
        }
        
        public static string ExhaustiveConstraintCheckingPropDescription() {
            return Manager.GetString("ExhaustiveConstraintCheckingPropDescription", resourceCulture);
        }
        
        /// <summary>
        /// Most Experiment_ keys come as Description and DisplayName pairs, one pair per setting.
        /// Adding a setting means adding two keys and two methods in the same form.
        /// </summary>
        public static string ExperimentConcurrentReplicationLimitDescription() {
            return Manager.GetString("Experiment_ConcurrentReplicationLimit_Description", resourceCulture);
        }
        
        public static string ExperimentConcurrentReplicationLimitDisplayName() {
            return Manager.GetString("Experiment_ConcurrentReplicationLimit_DisplayName", resourceCulture);
        }
        
        public static string ExperimentConfidenceLevelDescription() {
            return Manager.GetString("Experiment_ConfidenceLevel_Description", resourceCulture);
        }
        
        public static string ExperimentConfidenceLevelDisplayName() {
            return Manager.GetString("Experiment_ConfidenceLevel_DisplayName", resourceCulture);
        }
        
        public static string ExperimentDefaultReplicationsDescription() {
            return Manager.GetString("Experiment_DefaultReplications_Description", resourceCulture);
        }
        
        public static string ExperimentDefaultReplicationsDisplayName() {
            return Manager.GetString("Experiment_DefaultReplications_DisplayName", resourceCulture);
        }
        
        public static string ExperimentDistributeRunsDescription() {
            return Manager.GetString("Experiment_DistributeRuns_Description", resourceCulture);
        }
        
        public static string ExperimentDistributeRunsDisplayName() {
            return Manager.GetString("Experiment_DistributeRuns_DisplayName", resourceCulture);
        }
        
        public static string ExperimentGenerateStatisticsDescription() {
            return Manager.GetString("Experiment_GenerateStatistics_Description", resourceCulture);
        }
        
        public static string ExperimentGenerateStatisticsDisplayName() {
            return Manager.GetString("Experiment_GenerateStatistics_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Experiment_ImportBindingNotFound, Experiment_NoNeedToImport and
        /// Experiment_NowRunningPerScenarioImports are single messages without a DisplayName
        /// partner.
        /// </summary>
        public static string ExperimentImportBindingNotFound() {
            return Manager.GetString("Experiment_ImportBindingNotFound", resourceCulture);
        }
        
        public static string ExperimentLowerPercentileDescription() {
            return Manager.GetString("Experiment_LowerPercentile_Description", resourceCulture);
        }
        
        public static string ExperimentLowerPercentileDisplayName() {
            return Manager.GetString("Experiment_LowerPercentile_DisplayName", resourceCulture);
        }
        
        public static string ExperimentNameDescription() {
            return Manager.GetString("Experiment_Name_Description", resourceCulture);
        }
        
        public static string ExperimentNameDisplayName() {
            return Manager.GetString("Experiment_Name_DisplayName", resourceCulture);
        }
        
        public static string ExperimentNoNeedToImport() {
            return Manager.GetString("Experiment_NoNeedToImport", resourceCulture);
        }
        
        public static string ExperimentNowRunningPerScenarioImports() {
            return Manager.GetString("Experiment_NowRunningPerScenarioImports", resourceCulture);
        }
        
        public static string ExperimentPrimaryResponseDescription() {
            return Manager.GetString("Experiment_PrimaryResponse_Description", resourceCulture);
        }
        
        public static string ExperimentPrimaryResponseDisplayName() {
            return Manager.GetString("Experiment_PrimaryResponse_DisplayName", resourceCulture);
        }
        
        public static string ExperimentReplicationRunTypeDescription() {
            return Manager.GetString("Experiment_ReplicationRunType_Description", resourceCulture);
        }
        
        public static string ExperimentReplicationRunTypeDisplayName() {
            return Manager.GetString("Experiment_ReplicationRunType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The key Experiment_Run_Message_NoRunDistribution has three underscores, and all of them
        /// are dropped to form ExperimentRunMessageNoRunDistribution. The next key,
        /// Experiment_Run_Message_WarningsDisabled, follows the same pattern.
        /// </summary>
        public static string ExperimentRunMessageNoRunDistribution() {
            return Manager.GetString("Experiment_Run_Message_NoRunDistribution", resourceCulture);
        }
        
        public static string ExperimentRunMessageWarningsDisabled() {
            return Manager.GetString("Experiment_Run_Message_WarningsDisabled", resourceCulture);
        }
        
        /// <summary>
        /// UpperPercentile mirrors LowerPercentile above, with its own Description and DisplayName
        /// keys, so the two bounds are worded independently.
        /// </summary>
        public static string ExperimentUpperPercentileDescription() {
            return Manager.GetString("Experiment_UpperPercentile_Description", resourceCulture);
        }
        
        public static string ExperimentUpperPercentileDisplayName() {
            return Manager.GetString("Experiment_UpperPercentile_DisplayName", resourceCulture);
        }
    }
}
