/*
 * Exposes one static accessor for each localized text entry in the Station,
 * SteeringBehaviorProperty, Step, StepDescription, Stipulate, Stock and Storage groups. Every
 * accessor passes a fixed key string and the class-wide resourceCulture to Manager.GetString and
 * returns that lookup's result unchanged. None of them keeps any state of its own, so every call
 * repeats the lookup and uses whatever culture resourceCulture holds at that moment. All but one
 * accessor name is its key with the underscores removed. The accessors are independent of one
 * another and may be called in any order.
 */
namespace Localization {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class ResourceStrings {
        
        /// <summary>
        /// Returns the entry stored under Station_ContentsRankingRule_DisplayName. The method name
        /// is simply the key with its underscores stripped, a convention nearly every accessor
        /// below follows. Renaming a method therefore leaves the stored resource untouched, but
        /// editing the quoted key changes which entry is read.
        /// </summary>
        public static string StationContentsRankingRuleDisplayName() {
            // The resourceCulture argument is evaluated on every call rather than captured once.
            // If that field is reassigned between two calls, the same accessor can return text for
            // two different cultures.
            return Manager.GetString("Station_ContentsRankingRule_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// CostPerUse has two separate entries, this Description and the DisplayName read just
        /// below. Updating the text of one leaves the other as it was.
        /// </summary>
        public static string StationCostPerUseDescription() {
            // The lookup result is returned with no trimming, formatting or fallback. Whatever
            // Manager.GetString yields for this key and culture is exactly what the caller
            // receives.
            return Manager.GetString("Station_CostPerUse_Description", resourceCulture);
        }
        
        public static string StationCostPerUseDisplayName() {
            return Manager.GetString("Station_CostPerUse_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// CostRateParameter, CostState and CurrentCapacity each expose only a _Description key in
        /// this group. No DisplayName accessor exists for these members here.
        /// </summary>
        public static string StationCostRateParameterDescription() {
            return Manager.GetString("Station_CostRateParameter_Description", resourceCulture);
        }
        
        public static string StationCostStateDescription() {
            return Manager.GetString("Station_CostState_Description", resourceCulture);
        }
        
        /// <summary>
        /// CurrentCapacity and InitialCapacity, read further down, use unrelated keys. No text is
        /// derived from the other, so each must be maintained in the resources on its own.
        /// </summary>
        public static string StationCurrentCapacityDescription() {
            return Manager.GetString("Station_CurrentCapacity_Description", resourceCulture);
        }
        
        /// <summary>
        /// Station_Entered_Description and Station_Exited_Description are separate keys. They are
        /// also distinct from the NumberEntered and NumberExited counter descriptions that follow.
        /// </summary>
        public static string StationEnteredDescription() {
            return Manager.GetString("Station_Entered_Description", resourceCulture);
        }
        
        /// <summary>
        /// EntryDynamicSelectionRule is a Description/DisplayName pair read from two keys that
        /// share the Station_EntryDynamicSelectionRule_ stem.
        /// </summary>
        public static string StationEntryDynamicSelectionRuleDescription() {
            return Manager.GetString("Station_EntryDynamicSelectionRule_Description", resourceCulture);
        }
        
        public static string StationEntryDynamicSelectionRuleDisplayName() {
            return Manager.GetString("Station_EntryDynamicSelectionRule_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// EntryQueue has a description entry only. Its key shares the Station_Entry stem with the
        /// selection and ranking entries around it, but it is looked up independently.
        /// </summary>
        public static string StationEntryQueueDescription() {
            return Manager.GetString("Station_EntryQueue_Description", resourceCulture);
        }
        
        /// <summary>
        /// EntryRankingExpression and EntryRankingRule make up two separate pairs, four keys in
        /// all. Swapping Expression and Rule in a key string would make the accessor read a
        /// neighbouring entry.
        /// </summary>
        public static string StationEntryRankingExpressionDescription() {
            return Manager.GetString("Station_EntryRankingExpression_Description", resourceCulture);
        }
        
        public static string StationEntryRankingExpressionDisplayName() {
            return Manager.GetString("Station_EntryRankingExpression_DisplayName", resourceCulture);
        }
        
        public static string StationEntryRankingRuleDescription() {
            return Manager.GetString("Station_EntryRankingRule_Description", resourceCulture);
        }
        
        public static string StationEntryRankingRuleDisplayName() {
            return Manager.GetString("Station_EntryRankingRule_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// This is the counterpart of StationEnteredDescription above. It reads its own key and
        /// shares nothing with it at run time.
        /// </summary>
        public static string StationExitedDescription() {
            return Manager.GetString("Station_Exited_Description", resourceCulture);
        }
        
        /// <summary>
        /// HoldingCostRate is the only cost-related member in the Station group with both a
        /// Description and a DisplayName entry besides CostPerUse and ParentCostCenter.
        /// </summary>
        public static string StationHoldingCostRateDescription() {
            return Manager.GetString("Station_HoldingCostRate_Description", resourceCulture);
        }
        
        public static string StationHoldingCostRateDisplayName() {
            return Manager.GetString("Station_HoldingCostRate_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// InitialCapacity is a Description/DisplayName pair. CurrentCapacity above has only a
        /// description.
        /// </summary>
        public static string StationInitialCapacityDescription() {
            return Manager.GetString("Station_InitialCapacity_Description", resourceCulture);
        }
        
        public static string StationInitialCapacityDisplayName() {
            return Manager.GetString("Station_InitialCapacity_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// NumberBalked, NumberEntered, NumberExited, NumberReneged and NumberTransferringOut are
        /// five Description-only accessors. Each is backed by a key ending in _Description.
        /// </summary>
        public static string StationNumberBalkedDescription() {
            return Manager.GetString("Station_NumberBalked_Description", resourceCulture);
        }
        
        public static string StationNumberEnteredDescription() {
            return Manager.GetString("Station_NumberEntered_Description", resourceCulture);
        }
        
        public static string StationNumberExitedDescription() {
            return Manager.GetString("Station_NumberExited_Description", resourceCulture);
        }
        
        public static string StationNumberRenegedDescription() {
            return Manager.GetString("Station_NumberReneged_Description", resourceCulture);
        }
        
        /// <summary>
        /// TransferringOut is spelled out in both the key and the method name. Any change to the
        /// key must match the resource entry's name exactly.
        /// </summary>
        public static string StationNumberTransferringOutDescription() {
            return Manager.GetString("Station_NumberTransferringOut_Description", resourceCulture);
        }
        
        /// <summary>
        /// OnBalkedEnteringProcess is a Description/DisplayName pair. The stem is repeated verbatim
        /// in both keys.
        /// </summary>
        public static string StationOnBalkedEnteringProcessDescription() {
            return Manager.GetString("Station_OnBalkedEnteringProcess_Description", resourceCulture);
        }
        
        public static string StationOnBalkedEnteringProcessDisplayName() {
            return Manager.GetString("Station_OnBalkedEnteringProcess_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// OnRenegedProcess is a pair of its own, separate from the NumberReneged counter
        /// description and from the Renege* entries further down.
        /// </summary>
        public static string StationOnRenegedProcessDescription() {
            return Manager.GetString("Station_OnRenegedProcess_Description", resourceCulture);
        }
        
        public static string StationOnRenegedProcessDisplayName() {
            return Manager.GetString("Station_OnRenegedProcess_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// ParentCostCenter is read as a Description/DisplayName pair like the other paired Station
        /// members.
        /// </summary>
        public static string StationParentCostCenterDescription() {
            return Manager.GetString("Station_ParentCostCenter_Description", resourceCulture);
        }
        
        public static string StationParentCostCenterDisplayName() {
            return Manager.GetString("Station_ParentCostCenter_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The Redirect entries form three pairs, ExternalNodeName, LocationType and StationName,
        /// making six keys. Each key repeats the Station_Redirect stem.
        /// </summary>
        public static string StationRedirectExternalNodeNameDescription() {
            return Manager.GetString("Station_RedirectExternalNodeName_Description", resourceCulture);
        }
        
        public static string StationRedirectExternalNodeNameDisplayName() {
            return Manager.GetString("Station_RedirectExternalNodeName_DisplayName", resourceCulture);
        }
        
        public static string StationRedirectLocationTypeDescription() {
            return Manager.GetString("Station_RedirectLocationType_Description", resourceCulture);
        }
        
        public static string StationRedirectLocationTypeDisplayName() {
            return Manager.GetString("Station_RedirectLocationType_DisplayName", resourceCulture);
        }
        
        public static string StationRedirectStationNameDescription() {
            return Manager.GetString("Station_RedirectStationName_Description", resourceCulture);
        }
        
        public static string StationRedirectStationNameDisplayName() {
            return Manager.GetString("Station_RedirectStationName_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The Renege entries run from here through StationRenegeWaitDurationDisplayName. Seven
        /// members, ConditionOrProbability, DecisionType, TriggeringEventName, Triggers,
        /// TriggerStartBoundary, TriggerType and WaitDuration, each have a Description and a
        /// DisplayName, for fourteen accessors.
        /// </summary>
        public static string StationRenegeConditionOrProbabilityDescription() {
            return Manager.GetString("Station_RenegeConditionOrProbability_Description", resourceCulture);
        }
        
        public static string StationRenegeConditionOrProbabilityDisplayName() {
            return Manager.GetString("Station_RenegeConditionOrProbability_DisplayName", resourceCulture);
        }
        
        public static string StationRenegeDecisionTypeDescription() {
            return Manager.GetString("Station_RenegeDecisionType_Description", resourceCulture);
        }
        
        public static string StationRenegeDecisionTypeDisplayName() {
            return Manager.GetString("Station_RenegeDecisionType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// TriggeringEventName, Triggers, TriggerStartBoundary and TriggerType share a long common
        /// stem. A slip in the part after Renege in any key string could select a neighbouring
        /// entry instead.
        /// </summary>
        public static string StationRenegeTriggeringEventNameDescription() {
            return Manager.GetString("Station_RenegeTriggeringEventName_Description", resourceCulture);
        }
        
        public static string StationRenegeTriggeringEventNameDisplayName() {
            return Manager.GetString("Station_RenegeTriggeringEventName_DisplayName", resourceCulture);
        }
        
        public static string StationRenegeTriggersDescription() {
            return Manager.GetString("Station_RenegeTriggers_Description", resourceCulture);
        }
        
        public static string StationRenegeTriggersDisplayName() {
            return Manager.GetString("Station_RenegeTriggers_DisplayName", resourceCulture);
        }
        
        public static string StationRenegeTriggerStartBoundaryDescription() {
            return Manager.GetString("Station_RenegeTriggerStartBoundary_Description", resourceCulture);
        }
        
        public static string StationRenegeTriggerStartBoundaryDisplayName() {
            return Manager.GetString("Station_RenegeTriggerStartBoundary_DisplayName", resourceCulture);
        }
        
        public static string StationRenegeTriggerTypeDescription() {
            return Manager.GetString("Station_RenegeTriggerType_Description", resourceCulture);
        }
        
        public static string StationRenegeTriggerTypeDisplayName() {
            return Manager.GetString("Station_RenegeTriggerType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// WaitDuration is the last Renege pair. It reads Station_RenegeWaitDuration_Description
        /// here and the matching _DisplayName key below.
        /// </summary>
        public static string StationRenegeWaitDurationDescription() {
            return Manager.GetString("Station_RenegeWaitDuration_Description", resourceCulture);
        }
        
        public static string StationRenegeWaitDurationDisplayName() {
            return Manager.GetString("Station_RenegeWaitDuration_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// TransferInState is the final Station entry and is Description-only. It is unrelated to
        /// the NumberTransferringOut key despite the similar wording.
        /// </summary>
        public static string StationTransferInStateDescription() {
            return Manager.GetString("Station_TransferInState_Description", resourceCulture);
        }
        
        /// <summary>
        /// SteeringBehaviorProperty uses the suffix set ClassName, LongDescription and
        /// ShortDescription. This differs from the Description/DisplayName pairs of the Station
        /// group, and StockReservationProperty below reuses the same set.
        /// </summary>
        public static string SteeringBehaviorPropertyClassName() {
            return Manager.GetString("SteeringBehaviorProperty_ClassName", resourceCulture);
        }
        
        public static string SteeringBehaviorPropertyLongDescription() {
            return Manager.GetString("SteeringBehaviorProperty_LongDescription", resourceCulture);
        }
        
        public static string SteeringBehaviorPropertyShortDescription() {
            return Manager.GetString("SteeringBehaviorProperty_ShortDescription", resourceCulture);
        }
        
        /// <summary>
        /// The Step_ColorProperty keys end in _Description and _Name, not _DisplayName. The
        /// accessor below is therefore called StepColorPropertyName.
        /// </summary>
        public static string StepColorPropertyDescription() {
            return Manager.GetString("Step_ColorProperty_Description", resourceCulture);
        }
        
        public static string StepColorPropertyName() {
            return Manager.GetString("Step_ColorProperty_Name", resourceCulture);
        }
        
        /// <summary>
        /// Step Entry and Step Exit are two Description/DisplayName pairs under the Step_ prefix.
        /// They are separate from Station_Entered and Station_Exited.
        /// </summary>
        public static string StepEntryDescription() {
            return Manager.GetString("Step_Entry_Description", resourceCulture);
        }
        
        public static string StepEntryDisplayName() {
            return Manager.GetString("Step_Entry_DisplayName", resourceCulture);
        }
        
        public static string StepExitDescription() {
            return Manager.GetString("Step_Exit_Description", resourceCulture);
        }
        
        public static string StepExitDisplayName() {
            return Manager.GetString("Step_Exit_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The TraceLevel pair uses _Description and _Property as suffixes. The method name
        /// StepTraceLevelProperty mirrors the second key.
        /// </summary>
        public static string StepTraceLevelDescription() {
            return Manager.GetString("Step_TraceLevel_Description", resourceCulture);
        }
        
        public static string StepTraceLevelProperty() {
            return Manager.GetString("Step_TraceLevel_Property", resourceCulture);
        }
        
        /// <summary>
        /// StepDefinition_ClassName has a single-underscore key, like StepInstance_ClassName
        /// further down.
        /// </summary>
        public static string StepDefinitionClassName() {
            return Manager.GetString("StepDefinition_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// The StepDescription block runs from AddRow to Wait in alphabetical order, 72 accessors
        /// in all. Each reads StepDescription_ followed by the rest of its own method name, so
        /// adding a step text means adding both the resource key and an accessor named to match it.
        /// </summary>
        public static string StepDescriptionAddRow() {
            return Manager.GetString("StepDescription_AddRow", resourceCulture);
        }
        
        /// <summary>
        /// AddStock, RemoveStock and ReserveStock are step texts under StepDescription_. They are
        /// separate from the Stock_, StockQuant_ and StockReservation_ entries near the end.
        /// </summary>
        public static string StepDescriptionAddStock() {
            return Manager.GetString("StepDescription_AddStock", resourceCulture);
        }
        
        /// <summary>
        /// AddStorageLocations and RemoveStorageLocations are independent keys. Neither text is
        /// built from the other.
        /// </summary>
        public static string StepDescriptionAddStorageLocations() {
            return Manager.GetString("StepDescription_AddStorageLocations", resourceCulture);
        }
        
        public static string StepDescriptionAllocate() {
            return Manager.GetString("StepDescription_Allocate", resourceCulture);
        }
        
        public static string StepDescriptionArrive() {
            return Manager.GetString("StepDescription_Arrive", resourceCulture);
        }
        
        public static string StepDescriptionAssign() {
            return Manager.GetString("StepDescription_Assign", resourceCulture);
        }
        
        public static string StepDescriptionBatch() {
            return Manager.GetString("StepDescription_Batch", resourceCulture);
        }
        
        public static string StepDescriptionChangeover() {
            return Manager.GetString("StepDescription_Changeover", resourceCulture);
        }
        
        public static string StepDescriptionClearStatistics() {
            return Manager.GetString("StepDescription_ClearStatistics", resourceCulture);
        }
        
        public static string StepDescriptionConsume() {
            return Manager.GetString("StepDescription_Consume", resourceCulture);
        }
        
        public static string StepDescriptionCreate() {
            return Manager.GetString("StepDescription_Create", resourceCulture);
        }
        
        public static string StepDescriptionDecide() {
            return Manager.GetString("StepDescription_Decide", resourceCulture);
        }
        
        public static string StepDescriptionDelay() {
            return Manager.GetString("StepDescription_Delay", resourceCulture);
        }
        
        public static string StepDescriptionDestroy() {
            return Manager.GetString("StepDescription_Destroy", resourceCulture);
        }
        
        public static string StepDescriptionDisengage() {
            return Manager.GetString("StepDescription_Disengage", resourceCulture);
        }
        
        public static string StepDescriptionDropoff() {
            return Manager.GetString("StepDescription_Dropoff", resourceCulture);
        }
        
        /// <summary>
        /// EndActivity and StartActivity, and likewise EndOperation and StartOperation, each have
        /// their own key. Their texts are maintained separately.
        /// </summary>
        public static string StepDescriptionEndActivity() {
            return Manager.GetString("StepDescription_EndActivity", resourceCulture);
        }
        
        public static string StepDescriptionEndOperation() {
            return Manager.GetString("StepDescription_EndOperation", resourceCulture);
        }
        
        /// <summary>
        /// EndRun and RestartRun are distinct entries that share only the Run ending.
        /// </summary>
        public static string StepDescriptionEndRun() {
            return Manager.GetString("StepDescription_EndRun", resourceCulture);
        }
        
        public static string StepDescriptionEndTransfer() {
            return Manager.GetString("StepDescription_EndTransfer", resourceCulture);
        }
        
        /// <summary>
        /// Engage and Disengage are looked up separately. Disengage is not built from the Engage
        /// text.
        /// </summary>
        public static string StepDescriptionEngage() {
            return Manager.GetString("StepDescription_Engage", resourceCulture);
        }
        
        public static string StepDescriptionExecute() {
            return Manager.GetString("StepDescription_Execute", resourceCulture);
        }
        
        public static string StepDescriptionFail() {
            return Manager.GetString("StepDescription_Fail", resourceCulture);
        }
        
        public static string StepDescriptionFind() {
            return Manager.GetString("StepDescription_Find", resourceCulture);
        }
        
        public static string StepDescriptionFire() {
            return Manager.GetString("StepDescription_Fire", resourceCulture);
        }
        
        public static string StepDescriptionInsert() {
            return Manager.GetString("StepDescription_Insert", resourceCulture);
        }
        
        public static string StepDescriptionInterrupt() {
            return Manager.GetString("StepDescription_Interrupt", resourceCulture);
        }
        
        public static string StepDescriptionMove() {
            return Manager.GetString("StepDescription_Move", resourceCulture);
        }
        
        public static string StepDescriptionNotify() {
            return Manager.GetString("StepDescription_Notify", resourceCulture);
        }
        
        /// <summary>
        /// NotifyConstraint reads its own key. It does not extend or reuse the
        /// StepDescription_Notify entry just above.
        /// </summary>
        public static string StepDescriptionNotifyConstraint() {
            return Manager.GetString("StepDescription_NotifyConstraint", resourceCulture);
        }
        
        /// <summary>
        /// Park and UnPark keep the same capitalisation in the key as in the method name. The key
        /// is StepDescription_UnPark, with an upper-case P.
        /// </summary>
        public static string StepDescriptionPark() {
            return Manager.GetString("StepDescription_Park", resourceCulture);
        }
        
        public static string StepDescriptionPickup() {
            return Manager.GetString("StepDescription_Pickup", resourceCulture);
        }
        
        public static string StepDescriptionPlanVisit() {
            return Manager.GetString("StepDescription_PlanVisit", resourceCulture);
        }
        
        public static string StepDescriptionProduce() {
            return Manager.GetString("StepDescription_Produce", resourceCulture);
        }
        
        public static string StepDescriptionRelease() {
            return Manager.GetString("StepDescription_Release", resourceCulture);
        }
        
        /// <summary>
        /// Remove, RemoveRows, RemoveStock and RemoveStorageLocations are four different keys with
        /// a common stem.
        /// </summary>
        public static string StepDescriptionRemove() {
            return Manager.GetString("StepDescription_Remove", resourceCulture);
        }
        
        public static string StepDescriptionRemoveRows() {
            return Manager.GetString("StepDescription_RemoveRows", resourceCulture);
        }
        
        public static string StepDescriptionRemoveStock() {
            return Manager.GetString("StepDescription_RemoveStock", resourceCulture);
        }
        
        public static string StepDescriptionRemoveStorageLocations() {
            return Manager.GetString("StepDescription_RemoveStorageLocations", resourceCulture);
        }
        
        public static string StepDescriptionRepair() {
            return Manager.GetString("StepDescription_Repair", resourceCulture);
        }
        
        /// <summary>
        /// Reserve, ReserveBins, ReserveStock and UnReserve are each read from their own key.
        /// </summary>
        public static string StepDescriptionReserve() {
            return Manager.GetString("StepDescription_Reserve", resourceCulture);
        }
        
        public static string StepDescriptionReserveBins() {
            return Manager.GetString("StepDescription_ReserveBins", resourceCulture);
        }
        
        public static string StepDescriptionReserveStock() {
            return Manager.GetString("StepDescription_ReserveStock", resourceCulture);
        }
        
        public static string StepDescriptionRestartRun() {
            return Manager.GetString("StepDescription_RestartRun", resourceCulture);
        }
        
        public static string StepDescriptionResume() {
            return Manager.GetString("StepDescription_Resume", resourceCulture);
        }
        
        public static string StepDescriptionRide() {
            return Manager.GetString("StepDescription_Ride", resourceCulture);
        }
        
        public static string StepDescriptionRoute() {
            return Manager.GetString("StepDescription_Route", resourceCulture);
        }
        
        public static string StepDescriptionScan() {
            return Manager.GetString("StepDescription_Scan", resourceCulture);
        }
        
        public static string StepDescriptionSearch() {
            return Manager.GetString("StepDescription_Search", resourceCulture);
        }
        
        /// <summary>
        /// Seize here is a step text. StipulateSeizeLocation below reads a Stipulate_ key and is
        /// unrelated to it.
        /// </summary>
        public static string StepDescriptionSeize() {
            return Manager.GetString("StepDescription_Seize", resourceCulture);
        }
        
        /// <summary>
        /// SelectDropoff and SelectVisit are separate from the Dropoff and PlanVisit entries
        /// despite the shared words.
        /// </summary>
        public static string StepDescriptionSelectDropoff() {
            return Manager.GetString("StepDescription_SelectDropoff", resourceCulture);
        }
        
        public static string StepDescriptionSelectVisit() {
            return Manager.GetString("StepDescription_SelectVisit", resourceCulture);
        }
        
        /// <summary>
        /// SetNetwork, SetNode, SetRow and SetWorkSchedule are distinct keys. UnSetRow further down
        /// is not derived from SetRow.
        /// </summary>
        public static string StepDescriptionSetNetwork() {
            return Manager.GetString("StepDescription_SetNetwork", resourceCulture);
        }
        
        public static string StepDescriptionSetNode() {
            return Manager.GetString("StepDescription_SetNode", resourceCulture);
        }
        
        public static string StepDescriptionSetRow() {
            return Manager.GetString("StepDescription_SetRow", resourceCulture);
        }
        
        public static string StepDescriptionSetWorkSchedule() {
            return Manager.GetString("StepDescription_SetWorkSchedule", resourceCulture);
        }
        
        public static string StepDescriptionStartActivity() {
            return Manager.GetString("StepDescription_StartActivity", resourceCulture);
        }
        
        public static string StepDescriptionStartOperation() {
            return Manager.GetString("StepDescription_StartOperation", resourceCulture);
        }
        
        public static string StepDescriptionStartTasks() {
            return Manager.GetString("StepDescription_StartTasks", resourceCulture);
        }
        
        /// <summary>
        /// StepDescription_Stipulate is the step's own text. It is distinct from all Stipulate_
        /// keys that follow the block.
        /// </summary>
        public static string StepDescriptionStipulate() {
            return Manager.GetString("StepDescription_Stipulate", resourceCulture);
        }
        
        /// <summary>
        /// Subscribe and UnSubscribe keep the capital S after Un in both the key and the method
        /// name.
        /// </summary>
        public static string StepDescriptionSubscribe() {
            return Manager.GetString("StepDescription_Subscribe", resourceCulture);
        }
        
        public static string StepDescriptionSuspend() {
            return Manager.GetString("StepDescription_Suspend", resourceCulture);
        }
        
        public static string StepDescriptionTally() {
            return Manager.GetString("StepDescription_Tally", resourceCulture);
        }
        
        public static string StepDescriptionTransfer() {
            return Manager.GetString("StepDescription_Transfer", resourceCulture);
        }
        
        public static string StepDescriptionTravel() {
            return Manager.GetString("StepDescription_Travel", resourceCulture);
        }
        
        /// <summary>
        /// The Un-prefixed step texts, UnBatch, UnPark, UnReserve, UnSetRow and UnSubscribe, all
        /// keep a capital letter after Un in their keys.
        /// </summary>
        public static string StepDescriptionUnBatch() {
            return Manager.GetString("StepDescription_UnBatch", resourceCulture);
        }
        
        public static string StepDescriptionUnPark() {
            return Manager.GetString("StepDescription_UnPark", resourceCulture);
        }
        
        public static string StepDescriptionUnReserve() {
            return Manager.GetString("StepDescription_UnReserve", resourceCulture);
        }
        
        public static string StepDescriptionUnSetRow() {
            return Manager.GetString("StepDescription_UnSetRow", resourceCulture);
        }
        
        public static string StepDescriptionUnSubscribe() {
            return Manager.GetString("StepDescription_UnSubscribe", resourceCulture);
        }
        
        public static string StepDescriptionVisitNode() {
            return Manager.GetString("StepDescription_VisitNode", resourceCulture);
        }
        
        /// <summary>
        /// Wait is the last entry in the StepDescription block.
        /// </summary>
        public static string StepDescriptionWait() {
            return Manager.GetString("StepDescription_Wait", resourceCulture);
        }
        
        /// <summary>
        /// This key contains no underscores. It reads StepExclusionExpressionDescription verbatim,
        /// so the key is identical to the method name.
        /// </summary>
        public static string StepExclusionExpressionDescription() {
            return Manager.GetString("StepExclusionExpressionDescription", resourceCulture);
        }
        
        /// <summary>
        /// StepInstance_ClassName parallels StepDefinition_ClassName above. Both follow the
        /// Prefix_ClassName pattern.
        /// </summary>
        public static string StepInstanceClassName() {
            return Manager.GetString("StepInstance_ClassName", resourceCulture);
        }
        
        /// <summary>
        /// The Stipulate entries run through StipulateStipulationTypeDisplayName as eleven
        /// Description/DisplayName pairs, twenty-two accessors in all.
        /// </summary>
        public static string StipulateCandidateEntityDescription() {
            return Manager.GetString("Stipulate_CandidateEntity_Description", resourceCulture);
        }
        
        public static string StipulateCandidateEntityDisplayName() {
            return Manager.GetString("Stipulate_CandidateEntity_DisplayName", resourceCulture);
        }
        
        public static string StipulateEntityToFollowDescription() {
            return Manager.GetString("Stipulate_EntityToFollow_Description", resourceCulture);
        }
        
        public static string StipulateEntityToFollowDisplayName() {
            return Manager.GetString("Stipulate_EntityToFollow_DisplayName", resourceCulture);
        }
        
        public static string StipulateNodeListDescription() {
            return Manager.GetString("Stipulate_NodeList_Description", resourceCulture);
        }
        
        public static string StipulateNodeListDisplayName() {
            return Manager.GetString("Stipulate_NodeList_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// PriorUsageCount is a pair like the others. The accessor returns only text and performs
        /// no counting.
        /// </summary>
        public static string StipulatePriorUsageCountDescription() {
            return Manager.GetString("Stipulate_PriorUsageCount_Description", resourceCulture);
        }
        
        public static string StipulatePriorUsageCountDisplayName() {
            return Manager.GetString("Stipulate_PriorUsageCount_DisplayName", resourceCulture);
        }
        
        public static string StipulateRequiredNodeDescription() {
            return Manager.GetString("Stipulate_RequiredNode_Description", resourceCulture);
        }
        
        public static string StipulateRequiredNodeDisplayName() {
            return Manager.GetString("Stipulate_RequiredNode_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// RequiredResource, ResourceList and ResourceOrList are three different stems with
        /// overlapping words. Each must be kept exactly as spelled in the resource entry.
        /// </summary>
        public static string StipulateRequiredResourceDescription() {
            return Manager.GetString("Stipulate_RequiredResource_Description", resourceCulture);
        }
        
        public static string StipulateRequiredResourceDisplayName() {
            return Manager.GetString("Stipulate_RequiredResource_DisplayName", resourceCulture);
        }
        
        public static string StipulateResourceListDescription() {
            return Manager.GetString("Stipulate_ResourceList_Description", resourceCulture);
        }
        
        public static string StipulateResourceListDisplayName() {
            return Manager.GetString("Stipulate_ResourceList_DisplayName", resourceCulture);
        }
        
        public static string StipulateResourceOrListDescription() {
            return Manager.GetString("Stipulate_ResourceOrList_Description", resourceCulture);
        }
        
        public static string StipulateResourceOrListDisplayName() {
            return Manager.GetString("Stipulate_ResourceOrList_DisplayName", resourceCulture);
        }
        
        public static string StipulateRoutingGroupDescription() {
            return Manager.GetString("Stipulate_RoutingGroup_Description", resourceCulture);
        }
        
        public static string StipulateRoutingGroupDisplayName() {
            return Manager.GetString("Stipulate_RoutingGroup_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// SeizeLocation is read from a Stipulate_ key, unrelated to StepDescription_Seize.
        /// </summary>
        public static string StipulateSeizeLocationDescription() {
            return Manager.GetString("Stipulate_SeizeLocation_Description", resourceCulture);
        }
        
        public static string StipulateSeizeLocationDisplayName() {
            return Manager.GetString("Stipulate_SeizeLocation_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The member name StipulationType appears after the Stipulate_ prefix in both keys of this
        /// pair.
        /// </summary>
        public static string StipulateStipulationTypeDescription() {
            return Manager.GetString("Stipulate_StipulationType_Description", resourceCulture);
        }
        
        public static string StipulateStipulationTypeDisplayName() {
            return Manager.GetString("Stipulate_StipulationType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// Stock_Description is a two-segment key, unlike the three-segment
        /// Stock_Requirement_Description read just below.
        /// </summary>
        public static string StockDescription() {
            return Manager.GetString("Stock_Description", resourceCulture);
        }
        
        /// <summary>
        /// This accessor's name does not match its key. It reads Stock_Requirement_Description,
        /// whereas StockRequirementDescription further down reads StockRequirement_Description. The
        /// two keys differ by one underscore and name two different entries.
        /// </summary>
        public static string StockGroupRequirementDescription() {
            return Manager.GetString("Stock_Requirement_Description", resourceCulture);
        }
        
        /// <summary>
        /// The StockQuant entries, Description, IDNumber, IncomingQuantity, Material,
        /// QuantityAvailable, QuantityInStock, QuantityReserved and StorageBin, are all
        /// Description-only.
        /// </summary>
        public static string StockQuantDescription() {
            return Manager.GetString("StockQuant_Description", resourceCulture);
        }
        
        public static string StockQuantIDNumberDescription() {
            return Manager.GetString("StockQuant_IDNumber_Description", resourceCulture);
        }
        
        public static string StockQuantIncomingQuantityDescription() {
            return Manager.GetString("StockQuant_IncomingQuantity_Description", resourceCulture);
        }
        
        public static string StockQuantMaterialDescription() {
            return Manager.GetString("StockQuant_Material_Description", resourceCulture);
        }
        
        /// <summary>
        /// QuantityAvailable, QuantityInStock and QuantityReserved are three independent text
        /// entries. This class looks up labels only and does no arithmetic on quantities.
        /// </summary>
        public static string StockQuantQuantityAvailableDescription() {
            return Manager.GetString("StockQuant_QuantityAvailable_Description", resourceCulture);
        }
        
        public static string StockQuantQuantityInStockDescription() {
            return Manager.GetString("StockQuant_QuantityInStock_Description", resourceCulture);
        }
        
        public static string StockQuantQuantityReservedDescription() {
            return Manager.GetString("StockQuant_QuantityReserved_Description", resourceCulture);
        }
        
        public static string StockQuantStorageBinDescription() {
            return Manager.GetString("StockQuant_StorageBin_Description", resourceCulture);
        }
        
        /// <summary>
        /// The StockRequirement entries, Description, Entity, HitCount, IDNumber, Material,
        /// Quantity and UnreservedQuantity, are Description-only. They use a StockRequirement_
        /// prefix with no underscore inside it.
        /// </summary>
        public static string StockRequirementDescription() {
            return Manager.GetString("StockRequirement_Description", resourceCulture);
        }
        
        public static string StockRequirementEntityDescription() {
            return Manager.GetString("StockRequirement_Entity_Description", resourceCulture);
        }
        
        public static string StockRequirementHitCountDescription() {
            return Manager.GetString("StockRequirement_HitCount_Description", resourceCulture);
        }
        
        public static string StockRequirementIDNumberDescription() {
            return Manager.GetString("StockRequirement_IDNumber_Description", resourceCulture);
        }
        
        public static string StockRequirementMaterialDescription() {
            return Manager.GetString("StockRequirement_Material_Description", resourceCulture);
        }
        
        public static string StockRequirementQuantityDescription() {
            return Manager.GetString("StockRequirement_Quantity_Description", resourceCulture);
        }
        
        /// <summary>
        /// UnreservedQuantity and Quantity are separate keys. Neither text is produced from the
        /// other.
        /// </summary>
        public static string StockRequirementUnreservedQuantityDescription() {
            return Manager.GetString("StockRequirement_UnreservedQuantity_Description", resourceCulture);
        }
        
        /// <summary>
        /// The StockReservation entries, Description, IDNumber, Quantity, StockQuant,
        /// StockRequirement and Type, are all Description-only.
        /// </summary>
        public static string StockReservationDescription() {
            return Manager.GetString("StockReservation_Description", resourceCulture);
        }
        
        public static string StockReservationIDNumberDescription() {
            return Manager.GetString("StockReservation_IDNumber_Description", resourceCulture);
        }
        
        public static string StockReservationQuantityDescription() {
            return Manager.GetString("StockReservation_Quantity_Description", resourceCulture);
        }
        
        /// <summary>
        /// StockReservation_StockQuant_Description and
        /// StockReservation_StockRequirement_Description embed other type names after the prefix.
        /// They are distinct from StockQuant_Description and StockRequirement_Description.
        /// </summary>
        public static string StockReservationStockQuantDescription() {
            return Manager.GetString("StockReservation_StockQuant_Description", resourceCulture);
        }
        
        public static string StockReservationStockRequirementDescription() {
            return Manager.GetString("StockReservation_StockRequirement_Description", resourceCulture);
        }
        
        public static string StockReservationTypeDescription() {
            return Manager.GetString("StockReservation_Type_Description", resourceCulture);
        }
        
        /// <summary>
        /// StockReservationProperty uses the same ClassName, LongDescription and ShortDescription
        /// suffixes as SteeringBehaviorProperty, with its own keys.
        /// </summary>
        public static string StockReservationPropertyClassName() {
            return Manager.GetString("StockReservationProperty_ClassName", resourceCulture);
        }
        
        public static string StockReservationPropertyLongDescription() {
            return Manager.GetString("StockReservationProperty_LongDescription", resourceCulture);
        }
        
        public static string StockReservationPropertyShortDescription() {
            return Manager.GetString("StockReservationProperty_ShortDescription", resourceCulture);
        }
        
        /// <summary>
        /// StockReservationReferenceState has a ClassName entry and a Description entry. Its keys
        /// do not overlap with StockReservationProperty.
        /// </summary>
        public static string StockReservationReferenceStateClassName() {
            return Manager.GetString("StockReservationReferenceState_ClassName", resourceCulture);
        }
        
        public static string StockReservationReferenceStateDescription() {
            return Manager.GetString("StockReservationReferenceState_Description", resourceCulture);
        }
        
        /// <summary>
        /// The Storage_ prefix covers Queue, RankingExpression and RankingRule. It is distinct from
        /// the StorageArea_ prefix used by the accessors after these.
        /// </summary>
        public static string StorageQueueDescription() {
            return Manager.GetString("Storage_Queue_Description", resourceCulture);
        }
        
        /// <summary>
        /// Storage_RankingExpression and Storage_RankingRule parallel the Station EntryRanking
        /// pairs, but they read separate keys.
        /// </summary>
        public static string StorageRankingExpressionDescription() {
            return Manager.GetString("Storage_RankingExpression_Description", resourceCulture);
        }
        
        public static string StorageRankingExpressionDisplayName() {
            return Manager.GetString("Storage_RankingExpression_DisplayName", resourceCulture);
        }
        
        public static string StorageRankingRuleDescription() {
            return Manager.GetString("Storage_RankingRule_Description", resourceCulture);
        }
        
        public static string StorageRankingRuleDisplayName() {
            return Manager.GetString("Storage_RankingRule_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The StorageArea child entries form four pairs: ChildStorageAreaName,
        /// ChildStorageBinName, ChildStorageLocations and ChildStorageLocationType.
        /// </summary>
        public static string StorageAreaChildStorageAreaNameDescription() {
            return Manager.GetString("StorageArea_ChildStorageAreaName_Description", resourceCulture);
        }
        
        public static string StorageAreaChildStorageAreaNameDisplayName() {
            return Manager.GetString("StorageArea_ChildStorageAreaName_DisplayName", resourceCulture);
        }
        
        public static string StorageAreaChildStorageBinNameDescription() {
            return Manager.GetString("StorageArea_ChildStorageBinName_Description", resourceCulture);
        }
        
        public static string StorageAreaChildStorageBinNameDisplayName() {
            return Manager.GetString("StorageArea_ChildStorageBinName_DisplayName", resourceCulture);
        }
        
        public static string StorageAreaChildStorageLocationsDescription() {
            return Manager.GetString("StorageArea_ChildStorageLocations_Description", resourceCulture);
        }
        
        public static string StorageAreaChildStorageLocationsDisplayName() {
            return Manager.GetString("StorageArea_ChildStorageLocations_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// ChildStorageLocationType differs from ChildStorageLocations by only a few characters.
        /// Each accessor reads its own key.
        /// </summary>
        public static string StorageAreaChildStorageLocationTypeDescription() {
            return Manager.GetString("StorageArea_ChildStorageLocationType_Description", resourceCulture);
        }
        
        public static string StorageAreaChildStorageLocationTypeDisplayName() {
            return Manager.GetString("StorageArea_ChildStorageLocationType_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// StorageArea_CurrentStock_CapacityUsage_Description is the only four-segment key in this
        /// group. Removing the underscores still yields the method name.
        /// </summary>
        public static string StorageAreaCurrentStockCapacityUsageDescription() {
            return Manager.GetString("StorageArea_CurrentStock_CapacityUsage_Description", resourceCulture);
        }
        
        /// <summary>
        /// StorageArea_CurrentStock_Description is a sibling of the CapacityUsage key above. Both
        /// are read independently.
        /// </summary>
        public static string StorageAreaCurrentStockDescription() {
            return Manager.GetString("StorageArea_CurrentStock_Description", resourceCulture);
        }
    }
}
