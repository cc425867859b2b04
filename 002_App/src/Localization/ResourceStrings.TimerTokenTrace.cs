/*
 * Exposes fixed text entries as static accessors that take no arguments; each returns the result
 * of passing one hard-coded key, together with resourceCulture, to Manager.GetString. Nothing is
 * cached or formatted here. Every call repeats the lookup, so the text returned follows whatever
 * resourceCulture holds at the moment of the call. The keys fall into a few groups: display names
 * and descriptions for timer and token properties, a few standalone labels, and a long run of
 * Trace_ entries named after a step or logic area and the situation being reported. Method names
 * are formed by dropping the underscores from the key. Callers bind only to the method name, while
 * the lookup uses only the string literal.
 */
namespace Localization
{
    internal partial class ResourceStrings
    {
        /// <summary>
        /// Timer accessors come in Description/DisplayName pairs that share a middle segment, here
        /// TimeInterval. Each half of a pair reads its own key, so editing one text leaves its
        /// partner untouched.
        /// </summary>
        public static string TimerTimeIntervalDescription()
        {
            return Manager.GetString("Timer_TimeInterval_Description", resourceCulture);
        }

        /// <summary>
        /// Display-name half of the TimeInterval pair. It differs from the accessor above only in
        /// the last key segment, DisplayName instead of Description.
        /// </summary>
        public static string TimerTimeIntervalDisplayName()
        {
            return Manager.GetString("Timer_TimeInterval_DisplayName", resourceCulture);
        }

        /// <summary>
        /// Starts the TimeOffset pair, which follows the same Timer_&lt;property&gt;_&lt;kind&gt;
        /// key shape as TimeInterval.
        /// </summary>
        public static string TimerTimeOffsetDescription()
        {
            return Manager.GetString("Timer_TimeOffset_Description", resourceCulture);
        }

        /// <summary>
        /// Display-name half of the TimeOffset pair. Changing the method name here would not change
        /// which entry is read, because the lookup uses only the literal.
        /// </summary>
        public static string TimerTimeOffsetDisplayName()
        {
            return Manager.GetString("Timer_TimeOffset_DisplayName", resourceCulture);
        }

        /// <summary>
        /// TriggeringEventCount and TriggeringEventName form two further pairs. Their keys share
        /// the TriggeringEvent stem and differ only in Count versus Name.
        /// </summary>
        public static string TimerTriggeringEventCountDescription()
        {
            return Manager.GetString("Timer_TriggeringEventCount_Description", resourceCulture);
        }

        /// <summary>
        /// Display-name half of the TriggeringEventCount pair.
        /// </summary>
        public static string TimerTriggeringEventCountDisplayName()
        {
            return Manager.GetString("Timer_TriggeringEventCount_DisplayName", resourceCulture);
        }

        /// <summary>
        /// Description half of the TriggeringEventName pair. Its key differs from
        /// TriggeringEventCount only in the property segment.
        /// </summary>
        public static string TimerTriggeringEventNameDescription()
        {
            return Manager.GetString("Timer_TriggeringEventName_Description", resourceCulture);
        }

        /// <summary>
        /// Last timer accessor, completing the TriggeringEventName pair.
        /// </summary>
        public static string TimerTriggeringEventNameDisplayName()
        {
            return Manager.GetString("Timer_TriggeringEventName_DisplayName", resourceCulture);
        }

        /// <summary>
        /// The Token_ accessors from here through TokenTimeInProcessDescription read only keys
        /// ending in _Description. Unlike the timer group, none of them has a DisplayName partner.
        /// </summary>
        public static string TokenAssociatedObjectDescription()
        {
            return Manager.GetString("Token_AssociatedObject_Description", resourceCulture);
        }

        /// <summary>
        /// Reads its own Token_ContextObject key, separate from the AssociatedObject entry above,
        /// even though both describe an object held by a token.
        /// </summary>
        public static string TokenContextObjectDescription()
        {
            return Manager.GetString("Token_ContextObject_Description", resourceCulture);
        }

        /// <summary>
        /// Description for the MaterialOrderDetail token member, following the two-segment
        /// Token_&lt;member&gt;_Description shape.
        /// </summary>
        public static string TokenMaterialOrderDetailDescription()
        {
            return Manager.GetString("Token_MaterialOrderDetail_Description", resourceCulture);
        }

        /// <summary>
        /// Description for ReturnValueState, again a two-segment Token_ key.
        /// </summary>
        public static string TokenReturnValueStateDescription()
        {
            return Manager.GetString("Token_ReturnValueState_Description", resourceCulture);
        }

        /// <summary>
        /// The SeizedResources keys nest a third segment naming the list member. For example,
        /// Token_SeizedResources_AggregateEfficiency_Description has all three underscores removed
        /// to form this method name.
        /// </summary>
        public static string TokenSeizedResourcesAggregateEfficiencyDescription()
        {
            return Manager.GetString("Token_SeizedResources_AggregateEfficiency_Description", resourceCulture);
        }

        /// <summary>
        /// CapacitySeizedOf sits as the third segment under Token_SeizedResources, like the other
        /// seized-resources members.
        /// </summary>
        public static string TokenSeizedResourcesCapacitySeizedOfDescription()
        {
            return Manager.GetString("Token_SeizedResources_CapacitySeizedOf_Description", resourceCulture);
        }

        /// <summary>
        /// Contains is another seized-resources member key with the same three-level shape.
        /// </summary>
        public static string TokenSeizedResourcesContainsDescription()
        {
            return Manager.GetString("Token_SeizedResources_Contains_Description", resourceCulture);
        }

        /// <summary>
        /// Has no member segment, so it reads the description of the seized-resources list as a
        /// whole rather than of one of its members.
        /// </summary>
        public static string TokenSeizedResourcesDescription()
        {
            return Manager.GetString("Token_SeizedResources_Description", resourceCulture);
        }

        /// <summary>
        /// FirstItem and LastItem are separate keys, so the two texts can be edited independently.
        /// </summary>
        public static string TokenSeizedResourcesFirstItemDescription()
        {
            return Manager.GetString("Token_SeizedResources_FirstItem_Description", resourceCulture);
        }

        /// <summary>
        /// IndexOfItem and ItemAtIndex are distinct keys whose words appear in reverse order.
        /// Swapping the literals would swap the texts the two methods return.
        /// </summary>
        public static string TokenSeizedResourcesIndexOfItemDescription()
        {
            return Manager.GetString("Token_SeizedResources_IndexOfItem_Description", resourceCulture);
        }

        /// <summary>
        /// ItemAtIndex member description, the counterpart of IndexOfItem above.
        /// </summary>
        public static string TokenSeizedResourcesItemAtIndexDescription()
        {
            return Manager.GetString("Token_SeizedResources_ItemAtIndex_Description", resourceCulture);
        }

        /// <summary>
        /// LastItem counterpart of FirstItem.
        /// </summary>
        public static string TokenSeizedResourcesLastItemDescription()
        {
            return Manager.GetString("Token_SeizedResources_LastItem_Description", resourceCulture);
        }

        /// <summary>
        /// NumberItems is the last seized-resources member key.
        /// </summary>
        public static string TokenSeizedResourcesNumberItemsDescription()
        {
            return Manager.GetString("Token_SeizedResources_NumberItems_Description", resourceCulture);
        }

        /// <summary>
        /// Back to the two-segment Token_&lt;member&gt;_Description shape, used by Task,
        /// TimeCreated and TimeInProcess.
        /// </summary>
        public static string TokenTaskDescription()
        {
            return Manager.GetString("Token_Task_Description", resourceCulture);
        }

        /// <summary>
        /// TimeCreated description, a plain two-segment Token_ key.
        /// </summary>
        public static string TokenTimeCreatedDescription()
        {
            return Manager.GetString("Token_TimeCreated_Description", resourceCulture);
        }

        /// <summary>
        /// TimeInProcess description, the last of the Token_ description keys.
        /// </summary>
        public static string TokenTimeInProcessDescription()
        {
            return Manager.GetString("Token_TimeInProcess_Description", resourceCulture);
        }

        /// <summary>
        /// The TokenClassProperty keys keep Class and Description together in one segment,
        /// _ClassDescription. The suffix is therefore not split off as it is in the
        /// Token_&lt;member&gt;_Description keys above.
        /// </summary>
        public static string TokenClassPropertyClassDescription()
        {
            return Manager.GetString("TokenClassProperty_ClassDescription", resourceCulture);
        }

        /// <summary>
        /// Paired with the accessor above under the same TokenClassProperty_ prefix, but ending in
        /// ClassName.
        /// </summary>
        public static string TokenClassPropertyClassName()
        {
            return Manager.GetString("TokenClassProperty_ClassName", resourceCulture);
        }

        /// <summary>
        /// The key has no underscores, so the method name and the literal are identical.
        /// </summary>
        public static string TokenDefaultClassName()
        {
            return Manager.GetString("TokenDefaultClassName", resourceCulture);
        }

        /// <summary>
        /// TokenNameProperty and TokenNamePropertyDescription are separate keys, the second being
        /// the first with Description appended. Neither contains an underscore.
        /// </summary>
        public static string TokenNameProperty()
        {
            return Manager.GetString("TokenNameProperty", resourceCulture);
        }

        /// <summary>
        /// Description partner of TokenNameProperty, read from its own key.
        /// </summary>
        public static string TokenNamePropertyDescription()
        {
            return Manager.GetString("TokenNamePropertyDescription", resourceCulture);
        }

        /// <summary>
        /// Standalone key without a group prefix. It is spelled the same as the method name.
        /// </summary>
        public static string TotalRunTime()
        {
            return Manager.GetString("TotalRunTime", resourceCulture);
        }

        /// <summary>
        /// The Trace_ keys start here. They follow Trace_&lt;area&gt;_&lt;message&gt;, and some add
        /// a further qualifier segment, as the NoValue variant below does.
        /// </summary>
        public static string TraceAddDynamicRowAssignFKState()
        {
            return Manager.GetString("Trace_AddDynamicRow_AssignFKState", resourceCulture);
        }

        /// <summary>
        /// Reads a separate NoValue entry instead of the AssignFKState one above. A caller chooses
        /// between the two methods; nothing in this accessor picks one.
        /// </summary>
        public static string TraceAddDynamicRowAssignFKStateNoValue()
        {
            return Manager.GetString("Trace_AddDynamicRow_AssignFKState_NoValue", resourceCulture);
        }

        /// <summary>
        /// AssignKeyState shares the Trace_AddDynamicRow_ prefix with the two FK entries but reads
        /// a different key.
        /// </summary>
        public static string TraceAddDynamicRowAssignKeyState()
        {
            return Manager.GetString("Trace_AddDynamicRow_AssignKeyState", resourceCulture);
        }

        /// <summary>
        /// AddRowStep is a different prefix from AddDynamicRow, so these three entries are looked
        /// up independently of the three above.
        /// </summary>
        public static string TraceAddRowStepAddedRow()
        {
            return Manager.GetString("Trace_AddRowStep_AddedRow", resourceCulture);
        }

        /// <summary>
        /// One of two SetReference messages under AddRowStep. This one reads the ObjectOrElement
        /// key and the next reads the Token key.
        /// </summary>
        public static string TraceAddRowStepSetReferenceForObjectOrElement()
        {
            return Manager.GetString("Trace_AddRowStep_SetReferenceForObjectOrElement", resourceCulture);
        }

        /// <summary>
        /// Token counterpart of the SetReference message above.
        /// </summary>
        public static string TraceAddRowStepSetReferenceForToken()
        {
            return Manager.GetString("Trace_AddRowStep_SetReferenceForToken", resourceCulture);
        }

        /// <summary>
        /// The AddStorageLocationsStep entries split into ChildStorageArea and ChildStorageBin,
        /// each with its own key.
        /// </summary>
        public static string TraceAddStorageLocationsStepAddingChildStorageArea()
        {
            return Manager.GetString("Trace_AddStorageLocationsStep_AddingChildStorageArea", resourceCulture);
        }

        /// <summary>
        /// Bin counterpart of the ChildStorageArea entry.
        /// </summary>
        public static string TraceAddStorageLocationsStepAddingChildStorageBin()
        {
            return Manager.GetString("Trace_AddStorageLocationsStep_AddingChildStorageBin", resourceCulture);
        }

        /// <summary>
        /// Agent messages for creation and destruction. Note the word order differs, CreatedObject
        /// versus ObjectDestroyed, so the keys do not follow a shared template.
        /// </summary>
        public static string TraceAgentCreatedObject()
        {
            return Manager.GetString("Trace_Agent_CreatedObject", resourceCulture);
        }

        /// <summary>
        /// Destroyed counterpart of CreatedObject, with the object noun placed first in the key.
        /// </summary>
        public static string TraceAgentObjectDestroyed()
        {
            return Manager.GetString("Trace_Agent_ObjectDestroyed", resourceCulture);
        }

        /// <summary>
        /// Uses the prefix Trace_Allocate_, not Trace_AllocateStep_, so it is a separate area from
        /// the three AllocateStep entries that follow.
        /// </summary>
        public static string TraceAllocateCancellingCapacityReservation()
        {
            return Manager.GetString("Trace_Allocate_CancellingCapacityReservation", resourceCulture);
        }

        /// <summary>
        /// First of three AllocateStep entries covering allocated, attempting and failed outcomes.
        /// </summary>
        public static string TraceAllocateStepAllocatedResourceCapacity()
        {
            return Manager.GetString("Trace_AllocateStep_AllocatedResourceCapacity", resourceCulture);
        }

        /// <summary>
        /// Attempting entry of the AllocateStep trio.
        /// </summary>
        public static string TraceAllocateStepAttemptingResourceCapacityAllocation()
        {
            return Manager.GetString("Trace_AllocateStep_AttemptingResourceCapacityAllocation", resourceCulture);
        }

        /// <summary>
        /// Failure entry of the AllocateStep trio.
        /// </summary>
        public static string TraceAllocateStepFailedToAllocateResourceCapacity()
        {
            return Manager.GetString("Trace_AllocateStep_FailedToAllocateResourceCapacity", resourceCulture);
        }

        /// <summary>
        /// AlternativeBOM has four messages whose suffixes match the BOMComponent set further down.
        /// The two sets use separate keys, so edits to one do not carry over to the other.
        /// </summary>
        public static string TraceAlternativeBOMCheckingValidDateRange()
        {
            return Manager.GetString("Trace_AlternativeBOM_CheckingValidDateRange", resourceCulture);
        }

        /// <summary>
        /// ValidityCondition check entry for AlternativeBOM.
        /// </summary>
        public static string TraceAlternativeBOMCheckingValidityCondition()
        {
            return Manager.GetString("Trace_AlternativeBOM_CheckingValidityCondition", resourceCulture);
        }

        /// <summary>
        /// FalseValidityConditionResult entry for AlternativeBOM.
        /// </summary>
        public static string TraceAlternativeBOMFalseValidityConditionResult()
        {
            return Manager.GetString("Trace_AlternativeBOM_FalseValidityConditionResult", resourceCulture);
        }

        /// <summary>
        /// OutsideValidDateRange entry, the last of the four AlternativeBOM messages.
        /// </summary>
        public static string TraceAlternativeBOMOutsideValidDateRange()
        {
            return Manager.GetString("Trace_AlternativeBOM_OutsideValidDateRange", resourceCulture);
        }

        /// <summary>
        /// Single AssignStep entry.
        /// </summary>
        public static string TraceAssignStepAssigningNewValue()
        {
            return Manager.GetString("Trace_AssignStep_AssigningNewValue", resourceCulture);
        }

        /// <summary>
        /// BatchLogic has two checking entries, one for the parent and one for the parent queue,
        /// each under its own key.
        /// </summary>
        public static string TraceBatchLogicCheckingParent()
        {
            return Manager.GetString("Trace_BatchLogic_CheckingParent", resourceCulture);
        }

        /// <summary>
        /// ParentQueue variant of the BatchLogic check.
        /// </summary>
        public static string TraceBatchLogicCheckingParentQueue()
        {
            return Manager.GetString("Trace_BatchLogic_CheckingParentQueue", resourceCulture);
        }

        /// <summary>
        /// The BatchMemberRequest entries are Cancelling, Completing and New. The parent-request
        /// set below uses Completed rather than Completing, so the keys are not interchangeable.
        /// </summary>
        public static string TraceBatchMemberRequestCancelling()
        {
            return Manager.GetString("Trace_BatchMemberRequest_Cancelling", resourceCulture);
        }

        /// <summary>
        /// Completing entry of the member-request set.
        /// </summary>
        public static string TraceBatchMemberRequestCompleting()
        {
            return Manager.GetString("Trace_BatchMemberRequest_Completing", resourceCulture);
        }

        /// <summary>
        /// New entry of the member-request set.
        /// </summary>
        public static string TraceBatchMemberRequestNew()
        {
            return Manager.GetString("Trace_BatchMemberRequest_New", resourceCulture);
        }

        /// <summary>
        /// BatchParentRequest has five entries: Cancelling, Completed, New, NotReady and
        /// SkippingRequirement.
        /// </summary>
        public static string TraceBatchParentRequestCancelling()
        {
            return Manager.GetString("Trace_BatchParentRequest_Cancelling", resourceCulture);
        }

        /// <summary>
        /// Spelled Completed, not Completing as in the member-request set.
        /// </summary>
        public static string TraceBatchParentRequestCompleted()
        {
            return Manager.GetString("Trace_BatchParentRequest_Completed", resourceCulture);
        }

        /// <summary>
        /// New entry of the parent-request set.
        /// </summary>
        public static string TraceBatchParentRequestNew()
        {
            return Manager.GetString("Trace_BatchParentRequest_New", resourceCulture);
        }

        /// <summary>
        /// NotReady entry of the parent-request set.
        /// </summary>
        public static string TraceBatchParentRequestNotReady()
        {
            return Manager.GetString("Trace_BatchParentRequest_NotReady", resourceCulture);
        }

        /// <summary>
        /// SkippingRequirement entry, the last of the BatchParentRequest_ keys.
        /// </summary>
        public static string TraceBatchParentRequestSkippingRequirement()
        {
            return Manager.GetString("Trace_BatchParentRequest_SkippingRequirement", resourceCulture);
        }

        /// <summary>
        /// BatchParentRequestRequirement is a single prefix segment of its own, not nested under
        /// Trace_BatchParentRequest_.
        /// </summary>
        public static string TraceBatchParentRequestRequirementBatchMemberRequestsAvailability()
        {
            return Manager.GetString("Trace_BatchParentRequestRequirement_BatchMemberRequestsAvailability", resourceCulture);
        }

        /// <summary>
        /// BeginStep has two entries, and EndStep further down has one.
        /// </summary>
        public static string TraceBeginStepProcessExecutionStarted()
        {
            return Manager.GetString("Trace_BeginStep_ProcessExecutionStarted", resourceCulture);
        }

        /// <summary>
        /// Second BeginStep entry.
        /// </summary>
        public static string TraceBeginStepWaitingToStartExecutionOfSuspendedProcess()
        {
            return Manager.GetString("Trace_BeginStep_WaitingToStartExecutionOfSuspendedProcess", resourceCulture);
        }

        /// <summary>
        /// BOMComponent mirrors the four AlternativeBOM suffixes: CheckingValidDateRange,
        /// CheckingValidityCondition, FalseValidityConditionResult and OutsideValidDateRange.
        /// </summary>
        public static string TraceBOMComponentCheckingValidDateRange()
        {
            return Manager.GetString("Trace_BOMComponent_CheckingValidDateRange", resourceCulture);
        }

        /// <summary>
        /// ValidityCondition check entry for BOMComponent.
        /// </summary>
        public static string TraceBOMComponentCheckingValidityCondition()
        {
            return Manager.GetString("Trace_BOMComponent_CheckingValidityCondition", resourceCulture);
        }

        /// <summary>
        /// FalseValidityConditionResult entry for BOMComponent.
        /// </summary>
        public static string TraceBOMComponentFalseValidityConditionResult()
        {
            return Manager.GetString("Trace_BOMComponent_FalseValidityConditionResult", resourceCulture);
        }

        /// <summary>
        /// OutsideValidDateRange entry for BOMComponent.
        /// </summary>
        public static string TraceBOMComponentOutsideValidDateRange()
        {
            return Manager.GetString("Trace_BOMComponent_OutsideValidDateRange", resourceCulture);
        }

        /// <summary>
        /// ChangeoverLogic (Evaluating, EvaluationResult, SetupTransition) and ChangeoverStep are
        /// separate prefixes.
        /// </summary>
        public static string TraceChangeoverLogicEvaluating()
        {
            return Manager.GetString("Trace_ChangeoverLogic_Evaluating", resourceCulture);
        }

        /// <summary>
        /// EvaluationResult entry of ChangeoverLogic.
        /// </summary>
        public static string TraceChangeoverLogicEvaluationResult()
        {
            return Manager.GetString("Trace_ChangeoverLogic_EvaluationResult", resourceCulture);
        }

        /// <summary>
        /// SetupTransition entry, the last ChangeoverLogic key.
        /// </summary>
        public static string TraceChangeoverLogicSetupTransition()
        {
            return Manager.GetString("Trace_ChangeoverLogic_SetupTransition", resourceCulture);
        }

        /// <summary>
        /// ChangeoverStep has Delaying, DelayingEpsilon, ResumingDelay and SuspendingDelay, the
        /// same suffixes DelayStep uses below, plus SavingIncurredSetupTime.
        /// </summary>
        public static string TraceChangeoverStepDelaying()
        {
            return Manager.GetString("Trace_ChangeoverStep_Delaying", resourceCulture);
        }

        /// <summary>
        /// The Epsilon variant is its own key, read instead of the plain Delaying entry above when
        /// a caller asks for it.
        /// </summary>
        public static string TraceChangeoverStepDelayingEpsilon()
        {
            return Manager.GetString("Trace_ChangeoverStep_DelayingEpsilon", resourceCulture);
        }

        /// <summary>
        /// ResumingDelay entry of ChangeoverStep.
        /// </summary>
        public static string TraceChangeoverStepResumingDelay()
        {
            return Manager.GetString("Trace_ChangeoverStep_ResumingDelay", resourceCulture);
        }

        /// <summary>
        /// SavingIncurredSetupTime has no DelayStep counterpart.
        /// </summary>
        public static string TraceChangeoverStepSavingIncurredSetupTime()
        {
            return Manager.GetString("Trace_ChangeoverStep_SavingIncurredSetupTime", resourceCulture);
        }

        /// <summary>
        /// SuspendingDelay entry of ChangeoverStep.
        /// </summary>
        public static string TraceChangeoverStepSuspendingDelay()
        {
            return Manager.GetString("Trace_ChangeoverStep_SuspendingDelay", resourceCulture);
        }

        /// <summary>
        /// Single ClearStatisticsStep entry.
        /// </summary>
        public static string TraceClearStatisticsStepClearingStatistics()
        {
            return Manager.GetString("Trace_ClearStatisticsStep_ClearingStatistics", resourceCulture);
        }

        /// <summary>
        /// CoarseStepping has three transfer messages: IntoStation, OntoLink and a plain To form.
        /// EndTransferStep below reuses the IntoStation and OntoLink endings under its own keys.
        /// </summary>
        public static string TraceCoarseSteppingEntityTransferredIntoStation()
        {
            return Manager.GetString("Trace_CoarseStepping_EntityTransferredIntoStation", resourceCulture);
        }

        /// <summary>
        /// OntoLink entry of CoarseStepping.
        /// </summary>
        public static string TraceCoarseSteppingEntityTransferredOntoLink()
        {
            return Manager.GetString("Trace_CoarseStepping_EntityTransferredOntoLink", resourceCulture);
        }

        /// <summary>
        /// The plain To form, the last CoarseStepping key.
        /// </summary>
        public static string TraceCoarseSteppingEntityTransferredTo()
        {
            return Manager.GetString("Trace_CoarseStepping_EntityTransferredTo", resourceCulture);
        }

        /// <summary>
        /// ConstraintLogic keys carry three segments before the message,
        /// Trace_ConstraintLogic_&lt;constraint kind&gt;_&lt;message&gt;. The kinds are
        /// ConditionExpressionConstraint, MaterialAvailabilityConstraint and
        /// ResourceAvailabilityConstraint.
        /// </summary>
        public static string TraceConstraintLogicConditionExpressionConstraintCheckingConstraint()
        {
            return Manager.GetString("Trace_ConstraintLogic_ConditionExpressionConstraint_CheckingConstraint", resourceCulture);
        }

        /// <summary>
        /// FinishedCheckingConstraint entry for ConditionExpressionConstraint.
        /// </summary>
        public static string TraceConstraintLogicConditionExpressionConstraintFinishedCheckingConstraint()
        {
            return Manager.GetString("Trace_ConstraintLogic_ConditionExpressionConstraint_FinishedCheckingConstraint", resourceCulture);
        }

        /// <summary>
        /// IsNotSatisfied entry for ConditionExpressionConstraint.
        /// </summary>
        public static string TraceConstraintLogicConditionExpressionConstraintIsNotSatisfied()
        {
            return Manager.GetString("Trace_ConstraintLogic_ConditionExpressionConstraint_IsNotSatisfied", resourceCulture);
        }

        /// <summary>
        /// MaterialAvailabilityConstraint has Backordering and RemovingBackorder as separate keys,
        /// alongside checking, not-satisfied and quantity entries.
        /// </summary>
        public static string TraceConstraintLogicMaterialAvailabilityConstraintBackordering()
        {
            return Manager.GetString("Trace_ConstraintLogic_MaterialAvailabilityConstraint_Backordering", resourceCulture);
        }

        /// <summary>
        /// Checking entry for MaterialAvailabilityConstraint.
        /// </summary>
        public static string TraceConstraintLogicMaterialAvailabilityConstraintCheckingConstraint()
        {
            return Manager.GetString("Trace_ConstraintLogic_MaterialAvailabilityConstraint_CheckingConstraint", resourceCulture);
        }

        /// <summary>
        /// IsNotSatisfied entry for MaterialAvailabilityConstraint.
        /// </summary>
        public static string TraceConstraintLogicMaterialAvailabilityConstraintIsNotSatisfied()
        {
            return Manager.GetString("Trace_ConstraintLogic_MaterialAvailabilityConstraint_IsNotSatisfied", resourceCulture);
        }

        /// <summary>
        /// Spelled QuantityIsNotPositiveNumber. Compare CreateStep's QuantityNotAPositiveNumber
        /// below; similar messages do not share a key spelling.
        /// </summary>
        public static string TraceConstraintLogicMaterialAvailabilityConstraintQuantityIsNotPositiveNumber()
        {
            return Manager.GetString("Trace_ConstraintLogic_MaterialAvailabilityConstraint_QuantityIsNotPositiveNumber", resourceCulture);
        }

        /// <summary>
        /// RemovingBackorder entry for MaterialAvailabilityConstraint.
        /// </summary>
        public static string TraceConstraintLogicMaterialAvailabilityConstraintRemovingBackorder()
        {
            return Manager.GetString("Trace_ConstraintLogic_MaterialAvailabilityConstraint_RemovingBackorder", resourceCulture);
        }

        /// <summary>
        /// ResourceAvailabilityConstraint has the largest set of entries, covering checking,
        /// finishing, emptiness, non-positive counts and several reasons availability is refused.
        /// </summary>
        public static string TraceConstraintLogicResourceAvailabilityConstraintCheckingConstraint()
        {
            return Manager.GetString("Trace_ConstraintLogic_ResourceAvailabilityConstraint_CheckingConstraint", resourceCulture);
        }

        /// <summary>
        /// CheckingResourceAvailability is separate from the CheckingConstraint entry above, and
        /// each has a matching Finished entry.
        /// </summary>
        public static string TraceConstraintLogicResourceAvailabilityConstraintCheckingResourceAvailability()
        {
            return Manager.GetString("Trace_ConstraintLogic_ResourceAvailabilityConstraint_CheckingResourceAvailability", resourceCulture);
        }

        /// <summary>
        /// EmptyResourceList entry for ResourceAvailabilityConstraint.
        /// </summary>
        public static string TraceConstraintLogicResourceAvailabilityConstraintEmptyResourceList()
        {
            return Manager.GetString("Trace_ConstraintLogic_ResourceAvailabilityConstraint_EmptyResourceList", resourceCulture);
        }

        /// <summary>
        /// The ExecutingOnEvaluatingSeizeRequestProcess key pairs with the
        /// OnEvaluatingSeizeRequestProcessReturnedFalse key further down.
        /// </summary>
        public static string TraceConstraintLogicResourceAvailabilityConstraintExecutingOnEvaluatingSeizeRequestProcess()
        {
            return Manager.GetString("Trace_ConstraintLogic_ResourceAvailabilityConstraint_ExecutingOnEvaluatingSeizeRequestProcess", resourceCulture);
        }

        /// <summary>
        /// FinishedCheckingConstraint entry for ResourceAvailabilityConstraint.
        /// </summary>
        public static string TraceConstraintLogicResourceAvailabilityConstraintFinishedCheckingConstraint()
        {
            return Manager.GetString("Trace_ConstraintLogic_ResourceAvailabilityConstraint_FinishedCheckingConstraint", resourceCulture);
        }

        /// <summary>
        /// FinishedCheckingResourceAvailability entry, the counterpart of
        /// CheckingResourceAvailability.
        /// </summary>
        public static string TraceConstraintLogicResourceAvailabilityConstraintFinishedCheckingResourceAvailability()
        {
            return Manager.GetString("Trace_ConstraintLogic_ResourceAvailabilityConstraint_FinishedCheckingResourceAvailability", resourceCulture);
        }

        /// <summary>
        /// InsufficientCapacityAvailable entry for ResourceAvailabilityConstraint.
        /// </summary>
        public static string TraceConstraintLogicResourceAvailabilityConstraintInsufficientCapacityAvailable()
        {
            return Manager.GetString("Trace_ConstraintLogic_ResourceAvailabilityConstraint_InsufficientCapacityAvailable", resourceCulture);
        }

        /// <summary>
        /// IsNotSatisfied entry for ResourceAvailabilityConstraint.
        /// </summary>
        public static string TraceConstraintLogicResourceAvailabilityConstraintIsNotSatisfied()
        {
            return Manager.GetString("Trace_ConstraintLogic_ResourceAvailabilityConstraint_IsNotSatisfied", resourceCulture);
        }

        /// <summary>
        /// NonPositiveNumberOfResources and NonPositiveUnitsPerResource are distinct keys for the
        /// two non-positive inputs.
        /// </summary>
        public static string TraceConstraintLogicResourceAvailabilityConstraintNonPositiveNumberOfResources()
        {
            return Manager.GetString("Trace_ConstraintLogic_ResourceAvailabilityConstraint_NonPositiveNumberOfResources", resourceCulture);
        }

        /// <summary>
        /// NonPositiveUnitsPerResource entry.
        /// </summary>
        public static string TraceConstraintLogicResourceAvailabilityConstraintNonPositiveUnitsPerResource()
        {
            return Manager.GetString("Trace_ConstraintLogic_ResourceAvailabilityConstraint_NonPositiveUnitsPerResource", resourceCulture);
        }

        /// <summary>
        /// Counterpart of the Executing... entry above, reporting a false return.
        /// </summary>
        public static string TraceConstraintLogicResourceAvailabilityConstraintOnEvaluatingSeizeRequestProcessReturnedFalse()
        {
            return Manager.GetString("Trace_ConstraintLogic_ResourceAvailabilityConstraint_OnEvaluatingSeizeRequestProcessReturnedFalse", resourceCulture);
        }

        /// <summary>
        /// ResourceSelectionConditionReturnedFalse entry for ResourceAvailabilityConstraint.
        /// </summary>
        public static string TraceConstraintLogicResourceAvailabilityConstraintResourceSelectionConditionReturnedFalse()
        {
            return Manager.GetString("Trace_ConstraintLogic_ResourceAvailabilityConstraint_ResourceSelectionConditionReturnedFalse", resourceCulture);
        }

        /// <summary>
        /// The two Stipulated... keys differ only in AllocationDependency versus ListRequirement.
        /// </summary>
        public static string TraceConstraintLogicResourceAvailabilityConstraintStipulatedResourceAllocationDependencyPreventingAvailability()
        {
            return Manager.GetString("Trace_ConstraintLogic_ResourceAvailabilityConstraint_StipulatedResourceAllocationDependencyPreventingAvailability", resourceCulture);
        }

        /// <summary>
        /// StipulatedResourceListRequirement variant, the last ResourceAvailabilityConstraint key.
        /// </summary>
        public static string TraceConstraintLogicResourceAvailabilityConstraintStipulatedResourceListRequirementPreventingAvailability()
        {
            return Manager.GetString("Trace_ConstraintLogic_ResourceAvailabilityConstraint_StipulatedResourceListRequirementPreventingAvailability", resourceCulture);
        }

        /// <summary>
        /// Single ConsumeStep entry, spelled QuantityIsNotPositiveNumber.
        /// </summary>
        public static string TraceConsumeStepQuantityIsNotPositiveNumber()
        {
            return Manager.GetString("Trace_ConsumeStep_QuantityIsNotPositiveNumber", resourceCulture);
        }

        /// <summary>
        /// CreateStep keys run through this method and SchedulingExecutionOfNewToken and
        /// UnconnectedCreatedExitPoint below. The qualified AddingStockRequirement key comes right
        /// after its base key.
        /// </summary>
        public static string TraceCreateStepAddingStockRequirement()
        {
            return Manager.GetString("Trace_CreateStep_AddingStockRequirement", resourceCulture);
        }

        /// <summary>
        /// Adds a qualifier segment to AddingStockRequirement and uses the wording
        /// NotAPositiveNumber.
        /// </summary>
        public static string TraceCreateStepAddingStockRequirementQuantityNotAPositiveNumber()
        {
            return Manager.GetString("Trace_CreateStep_AddingStockRequirement_QuantityNotAPositiveNumber", resourceCulture);
        }

        /// <summary>
        /// CreatedToken entry of CreateStep.
        /// </summary>
        public static string TraceCreateStepCreatedToken()
        {
            return Manager.GetString("Trace_CreateStep_CreatedToken", resourceCulture);
        }

        /// <summary>
        /// CreatingCopyObjects entry, alongside the CreatingNewObjects and CreatingNewTokens
        /// entries that follow.
        /// </summary>
        public static string TraceCreateStepCreatingCopyObjects()
        {
            return Manager.GetString("Trace_CreateStep_CreatingCopyObjects", resourceCulture);
        }

        /// <summary>
        /// CreatingNewObjects entry of CreateStep.
        /// </summary>
        public static string TraceCreateStepCreatingNewObjects()
        {
            return Manager.GetString("Trace_CreateStep_CreatingNewObjects", resourceCulture);
        }

        /// <summary>
        /// CreatingNewTokens entry of CreateStep.
        /// </summary>
        public static string TraceCreateStepCreatingNewTokens()
        {
            return Manager.GetString("Trace_CreateStep_CreatingNewTokens", resourceCulture);
        }

        /// <summary>
        /// EntityTypeIsNotSpecified entry of CreateStep.
        /// </summary>
        public static string TraceCreateStepEntityTypeIsNotSpecified()
        {
            return Manager.GetString("Trace_CreateStep_EntityTypeIsNotSpecified", resourceCulture);
        }

        /// <summary>
        /// Objects and Tokens have separate IsNotPositiveQuantity keys, a third spelling of the
        /// non-positive message.
        /// </summary>
        public static string TraceCreateStepNumberObjectsToCreateIsNotPositiveQuantity()
        {
            return Manager.GetString("Trace_CreateStep_NumberObjectsToCreateIsNotPositiveQuantity", resourceCulture);
        }

        /// <summary>
        /// Tokens counterpart of the Objects entry above.
        /// </summary>
        public static string TraceCreateStepNumberTokensToCreateIsNotPositiveQuantity()
        {
            return Manager.GetString("Trace_CreateStep_NumberTokensToCreateIsNotPositiveQuantity", resourceCulture);
        }

        /// <summary>
        /// OriginalEntityObjectToCopyIsNotSpecified entry of CreateStep.
        /// </summary>
        public static string TraceCreateStepOriginalEntityObjectToCopyIsNotSpecified()
        {
            return Manager.GetString("Trace_CreateStep_OriginalEntityObjectToCopyIsNotSpecified", resourceCulture);
        }

        /// <summary>
        /// SavingCreatedEntityReference entry of CreateStep.
        /// </summary>
        public static string TraceCreateStepSavingCreatedEntityReference()
        {
            return Manager.GetString("Trace_CreateStep_SavingCreatedEntityReference", resourceCulture);
        }

        /// <summary>
        /// SchedulingExecutionOfNewToken entry of CreateStep.
        /// </summary>
        public static string TraceCreateStepSchedulingExecutionOfNewToken()
        {
            return Manager.GetString("Trace_CreateStep_SchedulingExecutionOfNewToken", resourceCulture);
        }

        /// <summary>
        /// UnconnectedCreatedExitPoint, the last CreateStep key.
        /// </summary>
        public static string TraceCreateStepUnconnectedCreatedExitPoint()
        {
            return Manager.GetString("Trace_CreateStep_UnconnectedCreatedExitPoint", resourceCulture);
        }

        /// <summary>
        /// DecideStep has two deciding modes, Condition and Probability, and two outcome entries,
        /// DecisionIsFalse and DecisionIsTrue.
        /// </summary>
        public static string TraceDecideStepDecidingOnCondition()
        {
            return Manager.GetString("Trace_DecideStep_DecidingOnCondition", resourceCulture);
        }

        /// <summary>
        /// Probability mode entry of DecideStep.
        /// </summary>
        public static string TraceDecideStepDecidingOnProbability()
        {
            return Manager.GetString("Trace_DecideStep_DecidingOnProbability", resourceCulture);
        }

        /// <summary>
        /// DecisionIsFalse outcome entry.
        /// </summary>
        public static string TraceDecideStepDecisionIsFalse()
        {
            return Manager.GetString("Trace_DecideStep_DecisionIsFalse", resourceCulture);
        }

        /// <summary>
        /// DecisionIsTrue outcome entry.
        /// </summary>
        public static string TraceDecideStepDecisionIsTrue()
        {
            return Manager.GetString("Trace_DecideStep_DecisionIsTrue", resourceCulture);
        }

        /// <summary>
        /// DelayStep repeats ChangeoverStep's Delaying, DelayingEpsilon, ResumingDelay and
        /// SuspendingDelay suffixes under its own prefix and adds SkippingDelay.
        /// </summary>
        public static string TraceDelayStepDelaying()
        {
            return Manager.GetString("Trace_DelayStep_Delaying", resourceCulture);
        }

        /// <summary>
        /// DelayingEpsilon entry of DelayStep.
        /// </summary>
        public static string TraceDelayStepDelayingEpsilon()
        {
            return Manager.GetString("Trace_DelayStep_DelayingEpsilon", resourceCulture);
        }

        /// <summary>
        /// ResumingDelay entry of DelayStep.
        /// </summary>
        public static string TraceDelayStepResumingDelay()
        {
            return Manager.GetString("Trace_DelayStep_ResumingDelay", resourceCulture);
        }

        /// <summary>
        /// SkippingDelay has no ChangeoverStep counterpart.
        /// </summary>
        public static string TraceDelayStepSkippingDelay()
        {
            return Manager.GetString("Trace_DelayStep_SkippingDelay", resourceCulture);
        }

        /// <summary>
        /// SuspendingDelay entry of DelayStep.
        /// </summary>
        public static string TraceDelayStepSuspendingDelay()
        {
            return Manager.GetString("Trace_DelayStep_SuspendingDelay", resourceCulture);
        }

        /// <summary>
        /// DestroyStep has a destroying entry and a failure entry.
        /// </summary>
        public static string TraceDestroyStepDestroyingObject()
        {
            return Manager.GetString("Trace_DestroyStep_DestroyingObject", resourceCulture);
        }

        /// <summary>
        /// Failure entry of DestroyStep.
        /// </summary>
        public static string TraceDestroyStepFailedToDestroyObject()
        {
            return Manager.GetString("Trace_DestroyStep_FailedToDestroyObject", resourceCulture);
        }

        /// <summary>
        /// DisengageStep's four keys form a two-by-two set: disengaging or ignoring, each with or
        /// without the movement-rate assignment.
        /// </summary>
        public static string TraceDisengageStepEntityDisengaging()
        {
            return Manager.GetString("Trace_DisengageStep_EntityDisengaging", resourceCulture);
        }

        /// <summary>
        /// Disengaging with movement-rate assignment.
        /// </summary>
        public static string TraceDisengageStepEntityDisengagingWithMovementRateAssignment()
        {
            return Manager.GetString("Trace_DisengageStep_EntityDisengagingWithMovementRateAssignment", resourceCulture);
        }

        /// <summary>
        /// Ignoring the disengage attempt, without movement-rate assignment.
        /// </summary>
        public static string TraceDisengageStepIgnoringDisengageAttempt()
        {
            return Manager.GetString("Trace_DisengageStep_IgnoringDisengageAttempt", resourceCulture);
        }

        /// <summary>
        /// Ignoring the disengage attempt, but with movement-rate assignment.
        /// </summary>
        public static string TraceDisengageStepIgnoringDisengageAttemptButDoingMovementRateAssignment()
        {
            return Manager.GetString("Trace_DisengageStep_IgnoringDisengageAttemptButDoingMovementRateAssignment", resourceCulture);
        }

        /// <summary>
        /// DelayingForUnloadTime entry, the first DropoffStep key.
        /// </summary>
        public static string TraceDropoffStepDelayingForUnloadTime()
        {
            return Manager.GetString("Trace_DropoffStep_DelayingForUnloadTime", resourceCulture);
        }

        /// <summary>
        /// The plain DropoffFailed key is separate from its two qualified variants,
        /// NoEligibleDropoffRequests and UnableToDetermineNodeLocation, which add a fourth segment.
        /// </summary>
        public static string TraceDropoffStepDropoffFailed()
        {
            return Manager.GetString("Trace_DropoffStep_DropoffFailed", resourceCulture);
        }

        /// <summary>
        /// NoEligibleDropoffRequests variant of DropoffFailed.
        /// </summary>
        public static string TraceDropoffStepDropoffFailedNoEligibleDropoffRequests()
        {
            return Manager.GetString("Trace_DropoffStep_DropoffFailed_NoEligibleDropoffRequests", resourceCulture);
        }

        /// <summary>
        /// UnableToDetermineNodeLocation variant of DropoffFailed.
        /// </summary>
        public static string TraceDropoffStepDropoffFailedUnableToDetermineNodeLocation()
        {
            return Manager.GetString("Trace_DropoffStep_DropoffFailed_UnableToDetermineNodeLocation", resourceCulture);
        }

        /// <summary>
        /// DropoffIsBlocked entry of DropoffStep.
        /// </summary>
        public static string TraceDropoffStepDropoffIsBlocked()
        {
            return Manager.GetString("Trace_DropoffStep_DropoffIsBlocked", resourceCulture);
        }

        /// <summary>
        /// DroppingOffRider, the last DropoffStep key.
        /// </summary>
        public static string TraceDropoffStepDroppingOffRider()
        {
            return Manager.GetString("Trace_DropoffStep_DroppingOffRider", resourceCulture);
        }

        /// <summary>
        /// EndActivityStep splits one message into MultipleBatches and SingleBatch keys, so a
        /// caller chooses the wording by choosing the method.
        /// </summary>
        public static string TraceEndActivityStepEntityEndingActivityBatchMultipleBatches()
        {
            return Manager.GetString("Trace_EndActivityStep_EntityEndingActivityBatch_MultipleBatches", resourceCulture);
        }

        /// <summary>
        /// SingleBatch counterpart of the MultipleBatches entry.
        /// </summary>
        public static string TraceEndActivityStepEntityEndingActivityBatchSingleBatch()
        {
            return Manager.GetString("Trace_EndActivityStep_EntityEndingActivityBatch_SingleBatch", resourceCulture);
        }

        /// <summary>
        /// EndOperationStep has Bad and Good variants as separate keys.
        /// </summary>
        public static string TraceEndOperationStepEndingBadOperation()
        {
            return Manager.GetString("Trace_EndOperationStep_EndingBadOperation", resourceCulture);
        }

        /// <summary>
        /// Good variant of EndOperationStep.
        /// </summary>
        public static string TraceEndOperationStepEndingGoodOperation()
        {
            return Manager.GetString("Trace_EndOperationStep_EndingGoodOperation", resourceCulture);
        }

        /// <summary>
        /// Single EndRunStep entry.
        /// </summary>
        public static string TraceEndRunStepEndingRun()
        {
            return Manager.GetString("Trace_EndRunStep_EndingRun", resourceCulture);
        }

        /// <summary>
        /// Counterpart of the BeginStep ProcessExecutionStarted entry.
        /// </summary>
        public static string TraceEndStepProcessExecutionEnded()
        {
            return Manager.GetString("Trace_EndStep_ProcessExecutionEnded", resourceCulture);
        }

        /// <summary>
        /// EndTransferStep reuses the IntoStation and OntoLink endings from CoarseStepping under
        /// its own prefix.
        /// </summary>
        public static string TraceEndTransferStepEndingTransferIntoStation()
        {
            return Manager.GetString("Trace_EndTransferStep_EndingTransferIntoStation", resourceCulture);
        }

        /// <summary>
        /// OntoLink entry of EndTransferStep.
        /// </summary>
        public static string TraceEndTransferStepEndingTransferOntoLink()
        {
            return Manager.GetString("Trace_EndTransferStep_EndingTransferOntoLink", resourceCulture);
        }

        /// <summary>
        /// FiringTransferEvents entry of EndTransferStep.
        /// </summary>
        public static string TraceEndTransferStepFiringTransferEvents()
        {
            return Manager.GetString("Trace_EndTransferStep_FiringTransferEvents", resourceCulture);
        }

        /// <summary>
        /// The plain IgnoringEndTransfer key and the ForFlowingOntoLink variant below are distinct
        /// entries.
        /// </summary>
        public static string TraceEndTransferStepIgnoringEndTransfer()
        {
            return Manager.GetString("Trace_EndTransferStep_IgnoringEndTransfer", resourceCulture);
        }

        /// <summary>
        /// ForFlowingOntoLink variant of IgnoringEndTransfer.
        /// </summary>
        public static string TraceEndTransferStepIgnoringEndTransferForFlowingOntoLink()
        {
            return Manager.GetString("Trace_EndTransferStep_IgnoringEndTransferForFlowingOntoLink", resourceCulture);
        }

        /// <summary>
        /// This key and the next differ only by a trailing 1. Each method reads its own entry, so
        /// the two texts are independent.
        /// </summary>
        public static string TraceEngageStepEntityEngagingWithCellBoundary()
        {
            return Manager.GetString("Trace_EngageStep_EntityEngagingWithCellBoundary", resourceCulture);
        }

        /// <summary>
        /// Reads the key ending in 1, a separate entry from the one above.
        /// </summary>
        public static string TraceEngageStepEntityEngagingWithCellBoundary1()
        {
            return Manager.GetString("Trace_EngageStep_EntityEngagingWithCellBoundary1", resourceCulture);
        }

        /// <summary>
        /// EntityEngagingWithLinkPosition entry of EngageStep.
        /// </summary>
        public static string TraceEngageStepEntityEngagingWithLinkPosition()
        {
            return Manager.GetString("Trace_EngageStep_EntityEngagingWithLinkPosition", resourceCulture);
        }

        /// <summary>
        /// IgnoringEngageAttempt entry of EngageStep.
        /// </summary>
        public static string TraceEngageStepIgnoringEngageAttempt()
        {
            return Manager.GetString("Trace_EngageStep_IgnoringEngageAttempt", resourceCulture);
        }

        /// <summary>
        /// WaitingToAlignWithCellBoundary, the last EngageStep key.
        /// </summary>
        public static string TraceEngageStepWaitingToAlignWithCellBoundary()
        {
            return Manager.GetString("Trace_EngageStep_WaitingToAlignWithCellBoundary", resourceCulture);
        }

        /// <summary>
        /// Single EntityRouteRequest entry.
        /// </summary>
        public static string TraceEntityRouteRequestEmptyNodeList()
        {
            return Manager.GetString("Trace_EntityRouteRequest_EmptyNodeList", resourceCulture);
        }

        /// <summary>
        /// ExecuteStep has an executing entry and a scheduling entry under separate keys.
        /// </summary>
        public static string TraceExecuteStepExecutingProcess()
        {
            return Manager.GetString("Trace_ExecuteStep_ExecutingProcess", resourceCulture);
        }

        /// <summary>
        /// Scheduling entry of ExecuteStep.
        /// </summary>
        public static string TraceExecuteStepSchedulingExecutionOfProcess()
        {
            return Manager.GetString("Trace_ExecuteStep_SchedulingExecutionOfProcess", resourceCulture);
        }

        /// <summary>
        /// FailureElement has five entries: adding a pending occurrence, ending, ignoring an end
        /// attempt, a pending-count message and starting.
        /// </summary>
        public static string TraceFailureElementAddingPendingFailureOccurrence()
        {
            return Manager.GetString("Trace_FailureElement_AddingPendingFailureOccurrence", resourceCulture);
        }

        /// <summary>
        /// EndingFailureOccurrence entry of FailureElement.
        /// </summary>
        public static string TraceFailureElementEndingFailureOccurrence()
        {
            return Manager.GetString("Trace_FailureElement_EndingFailureOccurrence", resourceCulture);
        }

        /// <summary>
        /// IgnoringAttemptToEndFailureOccurrence entry of FailureElement.
        /// </summary>
        public static string TraceFailureElementIgnoringAttemptToEndFailureOccurrence()
        {
            return Manager.GetString("Trace_FailureElement_IgnoringAttemptToEndFailureOccurrence", resourceCulture);
        }

        /// <summary>
        /// Unlike its siblings, this key ends in Message.
        /// </summary>
        public static string TraceFailureElementNumberPendingFailureOccurrencesMessage()
        {
            return Manager.GetString("Trace_FailureElement_NumberPendingFailureOccurrencesMessage", resourceCulture);
        }

        /// <summary>
        /// StartingFailureOccurrence entry of FailureElement.
        /// </summary>
        public static string TraceFailureElementStartingFailureOccurrence()
        {
            return Manager.GetString("Trace_FailureElement_StartingFailureOccurrence", resourceCulture);
        }

        /// <summary>
        /// SavingIndexFound entry, the first FindStep key.
        /// </summary>
        public static string TraceFindStepSavingIndexFound()
        {
            return Manager.GetString("Trace_FindStep_SavingIndexFound", resourceCulture);
        }

        /// <summary>
        /// FindStep uses three search types, Condition, MaximizeExpression and MinimizeExpression.
        /// Each has a base key plus IndexResultFound and NoIndexResultFound variants, nine keys in
        /// all.
        /// </summary>
        public static string TraceFindStepSearchTypeCondition()
        {
            return Manager.GetString("Trace_FindStep_SearchTypeCondition", resourceCulture);
        }

        /// <summary>
        /// IndexResultFound variant for the Condition search type.
        /// </summary>
        public static string TraceFindStepSearchTypeConditionIndexResultFound()
        {
            return Manager.GetString("Trace_FindStep_SearchTypeCondition_IndexResultFound", resourceCulture);
        }

        /// <summary>
        /// NoIndexResultFound variant for the Condition search type.
        /// </summary>
        public static string TraceFindStepSearchTypeConditionNoIndexResultFound()
        {
            return Manager.GetString("Trace_FindStep_SearchTypeCondition_NoIndexResultFound", resourceCulture);
        }

        /// <summary>
        /// Base key for the MaximizeExpression search type.
        /// </summary>
        public static string TraceFindStepSearchTypeMaximizeExpression()
        {
            return Manager.GetString("Trace_FindStep_SearchTypeMaximizeExpression", resourceCulture);
        }

        /// <summary>
        /// IndexResultFound variant for MaximizeExpression.
        /// </summary>
        public static string TraceFindStepSearchTypeMaximizeExpressionIndexResultFound()
        {
            return Manager.GetString("Trace_FindStep_SearchTypeMaximizeExpression_IndexResultFound", resourceCulture);
        }

        /// <summary>
        /// NoIndexResultFound variant for MaximizeExpression.
        /// </summary>
        public static string TraceFindStepSearchTypeMaximizeExpressionNoIndexResultFound()
        {
            return Manager.GetString("Trace_FindStep_SearchTypeMaximizeExpression_NoIndexResultFound", resourceCulture);
        }

        /// <summary>
        /// Base key for the MinimizeExpression search type.
        /// </summary>
        public static string TraceFindStepSearchTypeMinimizeExpression()
        {
            return Manager.GetString("Trace_FindStep_SearchTypeMinimizeExpression", resourceCulture);
        }

        /// <summary>
        /// IndexResultFound variant for MinimizeExpression.
        /// </summary>
        public static string TraceFindStepSearchTypeMinimizeExpressionIndexResultFound()
        {
            return Manager.GetString("Trace_FindStep_SearchTypeMinimizeExpression_IndexResultFound", resourceCulture);
        }

        /// <summary>
        /// NoIndexResultFound variant for MinimizeExpression.
        /// </summary>
        public static string TraceFindStepSearchTypeMinimizeExpressionNoIndexResultFound()
        {
            return Manager.GetString("Trace_FindStep_SearchTypeMinimizeExpression_NoIndexResultFound", resourceCulture);
        }

        /// <summary>
        /// The FoundExit and NotFoundExit entries are separate keys for the two ways a token can
        /// leave.
        /// </summary>
        public static string TraceFindStepTokenSentToFoundExit()
        {
            return Manager.GetString("Trace_FindStep_TokenSentToFoundExit", resourceCulture);
        }

        /// <summary>
        /// NotFoundExit counterpart of the FoundExit entry.
        /// </summary>
        public static string TraceFindStepTokenSentToNotFoundExit()
        {
            return Manager.GetString("Trace_FindStep_TokenSentToNotFoundExit", resourceCulture);
        }

        /// <summary>
        /// UsingIndexVariable, the last FindStep key.
        /// </summary>
        public static string TraceFindStepUsingIndexVariable()
        {
            return Manager.GetString("Trace_FindStep_UsingIndexVariable", resourceCulture);
        }

        /// <summary>
        /// Single FireStep entry.
        /// </summary>
        public static string TraceFireStepFiringEvent()
        {
            return Manager.GetString("Trace_FireStep_FiringEvent", resourceCulture);
        }

        /// <summary>
        /// Single InsertStep entry. Like every accessor here, it repeats the lookup on each call.
        /// </summary>
        public static string TraceInsertStepInsertedObject()
        {
            return Manager.GetString("Trace_InsertStep_InsertedObject", resourceCulture);
        }
    }
}
