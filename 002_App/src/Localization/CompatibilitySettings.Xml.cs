/*
 * Serializes a CompatibilitySettings instance to and from one XML element, and pins settings for
 * older project files. WriteXml writes nothing when IsEmpty finds every setting at its default.
 * Otherwise it writes one attribute for each setting whose value differs from its default, and
 * ReadXml reads those attributes back. ApplyVersionDefaults assigns each field it handles from the
 * file version, either a pinned value or null, while each ReadXml callback fills a field only
 * while it is still null. So when ApplyVersionDefaults runs first its pinned values win over the
 * file's attributes, and when it runs after ReadXml it overwrites the values just read.
 */
using System.Xml;
using Xml;

namespace Localization
{
    partial class CompatibilitySettings
    {
        /// <summary>
        /// Element name shared by WriteXml and ReadXml. ReadXml passes it to ReadSimpleElement to
        /// find the element that WriteXml opened under this name, so the two uses must stay
        /// identical.
        /// </summary>
        const string ElementLocalName = "CompatibilitySettings";

        /// <summary>
        /// True when every public setting reads as its default, which is the only case where
        /// WriteXml writes nothing. Each term restates one default as a condition: a default-false
        /// flag appears negated, a default-true flag appears plain, and the integer and string
        /// settings are compared with their default constants. The getters fall back to the
        /// defaults for null fields, so an instance that was never assigned and one whose fields
        /// were set explicitly to the default values are both empty.
        /// </summary>
        private bool IsEmpty
        {
            get
            {
                // Example: a new instance has every field null, so every term holds and the result
                // is true; once MaxExpressionStackSize is set to 30 the third term fails and the
                // result is false. Each setting added to the class needs a term here with the same
                // polarity as its default constant, or the element could be skipped while that
                // setting is non-default.
                return !ChangeNaNToZeroInExpressions
                    && !DontUnitConvertStateParameters
                    && MaxExpressionStackSize == MaxExpressionStackSizeDefaultValue
                    && !EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodes
                    && !AlwaysAllowInfinityAsLinkSelectionWeightValue
                    && AssumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks
                    && !IgnoreShortCircuitEvaluationInExpressions
                    && !IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction
                    && ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction
                    && UsePerformanceOptimizedSteps
                    && DefaultListStateResultsClassificationDataItemString == DefaultListStateResultsClassificationDataItemStringDefaultValue
                    && PreventMonitorTriggeringDuringStateInitialization
                    && !HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable
                    && AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections
                    && !SetCurrentJobStepWhenSettingRowOnSequenceDestinationTable
                    && UseConsistentTableReferenceSearches
                    && !IgnoreTableReferencesWhenResolvingScheduleExceptions
                    && IncludeContextObjectInTableReferenceSearches
                    && AlwaysAllocateResourcesToFirstEligibleSeizeRequests
                    && !IgnoreTableReferencesWhenResolvingTableStatesIndexedByRow
                    && !AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep
                    && UseExecutingTokenToEvaluateRouteStepSelectionConditionExpression
                    && NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations
                    && !AllowRouteRequestQueueBypassing
                    && !RunOnEvaluatingRouteRequestAsRegularProcess
                    && RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess
                    && RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess
                    && ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased
                    && !TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken
                    && RoutingGroupAsContextOnEvaluatingToken
                    && ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted
                    && ExcludeUnrelatedRowsInTimerArrivalTables
                    && ReportMaterialConsumptionCostAsUsageCostCharged
                    && !AlwaysTryImmediatelyConsumeMaterial
                    && !AlwaysTryImmediatelyAllocateMaterial
                    && !EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression
                    && AlwaysDoFullChecksOfBatchLogicParentQueues
                    && AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue
                    && !AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne
                    && AutoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow
                    && !AllowIndexingPastRelatedRowsForTableStateIndexing
                    && SearchAssociatedObjectsOfCandidateObjectsForTableReferences
                    && !OnSeizedProcessCompatibilityMode
                    && !OnReleasedProcessCompatibilityMode
                    && SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced
                    && AutoCancelMoveRequestIfResourceReleased
                    && SearchStepUsesExplicitCopyOverTableRowReferences
                    && AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences
                    && ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization
                    && MinimalAutomaticRouteRequestQueueChecking
                    && AllChangeoverLogicExpressionEvaluationsAllowResourceReferences
                    && SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship
                    && AllowTokenBasedTableRowReferencesInQueueRankingExpressions
                    && ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents
                    && !RecordStateVariableValueWheneverStateStatisticFunctionCalled
                    && IncludeStaticAgentObjectInTableReferenceSearches
                    && AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules
                    && AlwaysUsePropertyParentTableReferences
                    && !AnimationOfActiveAgentsShouldPreventRunEnding
                    && AlwaysThrowIfSetSequenceTableRowReferenceError
                    && UseProcessElementTableRowReferences
                    && AlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep
                    && !TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows
                    && AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections
                    && IncludeTokenInTallyObservationLogExpressionEvaluations
                    && IncludeTallyStatisticInTallyObservationLogExpressionEvaluations
                    && IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations
                    && !AutomaticNetworkPathExistenceChecksForVisitRequests
                    && TableRowReferencesScopedToParent
                    && TableRowRuntimeRemovalClearsReferenceToRow
                    && UseDoubleStorageForDateTimeStates
                    && !ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants
                    && TreatStockConstraintReservationRequestsAsDemand;
            }
        }

        /// <summary>
        /// Writes the element only when at least one setting differs from its default, with one
        /// attribute for each differing setting, in the fixed order of the blocks below. Each guard
        /// mirrors the setting's default: default-false flags are written only as true and
        /// default-true flags only as false, so a missing attribute always stands for the default.
        /// ReadXml leaves the fields of missing attributes null and the getters then return the
        /// defaults, so a write followed by a read gives back the same property values.
        /// </summary>
        public void WriteXml(XmlWriter writer, ItemsDocumentWriter context)
        {
            // An instance with every setting at its default produces no output at all, not an
            // empty element.
            if (!IsEmpty)
            {
                // Opened here and closed by WriteEndElement after the last block. Only attributes
                // are written in between, so the element never has child content.
                writer.WriteStartElement(ElementLocalName);

                // Default false, so only true is written. Files below version 74 are pinned true
                // by ApplyVersionDefaults and therefore reach this write when they are saved.
                if (ChangeNaNToZeroInExpressions)
                {
                    XmlFormatter.WriteBoolAttributeIfTrue(writer, "ChangeNaNToZeroInExpressions", this.ChangeNaNToZeroInExpressions);
                }

                // Same shape for another default-false flag; files below version 81 load pinned
                // true and write it.
                if (DontUnitConvertStateParameters)
                {
                    XmlFormatter.WriteBoolAttributeIfTrue(writer, "DontUnitConvertStateParameters", this.DontUnitConvertStateParameters);
                }

                // The comparison with the default of 20 decides whether anything is written. A
                // stack size of 20 is skipped; a stack size of 30 is passed to the helper together
                // with the baseline argument 0.
                if (this.MaxExpressionStackSize != MaxExpressionStackSizeDefaultValue)
                {
                    XmlFormatter.WriteIntAttributeIfChanged(writer, "MaxExpressionStackSize", this.MaxExpressionStackSize, 0);
                }

                // Default false; files below version 82 are pinned true and so emit this
                // attribute.
                if (EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodes)
                {
                    XmlFormatter.WriteBoolAttributeIfTrue(writer, "EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodes", this.EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodes);
                }

                // Default false; files below version 84 are pinned true.
                if (AlwaysAllowInfinityAsLinkSelectionWeightValue)
                {
                    XmlFormatter.WriteBoolAttributeIfTrue(writer, "AlwaysAllowInfinityAsLinkSelectionWeightValue", this.AlwaysAllowInfinityAsLinkSelectionWeightValue);
                }

                // First default-true setting: the block runs only when the flag is false, and then
                // it writes false. Files below version 94 are pinned false, so they always include
                // this attribute.
                if (!AssumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AssumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks", this.AssumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks);
                }

                // Default false; files below version 95 are pinned true.
                if (IgnoreShortCircuitEvaluationInExpressions)
                {
                    XmlFormatter.WriteBoolAttributeIfTrue(writer, "IgnoreShortCircuitEvaluationInExpressions", this.IgnoreShortCircuitEvaluationInExpressions);
                }

                // Default false; pinned true for files below version 96. A version-95 file writes
                // this attribute but not the short-circuit one, because 95 is not below 95.
                if (this.IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction)
                {
                    XmlFormatter.WriteBoolAttributeIfTrue(writer, "IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction", this.IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction);
                }

                // Default true, so only false reaches the file; files below version 105 are pinned
                // false.
                if (!this.ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction", this.ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction);
                }

                // Default true, and ApplyVersionDefaults never assigns it, so no file version pins
                // it. The attribute appears only after the flag has been set false or read as
                // false.
                if (!this.UsePerformanceOptimizedSteps)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "UsePerformanceOptimizedSteps", this.UsePerformanceOptimizedSteps);
                }

                // The string setting is written whenever its text differs from the default text
                // under ordinal comparison. Files below version 97 hold a pinned text that
                // differs, so they always write it.
                if (this.DefaultListStateResultsClassificationDataItemString != DefaultListStateResultsClassificationDataItemStringDefaultValue)
                {
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "DefaultListStateResultsClassificationDataItemString", this.DefaultListStateResultsClassificationDataItemString);
                }

                // Default true; files below version 117 are pinned false and write it.
                if (!this.PreventMonitorTriggeringDuringStateInitialization)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "PreventMonitorTriggeringDuringStateInitialization", this.PreventMonitorTriggeringDuringStateInitialization);
                }

                // Default false; files below version 128 are pinned true and write it.
                if (this.HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable", this.HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable);
                }

                // Default true; the version-129 rule pins false.
                if (!this.AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections", this.AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections);
                }

                // Default false; pinned true below version 130.
                if (this.SetCurrentJobStepWhenSettingRowOnSequenceDestinationTable)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "SetCurrentJobStepWhenSettingRowOnSequenceDestinationTable", this.SetCurrentJobStepWhenSettingRowOnSequenceDestinationTable);
                }

                // Default true; pinned false below version 135.
                if (!this.UseConsistentTableReferenceSearches)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "UseConsistentTableReferenceSearches", this.UseConsistentTableReferenceSearches);
                }

                // Default false; pinned true below version 136.
                if (this.IgnoreTableReferencesWhenResolvingScheduleExceptions)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "IgnoreTableReferencesWhenResolvingScheduleExceptions", this.IgnoreTableReferencesWhenResolvingScheduleExceptions);
                }

                // Default true; pinned false below version 141.
                if (!this.IncludeContextObjectInTableReferenceSearches)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "IncludeContextObjectInTableReferenceSearches", this.IncludeContextObjectInTableReferenceSearches);
                }

                // Default true; pinned false below version 144.
                if (!this.AlwaysAllocateResourcesToFirstEligibleSeizeRequests)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AlwaysAllocateResourcesToFirstEligibleSeizeRequests", this.AlwaysAllocateResourcesToFirstEligibleSeizeRequests);
                }

                // Default false; pinned true below version 146.
                if (this.IgnoreTableReferencesWhenResolvingTableStatesIndexedByRow)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "IgnoreTableReferencesWhenResolvingTableStatesIndexedByRow", this.IgnoreTableReferencesWhenResolvingTableStatesIndexedByRow);
                }

                // Default false; pinned true below version 148.
                if (this.AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep", this.AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep);
                }

                // This block and the next share the version-149 rule, so files below 149 write
                // both attributes with the value false.
                if (!this.UseExecutingTokenToEvaluateRouteStepSelectionConditionExpression)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "UseExecutingTokenToEvaluateRouteStepSelectionConditionExpression", this.UseExecutingTokenToEvaluateRouteStepSelectionConditionExpression);
                }

                if (!this.NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations", this.NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations);
                }

                // Default false; pinned true below version 152.
                if (this.AllowRouteRequestQueueBypassing)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AllowRouteRequestQueueBypassing", this.AllowRouteRequestQueueBypassing);
                }

                // Default false; pinned true below version 153.
                if (this.RunOnEvaluatingRouteRequestAsRegularProcess)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "RunOnEvaluatingRouteRequestAsRegularProcess", this.RunOnEvaluatingRouteRequestAsRegularProcess);
                }

                // Both capacity-process flags default to true and share the version-155 rule, so
                // older files write them as a pair of false values.
                if (!this.RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess", this.RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess);
                }

                if (!this.RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess", this.RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess);
                }

                // Default true; pinned false below version 192.
                if (!this.ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased)
                {
                    // The attribute name differs from the property name. ReadXml looks up this
                    // exact string, so renaming only one side would stop the setting from being
                    // reloaded.
                    XmlFormatter.WriteBoolAttribute(writer, "OnResourceCapacityIncreaseScheduleLateCurrentEventToTryAllocateCapacity", this.ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased);
                }

                // Default false; pinned true below version 161.
                if (this.TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken", this.TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken);
                }

                // Default true; pinned false below version 166.
                if (!this.RoutingGroupAsContextOnEvaluatingToken)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "RoutingGroupAsContextOnEvaluatingToken", this.RoutingGroupAsContextOnEvaluatingToken);
                }

                // Default true; pinned false below version 173.
                if (!this.ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted", this.ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted);
                }

                // Default true; pinned false below version 175.
                if (!this.ExcludeUnrelatedRowsInTimerArrivalTables)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "ExcludeUnrelatedRowsInTimerArrivalTables", this.ExcludeUnrelatedRowsInTimerArrivalTables);
                }

                // Default true; pinned false below version 178.
                if (!this.ReportMaterialConsumptionCostAsUsageCostCharged)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "ReportMaterialConsumptionCostAsUsageCostCharged", this.ReportMaterialConsumptionCostAsUsageCostCharged);
                }

                // Only the newer attribute name is written. ReadXml accepts older names for files
                // below version 235, so saving such a file again stores the value under this name.
                if (this.AlwaysTryImmediatelyConsumeMaterial)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AlwaysTryImmediatelyConsumeMaterial", this.AlwaysTryImmediatelyConsumeMaterial);
                }

                // ReadXml negates the older allocate attribute it accepts below version 235, so
                // the value written here already has the newer meaning.
                if (this.AlwaysTryImmediatelyAllocateMaterial)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AlwaysTryImmediatelyAllocateMaterial", this.AlwaysTryImmediatelyAllocateMaterial);
                }

                // Default false; pinned true below version 186.
                if (this.EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression", this.EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression);
                }

                // Default true; pinned false below version 188.
                if (!this.AlwaysDoFullChecksOfBatchLogicParentQueues)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AlwaysDoFullChecksOfBatchLogicParentQueues", this.AlwaysDoFullChecksOfBatchLogicParentQueues);
                }

                // Default true; pinned false below version 193.
                if (!this.AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue", this.AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue);
                }

                // Default false; pinned true below version 194.
                if (this.AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne", this.AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne);
                }

                // Default true; pinned false below version 195.
                if (!this.AutoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AutoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow", this.AutoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow);
                }

                // Default false; pinned true below version 196.
                if (this.AllowIndexingPastRelatedRowsForTableStateIndexing)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AllowIndexingPastRelatedRowsForTableStateIndexing", this.AllowIndexingPastRelatedRowsForTableStateIndexing);
                }

                // Default true; pinned false below version 197.
                if (!this.SearchAssociatedObjectsOfCandidateObjectsForTableReferences)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "SearchAssociatedObjectsOfCandidateObjectsForTableReferences", this.SearchAssociatedObjectsOfCandidateObjectsForTableReferences);
                }

                // The two process compatibility modes default to false and share the version-198
                // rule, so files below 198 write both as true.
                if (this.OnSeizedProcessCompatibilityMode)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "OnSeizedProcessCompatibilityMode", this.OnSeizedProcessCompatibilityMode);
                }

                if (this.OnReleasedProcessCompatibilityMode)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "OnReleasedProcessCompatibilityMode", this.OnReleasedProcessCompatibilityMode);
                }

                // Default true; pinned false below version 202.
                if (!this.SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced", this.SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced);
                }

                if (!this.AutoCancelMoveRequestIfResourceReleased)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AutoCancelMoveRequestIfResourceReleased", this.AutoCancelMoveRequestIfResourceReleased);
                }

                if (!this.SearchStepUsesExplicitCopyOverTableRowReferences)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "SearchStepUsesExplicitCopyOverTableRowReferences", this.SearchStepUsesExplicitCopyOverTableRowReferences);
                }

                if (!this.AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences", this.AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences);
                }

                if (!this.ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization", this.ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization);
                }

                // Default true; pinned false below version 212.
                if (!this.MinimalAutomaticRouteRequestQueueChecking)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "MinimalAutomaticRouteRequestQueueChecking", this.MinimalAutomaticRouteRequestQueueChecking);
                }

                if (!this.AllChangeoverLogicExpressionEvaluationsAllowResourceReferences)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AllChangeoverLogicExpressionEvaluationsAllowResourceReferences", this.AllChangeoverLogicExpressionEvaluationsAllowResourceReferences);
                }

                if (!this.SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship", this.SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship);
                }

                if (!this.AllowTokenBasedTableRowReferencesInQueueRankingExpressions)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AllowTokenBasedTableRowReferencesInQueueRankingExpressions", this.AllowTokenBasedTableRowReferencesInQueueRankingExpressions);
                }

                if (!this.ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents", this.ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents);
                }

                // Default false; pinned true below version 222.
                if (this.RecordStateVariableValueWheneverStateStatisticFunctionCalled)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "RecordStateVariableValueWheneverStateStatisticFunctionCalled", this.RecordStateVariableValueWheneverStateStatisticFunctionCalled);
                }

                if (!this.IncludeStaticAgentObjectInTableReferenceSearches)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "IncludeStaticAgentObjectInTableReferenceSearches", this.IncludeStaticAgentObjectInTableReferenceSearches);
                }

                if (!this.AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules", this.AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules);
                }

                if (!this.AlwaysUsePropertyParentTableReferences)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AlwaysUsePropertyParentTableReferences", this.AlwaysUsePropertyParentTableReferences);
                }

                // Default false; pinned true below version 237.
                if (this.AnimationOfActiveAgentsShouldPreventRunEnding)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AnimationOfActiveAgentsShouldPreventRunEnding", this.AnimationOfActiveAgentsShouldPreventRunEnding);
                }

                // Default true; pinned false below version 238.
                if (!this.AlwaysThrowIfSetSequenceTableRowReferenceError)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AlwaysThrowIfSetSequenceTableRowReferenceError", this.AlwaysThrowIfSetSequenceTableRowReferenceError);
                }

                if (!this.UseProcessElementTableRowReferences)
                {
                    XmlFormatter.WriteBoolAttributeIfTrue(writer, "UseProcessElementTableRowReferences", this.UseProcessElementTableRowReferences);
                }

                if (!this.AlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep)
                {
                    // The attribute name leaves out RowCounts from the property name; ReadXml uses
                    // the identical string.
                    XmlFormatter.WriteBoolAttributeIfTrue(writer, "AlwaysConsiderParentTokenTableRowReferencesWhenResolvingSearchStep", this.AlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep);
                }

                // Default false; pinned true below version 243.
                if (this.TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows", this.TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows);
                }

                if (!this.AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections", this.AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections);
                }

                // This block and the next share the version-247 rule, so files below 247 write
                // both as false.
                if (!this.IncludeTokenInTallyObservationLogExpressionEvaluations)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "IncludeTokenInTallyObservationLogExpressionEvaluations", this.IncludeTokenInTallyObservationLogExpressionEvaluations);
                }

                if (!this.IncludeTallyStatisticInTallyObservationLogExpressionEvaluations)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "IncludeTallyStatisticInTallyObservationLogExpressionEvaluations", this.IncludeTallyStatisticInTallyObservationLogExpressionEvaluations);
                }

                if (!this.IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations", this.IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations);
                }

                // Default false; pinned true below version 249.
                if (this.AutomaticNetworkPathExistenceChecksForVisitRequests)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "AutomaticNetworkPathExistenceChecksForVisitRequests", this.AutomaticNetworkPathExistenceChecksForVisitRequests);
                }

                // Default true; pinned false below version 250.
                if (!this.TableRowReferencesScopedToParent)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "TableRowReferencesScopedToParent", this.TableRowReferencesScopedToParent);
                }

                // Default true; pinned false below version 252.
                if (!this.TableRowRuntimeRemovalClearsReferenceToRow)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "TableRowRuntimeRemovalClearsReferenceToRow", this.TableRowRuntimeRemovalClearsReferenceToRow);
                }

                // Default true; pinned false below version 245.
                if (!this.UseDoubleStorageForDateTimeStates)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "UseDoubleStorageForDateTimeStates", this.UseDoubleStorageForDateTimeStates);
                }

                // Default false; pinned true below version 256.
                if (this.ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants", this.ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants);
                }

                // Last block: default true, pinned false below version 257. A new setting needs a
                // block here whose guard matches its default, and a matching term in IsEmpty.
                if (!this.TreatStockConstraintReservationRequestsAsDemand)
                {
                    XmlFormatter.WriteBoolAttribute(writer, "TreatStockConstraintReservationRequestsAsDemand", this.TreatStockConstraintReservationRequestsAsDemand);
                }
                // Reached only on the non-empty path, so it always pairs with the
                // WriteStartElement above.
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Sets each version-sensitive backing field from the project file version. Files older
        /// than a setting's threshold get a pinned value, and newer files get null so that the
        /// default or the file's own attribute applies. In each rule here the pinned value differs
        /// from the property's default. Fields are assigned directly, so no change notification is
        /// raised. Example: version 150 leaves the fields of the version-149 rule null, but pins
        /// allowRouteRequestQueueBypassing_ true because 150 is below 152.
        /// </summary>
        public void ApplyVersionDefaults(XmlReadContext context)
        {
            // Read once. Every test below is strictly less-than, so a file whose version equals a
            // threshold takes the null branch and gets the current behaviour.
            int projectVersion = context.GetFileVersion();

            // Example: version 73 pins true; version 74 clears the field, which then reads as the
            // default false unless ReadXml finds the attribute.
            if (projectVersion < 74)
            {
                this.changeNaNToZeroInExpressions_ = true;
            }
            else
            {
                // Null rather than false: only a null field lets the ReadXml callback take the
                // file's value.
                this.changeNaNToZeroInExpressions_ = null;
            }

            // Files below version 81 pin true; version 81 and later clear the field.
            if (projectVersion < 81)
            {
                this.dontUnitConvertStateParameters_ = true;
            }
            else
            {
                this.dontUnitConvertStateParameters_ = null;
            }

            // Files below version 82 pin true.
            if (projectVersion < 82)
            {
                this.ensureForeignNodesCastToNonNodeTypesAreAssociatedNodes_ = true;
            }
            else
            {
                this.ensureForeignNodesCastToNonNodeTypesAreAssociatedNodes_ = null;
            }

            // No version rule: the field is cleared for every file, so the stack size reads as 20
            // until ReadXml or a setter assigns it.
            this.maxExpressionStackSize_ = null;

            // Files below version 84 pin true.
            if (projectVersion < 84)
            {
                this.alwaysAllowInfinityAsLinkSelectionWeightValue_ = true;
            }
            else
            {
                this.alwaysAllowInfinityAsLinkSelectionWeightValue_ = null;
            }

            // Pins false, the opposite of this setting's true default.
            if (projectVersion < 94)
            {
                this.assumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks_ = false;
            }
            else
            {
                this.assumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks_ = null;
            }

            // Example: version 94 is not below 94, so the rule above clears its field, but 94 is
            // below 95 and this field is pinned true.
            if (projectVersion < 95)
            {
                this.ignoreShortCircuitEvaluationInExpressions_ = true;
            }
            else
            {
                this.ignoreShortCircuitEvaluationInExpressions_ = null;
            }

            if (projectVersion < 96)
            {
                this.ignorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction_ = true;
            }
            else
            {
                this.ignorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction_ = null;
            }

            // The string setting follows the same scheme: below version 97 the field holds a text
            // that differs from the default, so WriteXml writes it out later.
            if (projectVersion < 97)
            {
                this.defaultListStateResultsClassificationDataItemString_ = "$(StateValueLabel)Time";
            }
            else
            {
                this.defaultListStateResultsClassificationDataItemString_ = null;
            }

            // Default-true setting pinned false below version 105.
            if (projectVersion < 105)
            {
                this.throwErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction_ = false;
            }
            else
            {
                this.throwErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction_ = null;
            }

            // Version 116 pins false; version 117 clears the field and the default true applies.
            if (projectVersion < 117)
            {
                this.preventMonitorTriggeringDuringStateInitialization_ = false;
            }
            else
            {
                this.preventMonitorTriggeringDuringStateInitialization_ = null;
            }

            // Example: version 128 clears this field, but the next rule still pins its field false
            // because 128 is below 129.
            if (projectVersion < 128)
            {
                this.harvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable_ = true;
            }
            else
            {
                this.harvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable_ = null;
            }

            if (projectVersion < 129)
            {
                this.alwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections_ = false;
            }
            else
            {
                this.alwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections_ = null;
            }

            if (projectVersion < 130)
            {
                this.setCurrentJobStepWhenSettingRowOnSequenceDestinationTable_ = true;
            }
            else
            {
                this.setCurrentJobStepWhenSettingRowOnSequenceDestinationTable_ = null;
            }

            // Files below version 135 pin the table reference search setting false.
            if (projectVersion < 135)
            {
                this.useConsistentTableReferenceSearches_ = false;
            }
            else
            {
                this.useConsistentTableReferenceSearches_ = null;
            }

            if (projectVersion < 136)
            {
                this.ignoreTableReferencesWhenResolvingScheduleExceptions_ = true;
            }
            else
            {
                this.ignoreTableReferencesWhenResolvingScheduleExceptions_ = null;
            }

            if (projectVersion < 141)
            {
                this.includeContextObjectInTableReferenceSearches_ = false;
            }
            else
            {
                this.includeContextObjectInTableReferenceSearches_ = null;
            }

            if (projectVersion < 144)
            {
                this.alwaysAllocateResourcesToFirstEligibleSeizeRequests_ = false;
            }
            else
            {
                this.alwaysAllocateResourcesToFirstEligibleSeizeRequests_ = null;
            }

            if (projectVersion < 146)
            {
                this.ignoreTableReferencesWhenResolvingTableStatesIndexedByRow_ = true;
            }
            else
            {
                this.ignoreTableReferencesWhenResolvingTableStatesIndexedByRow_ = null;
            }

            if (projectVersion < 148)
            {
                this.automaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep_ = true;
            }
            else
            {
                this.automaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep_ = null;
            }

            // One threshold governs two settings, so files below 149 load both as false and newer
            // files leave both null.
            if (projectVersion < 149)
            {
                this.useExecutingTokenToEvaluateRouteStepSelectionConditionExpression_ = false;
                this.nodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations_ = false;
            }
            else
            {
                this.useExecutingTokenToEvaluateRouteStepSelectionConditionExpression_ = null;
                this.nodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations_ = null;
            }

            // Files below version 152 pin true.
            if (projectVersion < 152)
            {
                this.allowRouteRequestQueueBypassing_ = true;
            }
            else
            {
                this.allowRouteRequestQueueBypassing_ = null;
            }

            if (projectVersion < 153)
            {
                this.runOnEvaluatingRouteRequestAsRegularProcess_ = true;
            }
            else
            {
                this.runOnEvaluatingRouteRequestAsRegularProcess_ = null;
            }

            // The seize and release process flags share the version-155 rule and always get the
            // same value from it.
            if (projectVersion < 155)
            {
                this.runResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess_ = false;
                this.runResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess_ = false;
            }
            else
            {
                this.runResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess_ = null;
                this.runResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess_ = null;
            }

            // Threshold 192. Each block tests the version on its own, so the order of the blocks
            // does not change the result: version 170 pins this field false while the 161 and 166
            // rules below clear their fields.
            if (projectVersion < 192)
            {
                this.scheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased_ = false;
            }
            else
            {
                this.scheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased_ = null;
            }

            // Default-false setting pinned true below version 161.
            if (projectVersion < 161)
            {
                this.tokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken_ = true;
            }
            else
            {
                this.tokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken_ = null;
            }

            // Default-true setting pinned false below version 166.
            if (projectVersion < 166)
            {
                this.routingGroupAsContextOnEvaluatingToken_ = false;
            }
            else
            {
                this.routingGroupAsContextOnEvaluatingToken_ = null;
            }

            if (projectVersion < 173)
            {
                this.scheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted_ = false;
            }
            else
            {
                this.scheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted_ = null;
            }

            if (projectVersion < 175)
            {
                this.excludeUnrelatedRowsInTimerArrivalTables_ = false;
            }
            else
            {
                this.excludeUnrelatedRowsInTimerArrivalTables_ = null;
            }

            if (projectVersion < 178)
            {
                this.reportMaterialConsumptionCostAsUsageCostCharged_ = false;
            }
            else
            {
                this.reportMaterialConsumptionCostAsUsageCostCharged_ = null;
            }

            // Both material flags are pinned true below version 180. ReadXml fills only null
            // fields, so when this method runs first, the older attribute names ReadXml accepts
            // below version 235 take effect only for files from 180 to 234.
            if (projectVersion < 180)
            {
                this.alwaysTryImmediatelyConsumeMaterial_ = true;
                this.alwaysTryImmediatelyAllocateMaterial_ = true;
            }
            else
            {
                // Cleared together from version 180 on.
                this.alwaysTryImmediatelyConsumeMaterial_ = null;
                this.alwaysTryImmediatelyAllocateMaterial_ = null;
            }

            // Default-false setting pinned true below version 186.
            if (projectVersion < 186)
            {
                this.evaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression_ = true;
            }
            else
            {
                this.evaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression_ = null;
            }

            if (projectVersion < 188)
            {
                this.alwaysDoFullChecksOfBatchLogicParentQueues_ = false;
            }
            else
            {
                this.alwaysDoFullChecksOfBatchLogicParentQueues_ = null;
            }

            if (projectVersion < 193)
            {
                this.alwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue_ = false;
            }
            else
            {
                this.alwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue_ = null;
            }

            // Default-false setting pinned true below version 194.
            if (projectVersion < 194)
            {
                this.automaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne_ = true;
            }
            else
            {
                this.automaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne_ = null;
            }

            if (projectVersion < 195)
            {
                this.autoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow_ = false;
            }
            else
            {
                this.autoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow_ = null;
            }

            if (projectVersion < 196)
            {
                this.allowIndexingPastRelatedRowsForTableStateIndexing_ = true;
            }
            else
            {
                this.allowIndexingPastRelatedRowsForTableStateIndexing_ = null;
            }

            if (projectVersion < 197)
            {
                this.searchAssociatedObjectsOfCandidateObjectsForTableReferences_ = false;
            }
            else
            {
                this.searchAssociatedObjectsOfCandidateObjectsForTableReferences_ = null;
            }

            // The seized and released process compatibility modes share the version-198 rule.
            if (projectVersion < 198)
            {
                this.onSeizedProcessCompatibilityMode_ = true;
                this.onReleasedProcessCompatibilityMode_ = true;
            }
            else
            {
                this.onSeizedProcessCompatibilityMode_ = null;
                this.onReleasedProcessCompatibilityMode_ = null;
            }

            if (projectVersion < 202)
            {
                this.searchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced_ = false;
            }
            else
            {
                this.searchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced_ = null;
            }

            if (projectVersion < 204)
            {
                this.autoCancelMoveRequestIfResourceReleased_ = false;
            }
            else
            {
                this.autoCancelMoveRequestIfResourceReleased_ = null;
            }

            if (projectVersion < 205)
            {
                this.searchStepUsesExplicitCopyOverTableRowReferences_ = false;
            }
            else
            {
                this.searchStepUsesExplicitCopyOverTableRowReferences_ = null;
            }

            if (projectVersion < 206)
            {
                this.alwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences_ = false;
            }
            else
            {
                this.alwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences_ = null;
            }

            if (projectVersion < 207)
            {
                this.excludeEntitiesTransferringOutOfChildStationsFromResourceUtilization_ = false;
            }
            else
            {
                this.excludeEntitiesTransferringOutOfChildStationsFromResourceUtilization_ = null;
            }

            // Default-true setting pinned false below version 212.
            if (projectVersion < 212)
            {
                this.minimalAutomaticRouteRequestQueueChecking_ = false;
            }
            else
            {
                this.minimalAutomaticRouteRequestQueueChecking_ = null;
            }

            if (projectVersion < 213)
            {
                this.allChangeoverLogicExpressionEvaluationsAllowResourceReferences_ = false;
            }
            else
            {
                this.allChangeoverLogicExpressionEvaluationsAllowResourceReferences_ = null;
            }

            if (projectVersion < 214)
            {
                this.searchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship_ = false;
            }
            else
            {
                this.searchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship_ = null;
            }

            if (projectVersion < 216)
            {
                this.allowTokenBasedTableRowReferencesInQueueRankingExpressions_ = false;
            }
            else
            {
                this.allowTokenBasedTableRowReferencesInQueueRankingExpressions_ = null;
            }

            if (projectVersion < 220)
            {
                this.scheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents_ = false;
            }
            else
            {
                this.scheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents_ = null;
            }

            // Default-false setting pinned true below version 222.
            if (projectVersion < 222)
            {
                this.recordStateVariableValueWheneverStateStatisticFunctionCalled_ = true;
            }
            else
            {
                this.recordStateVariableValueWheneverStateStatisticFunctionCalled_ = null;
            }

            if (projectVersion < 224)
            {
                this.includeStaticAgentObjectInTableReferenceSearches_ = false;
            }
            else
            {
                this.includeStaticAgentObjectInTableReferenceSearches_ = null;
            }

            if (projectVersion < 225)
            {
                this.allowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules_ = false;
            }
            else
            {
                this.allowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules_ = null;
            }

            if (projectVersion < 227)
            {
                this.alwaysUsePropertyParentTableReferences_ = false;
            }
            else
            {
                this.alwaysUsePropertyParentTableReferences_ = null;
            }

            // Default-false setting pinned true below version 237.
            if (projectVersion < 237)
            {
                this.animationOfActiveAgentsShouldPreventRunEnding_ = true;
            }
            else
            {
                this.animationOfActiveAgentsShouldPreventRunEnding_ = null;
            }

            if (projectVersion < 238)
            {
                this.alwaysThrowIfSetSequenceTableRowReferenceError_ = false;
            }
            else
            {
                this.alwaysThrowIfSetSequenceTableRowReferenceError_ = null;
            }

            // Unlike the other rules, both arms assign a non-null value: false below version 239,
            // true from 239. The field is never null after this call, so a ReadXml that follows
            // leaves it as set here.
            if (projectVersion < 239)
            {
                this.useProcessElementTableRowReferences_ = false;
            }
            else
            {
                this.useProcessElementTableRowReferences_ = true;
            }

            // Same two-sided form at version 240: false below, true from 240, never null after
            // this call.
            if (projectVersion < 240)
            {
                this.alwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep_ = false;
            }
            else
            {
                this.alwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep_ = true;
            }

            // Default-false setting pinned true below version 243.
            if (projectVersion < 243)
            {
                this.timeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows_ = true;
            }
            else
            {
                this.timeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows_ = null;
            }

            if (projectVersion < 244)
            {
                this.allowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections_ = false;
            }
            else
            {
                this.allowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections_ = null;
            }

            // Version 245 rule. It sits among the 243 to 248 rules, and because every block is
            // independent its position does not change the result.
            if (projectVersion < 245)
            {
                this.useDoubleStorageForDateTimeStates_ = false;
            }
            else
            {
                this.useDoubleStorageForDateTimeStates_ = null;
            }

            // Both tally observation log settings share the version-247 rule.
            if (projectVersion < 247)
            {
                this.includeTokenInTallyObservationLogExpressionEvaluations_ = false;
                this.includeTallyStatisticInTallyObservationLogExpressionEvaluations_ = false;
            }
            else
            {
                this.includeTokenInTallyObservationLogExpressionEvaluations_ = null;
                this.includeTallyStatisticInTallyObservationLogExpressionEvaluations_ = null;
            }

            if (projectVersion < 248)
            {
                this.includeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations_ = false;
            }
            else
            {
                this.includeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations_ = null;
            }

            // Default-false setting pinned true below version 249.
            if (projectVersion < 249)
            {
                this.automaticNetworkPathExistenceChecksForVisitRequests_ = true;
            }
            else
            {
                this.automaticNetworkPathExistenceChecksForVisitRequests_ = null;
            }

            if (projectVersion < 250)
            {
                this.tableRowReferencesScopedToParent_ = false;
            }
            else
            {
                this.tableRowReferencesScopedToParent_ = null;
            }

            if (projectVersion < 252)
            {
                this.tableRowRuntimeRemovalClearsReferenceToRow_ = false;
            }
            else
            {
                this.tableRowRuntimeRemovalClearsReferenceToRow_ = null;
            }

            // Default-false setting pinned true below version 256.
            if (projectVersion < 256)
            {
                this.reserveBinsQuantSelectionRuleCanAutoCreateStockQuants_ = true;
            }
            else
            {
                this.reserveBinsQuantSelectionRuleCanAutoCreateStockQuants_ = null;
            }

            // Highest threshold here. For a file at version 257 or later, every field this method
            // handles becomes null, except the two table-row-reference fields set to true above.
            if (projectVersion < 257)
            {
                this.treatStockConstraintReservationRequestsAsDemand_ = false;
            }
            else
            {
                this.treatStockConstraintReservationRequestsAsDemand_ = null;
            }
        }

        /// <summary>
        /// Reads the CompatibilitySettings element and, through the callback, each attribute that
        /// WriteXml can produce. Each callback assigns its field only when the field is still null,
        /// so values already present, whether from ApplyVersionDefaults or an earlier setter call,
        /// take precedence over the file. A missing attribute leaves its field null, and the
        /// property then reads as its default.
        /// </summary>
        public bool ReadXml(XmlReader reader, XmlReadContext context)
        {
            // The element name, the callback and a null final argument go to ReadSimpleElement,
            // and its bool result is returned unchanged. The calls inside the callback read
            // through the captured reader.
            return XmlFormatter.ReadSimpleElement(
                reader,
                ElementLocalName,
                attributeReader =>
                {
                    // Every callback follows this pattern: it stores the parsed value only if the
                    // field is still null. Example: a version-73 file pinned
                    // changeNaNToZeroInExpressions_ true, so when ApplyVersionDefaults ran first a
                    // false attribute in that file is ignored; a version-80 file left the field
                    // null, so its attribute decides.
                    XmlFormatter.ReadBoolAttribute(reader, "ChangeNaNToZeroInExpressions", (bool value) => { if (null == changeNaNToZeroInExpressions_) { changeNaNToZeroInExpressions_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "DontUnitConvertStateParameters", (bool value) => { if (null == dontUnitConvertStateParameters_) { dontUnitConvertStateParameters_ = value; } });
                    // ApplyVersionDefaults clears this field for every version, so after that call
                    // the guard never blocks the stack size from the file.
                    XmlFormatter.ReadBoolAttribute(reader, "MaxExpressionStackSize", (int value) => { if (null == maxExpressionStackSize_) { maxExpressionStackSize_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodes", (bool value) => { if (null == ensureForeignNodesCastToNonNodeTypesAreAssociatedNodes_) { ensureForeignNodesCastToNonNodeTypesAreAssociatedNodes_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AlwaysAllowInfinityAsLinkSelectionWeightValue", (bool value) => { if (null == alwaysAllowInfinityAsLinkSelectionWeightValue_) { alwaysAllowInfinityAsLinkSelectionWeightValue_ = value; } });
                    // Default-true setting: the file carries it only as false, and a missing
                    // attribute leaves the field null so that it reads as true.
                    XmlFormatter.ReadBoolAttribute(reader, "AssumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks", (bool value) => { if (null == assumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks_) { assumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "IgnoreShortCircuitEvaluationInExpressions", (bool value) => { if (null == ignoreShortCircuitEvaluationInExpressions_) { ignoreShortCircuitEvaluationInExpressions_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction", (bool value) => { if (null == ignorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction_) { ignorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction", (bool value) => { if (null == throwErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction_) { throwErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction_ = value; } });
                    // ApplyVersionDefaults does not assign this field, so the guard depends only
                    // on whether the field was set before this read.
                    XmlFormatter.ReadBoolAttribute(reader, "UsePerformanceOptimizedSteps", (bool value) => { if (null == usePerformanceOptimizedSteps_) { usePerformanceOptimizedSteps_ = value; } });
                    // Keeps the pinned text for files below version 97; otherwise it stores the
                    // attribute text.
                    XmlFormatter.ReadBoolAttribute(reader, "DefaultListStateResultsClassificationDataItemString", (string value) => { if (null == defaultListStateResultsClassificationDataItemString_) { defaultListStateResultsClassificationDataItemString_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "PreventMonitorTriggeringDuringStateInitialization", (bool value) => { if (null == preventMonitorTriggeringDuringStateInitialization_) { preventMonitorTriggeringDuringStateInitialization_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable", (bool value) => { if (null == harvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable_) { harvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections", (bool value) => { if (null == alwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections_) { alwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "SetCurrentJobStepWhenSettingRowOnSequenceDestinationTable", (bool value) => { if (null == setCurrentJobStepWhenSettingRowOnSequenceDestinationTable_) { setCurrentJobStepWhenSettingRowOnSequenceDestinationTable_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "UseConsistentTableReferenceSearches", (bool value) => { if (null == useConsistentTableReferenceSearches_) { useConsistentTableReferenceSearches_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "IgnoreTableReferencesWhenResolvingScheduleExceptions", (bool value) => { if (null == ignoreTableReferencesWhenResolvingScheduleExceptions_) { ignoreTableReferencesWhenResolvingScheduleExceptions_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "IncludeContextObjectInTableReferenceSearches", (bool value) => { if (null == includeContextObjectInTableReferenceSearches_) { includeContextObjectInTableReferenceSearches_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AlwaysAllocateResourcesToFirstEligibleSeizeRequests", (bool value) => { if (null == alwaysAllocateResourcesToFirstEligibleSeizeRequests_) { alwaysAllocateResourcesToFirstEligibleSeizeRequests_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "IgnoreTableReferencesWhenResolvingTableStatesIndexedByRow", (bool value) => { if (null == ignoreTableReferencesWhenResolvingTableStatesIndexedByRow_) { ignoreTableReferencesWhenResolvingTableStatesIndexedByRow_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep", (bool value) => { if (null == automaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep_) { automaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "UseExecutingTokenToEvaluateRouteStepSelectionConditionExpression", (bool value) => { if (null == useExecutingTokenToEvaluateRouteStepSelectionConditionExpression_) { useExecutingTokenToEvaluateRouteStepSelectionConditionExpression_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations", (bool value) => { if (null == nodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations_) { nodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AllowRouteRequestQueueBypassing", (bool value) => { if (null == allowRouteRequestQueueBypassing_) { allowRouteRequestQueueBypassing_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "RunOnEvaluatingRouteRequestAsRegularProcess", (bool value) => { if (null == runOnEvaluatingRouteRequestAsRegularProcess_) { runOnEvaluatingRouteRequestAsRegularProcess_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess", (bool value) => { if (null == runResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess_) { runResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess", (bool value) => { if (null == runResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess_) { runResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess_ = value; } });
                    // The attribute name is the one WriteXml uses for
                    // ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased, not
                    // the property name.
                    XmlFormatter.ReadBoolAttribute(reader, "OnResourceCapacityIncreaseScheduleLateCurrentEventToTryAllocateCapacity", (bool value) => { if (null == scheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased_) { scheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken", (bool value) => { if (null == tokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken_) { tokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "RoutingGroupAsContextOnEvaluatingToken", (bool value) => { if (null == routingGroupAsContextOnEvaluatingToken_) { routingGroupAsContextOnEvaluatingToken_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted", (bool value) => { if (null == scheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted_) { scheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "ExcludeUnrelatedRowsInTimerArrivalTables", (bool value) => { if (null == excludeUnrelatedRowsInTimerArrivalTables_) { excludeUnrelatedRowsInTimerArrivalTables_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "ReportMaterialConsumptionCostAsUsageCostCharged", (bool value) => { if (null == reportMaterialConsumptionCostAsUsageCostCharged_) { reportMaterialConsumptionCostAsUsageCostCharged_ = value; } });
                    // The file version decides which attribute names hold the two material
                    // settings; files below version 235 use older names.
                    if (context.GetFileVersion() < 235)
                    {
                        // The older consume attribute has the same meaning and maps straight onto
                        // the field.
                        XmlFormatter.ReadBoolAttribute(reader, "AllowMaterialAllocationQueueBypassing", (bool value) => { if (null == alwaysTryImmediatelyConsumeMaterial_) { alwaysTryImmediatelyConsumeMaterial_ = value; } });
                        // The older allocate attribute has the opposite meaning, so its value is
                        // negated: true in the file stores false. For files below version 180, if
                        // ApplyVersionDefaults ran first, the field is already true and this
                        // callback stores nothing.
                        XmlFormatter.ReadBoolAttribute(reader, "ScheduleLateCurrentEventToTryAllocatingWhenMaterialProduced", (bool value) => { if (null == alwaysTryImmediatelyAllocateMaterial_) { alwaysTryImmediatelyAllocateMaterial_ = !value; } });
                    }
                    else
                    {
                        // From version 235 the attribute names match the property names that
                        // WriteXml writes.
                        XmlFormatter.ReadBoolAttribute(reader, "AlwaysTryImmediatelyConsumeMaterial", (bool value) => { if (null == alwaysTryImmediatelyConsumeMaterial_) { alwaysTryImmediatelyConsumeMaterial_ = value; } });
                        XmlFormatter.ReadBoolAttribute(reader, "AlwaysTryImmediatelyAllocateMaterial", (bool value) => { if (null == alwaysTryImmediatelyAllocateMaterial_) { alwaysTryImmediatelyAllocateMaterial_ = value; } });
                    }
                    // Attribute names no longer depend on the version for the settings that
                    // follow.
                    XmlFormatter.ReadBoolAttribute(reader, "EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression", (bool value) => { if (null == evaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression_) { evaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AlwaysDoFullChecksOfBatchLogicParentQueues", (bool value) => { if (null == alwaysDoFullChecksOfBatchLogicParentQueues_) { alwaysDoFullChecksOfBatchLogicParentQueues_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue", (bool value) => { if (null == alwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue_) { alwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne", (bool value) => { if (null == automaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne_) { automaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AutoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow", (bool value) => { if (null == autoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow_) { autoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AllowIndexingPastRelatedRowsForTableStateIndexing", (bool value) => { if (null == allowIndexingPastRelatedRowsForTableStateIndexing_) { allowIndexingPastRelatedRowsForTableStateIndexing_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "SearchAssociatedObjectsOfCandidateObjectsForTableReferences", (bool value) => { if (null == searchAssociatedObjectsOfCandidateObjectsForTableReferences_) { searchAssociatedObjectsOfCandidateObjectsForTableReferences_ = value; } });
                    // The two process compatibility modes are separate attributes, although
                    // ApplyVersionDefaults pins them together.
                    XmlFormatter.ReadBoolAttribute(reader, "OnSeizedProcessCompatibilityMode", (bool value) => { if (null == onSeizedProcessCompatibilityMode_) { onSeizedProcessCompatibilityMode_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "OnReleasedProcessCompatibilityMode", (bool value) => { if (null == onReleasedProcessCompatibilityMode_) { onReleasedProcessCompatibilityMode_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced", (bool value) => { if (null == searchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced_) { searchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AutoCancelMoveRequestIfResourceReleased", (bool value) => { if (null == autoCancelMoveRequestIfResourceReleased_) { autoCancelMoveRequestIfResourceReleased_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "SearchStepUsesExplicitCopyOverTableRowReferences", (bool value) => { if (null == searchStepUsesExplicitCopyOverTableRowReferences_) { searchStepUsesExplicitCopyOverTableRowReferences_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences", (bool value) => { if (null == alwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences_) { alwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization", (bool value) => { if (null == excludeEntitiesTransferringOutOfChildStationsFromResourceUtilization_) { excludeEntitiesTransferringOutOfChildStationsFromResourceUtilization_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "MinimalAutomaticRouteRequestQueueChecking", (bool value) => { if (null == minimalAutomaticRouteRequestQueueChecking_) { minimalAutomaticRouteRequestQueueChecking_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AllChangeoverLogicExpressionEvaluationsAllowResourceReferences", (bool value) => { if (null == allChangeoverLogicExpressionEvaluationsAllowResourceReferences_) { allChangeoverLogicExpressionEvaluationsAllowResourceReferences_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship", (bool value) => { if (null == searchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship_) { searchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AllowTokenBasedTableRowReferencesInQueueRankingExpressions", (bool value) => { if (null == allowTokenBasedTableRowReferencesInQueueRankingExpressions_) { allowTokenBasedTableRowReferencesInQueueRankingExpressions_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents", (bool value) => { if (null == scheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents_) { scheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "RecordStateVariableValueWheneverStateStatisticFunctionCalled", (bool value) => { if (null == recordStateVariableValueWheneverStateStatisticFunctionCalled_) { recordStateVariableValueWheneverStateStatisticFunctionCalled_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "IncludeStaticAgentObjectInTableReferenceSearches", (bool value) => { if (null == includeStaticAgentObjectInTableReferenceSearches_) { includeStaticAgentObjectInTableReferenceSearches_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules", (bool value) => { if (null == allowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules_) { allowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AlwaysUsePropertyParentTableReferences", (bool value) => { if (null == alwaysUsePropertyParentTableReferences_) { alwaysUsePropertyParentTableReferences_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AnimationOfActiveAgentsShouldPreventRunEnding", (bool value) => { if (null == animationOfActiveAgentsShouldPreventRunEnding_) { animationOfActiveAgentsShouldPreventRunEnding_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AlwaysThrowIfSetSequenceTableRowReferenceError", (bool value) => { if (null == alwaysThrowIfSetSequenceTableRowReferenceError_) { alwaysThrowIfSetSequenceTableRowReferenceError_ = value; } });
                    // After ApplyVersionDefaults this field is never null, so in that sequence
                    // this callback stores nothing.
                    XmlFormatter.ReadBoolAttribute(reader, "UseProcessElementTableRowReferences", (bool value) => { if (null == useProcessElementTableRowReferences_) { useProcessElementTableRowReferences_ = value; } });
                    // Attribute name without RowCounts, matching the string WriteXml writes for
                    // this property.
                    XmlFormatter.ReadBoolAttribute(reader, "AlwaysConsiderParentTokenTableRowReferencesWhenResolvingSearchStep", (bool value) => { if (null == alwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep_) { alwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows", (bool value) => { if (null == timeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows_) { timeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections", (bool value) => { if (null == allowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections_) { allowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "IncludeTokenInTallyObservationLogExpressionEvaluations", (bool value) => { if (null == includeTokenInTallyObservationLogExpressionEvaluations_) { includeTokenInTallyObservationLogExpressionEvaluations_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "IncludeTallyStatisticInTallyObservationLogExpressionEvaluations", (bool value) => { if (null == includeTallyStatisticInTallyObservationLogExpressionEvaluations_) { includeTallyStatisticInTallyObservationLogExpressionEvaluations_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations", (bool value) => { if (null == includeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations_) { includeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "AutomaticNetworkPathExistenceChecksForVisitRequests", (bool value) => { if (null == automaticNetworkPathExistenceChecksForVisitRequests_) { automaticNetworkPathExistenceChecksForVisitRequests_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "TableRowReferencesScopedToParent", (bool value) => { if (null == tableRowReferencesScopedToParent_) { tableRowReferencesScopedToParent_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "TableRowRuntimeRemovalClearsReferenceToRow", (bool value) => { if (null == tableRowRuntimeRemovalClearsReferenceToRow_) { tableRowRuntimeRemovalClearsReferenceToRow_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "UseDoubleStorageForDateTimeStates", (bool value) => { if (null == useDoubleStorageForDateTimeStates_) { useDoubleStorageForDateTimeStates_ = value; } });
                    XmlFormatter.ReadBoolAttribute(reader, "ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants", (bool value) => { if (null == reserveBinsQuantSelectionRuleCanAutoCreateStockQuants_) { reserveBinsQuantSelectionRuleCanAutoCreateStockQuants_ = value; } });
                    // Last attribute read. A setting added to WriteXml needs a call here with the
                    // identical attribute name and a null guard on its own field, or its value is
                    // written but never reloaded.
                    XmlFormatter.ReadBoolAttribute(reader, "TreatStockConstraintReservationRequestsAsDemand", (bool value) => { if (null == treatStockConstraintReservationRequestsAsDemand_) { treatStockConstraintReservationRequestsAsDemand_ = value; } });
                },
                null
           );         
        }
    }
}
