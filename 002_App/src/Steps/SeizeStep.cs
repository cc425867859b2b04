/*
 * Defines a step that releases resources held by an owner object. Execute resolves the owner and
 * rents a seize request from the run context's pool. It adds one requirement per row of the
 * ResourceReleases repeat group. When the release-operation-resources option is on, it also adds
 * requirements for flagged activity rows of the owner's current operation. ReleaseRequests then
 * releases units for each requirement, reports shortfalls, disposes the request, and the token
 * leaves by the primary exit. CreateStepRunSpace builds a precomputed SeizeStepRunSpace for the
 * simple single-row case. GetPropertyForLoad and DoVersionUpgrade map property names and values
 * from older files onto the current layout.
 */
namespace Steps
{
    internal class SeizeStep : Definitions.SeededDefinitionBase<ReleaseStep>
    {
        /// <summary>
        /// These fields are filled only by BindToPropertyInstances. The getters below return null
        /// until it has run.
        /// </summary>
        private Storage.EnumGridProperty ownerType;
        private LogExpressions.ElementPropertyInstance ownerObject;
        private Tables.RepeatGroup resourceReleases;
        private Storage.EnumGridProperty seizedResourcesFilterType;
        private Storage.NumericExpression seizedResourcesFilterToken;
        private Storage.NumericExpression seizedResourcesFilterTask;
        private Storage.BoolExpression useStrictListReferencing;
        private Storage.EnumGridProperty releaseOperationResources;
        private Storage.BoolExpression immediatelyTryAllocate;
        public SeizeStep(string name, Constraints.ServiceContainer services) : base(name, services)
        {
        }
        protected override void BindToPropertyInstances()
        {
            // Each property is found by its exact name in propertyGroup. The `as` cast leaves a
            // field null if the found property has another type.
            this.SetOwnerType((object)propertyGroup.Find(property => property.Name == "OwnerType", AllocationModel.FactoryFlag.Flag0) as Storage.EnumGridProperty);
            this.SetOwnerObject((object)propertyGroup.Find(property => property.Name == "OwnerObject", AllocationModel.FactoryFlag.Flag0) as LogExpressions.ElementPropertyInstance);
            this.SetResourceReleases((object)propertyGroup.Find(property => property.Name == "ResourceReleases", AllocationModel.FactoryFlag.Flag0) as Tables.RepeatGroup);
            this.SetSeizedResourcesFilterType((object)propertyGroup.Find(property => property.Name == "SeizedResourcesFilterType", AllocationModel.FactoryFlag.Flag0) as Storage.EnumGridProperty);
            this.SetSeizedResourcesFilterToken((object)propertyGroup.Find(property => property.Name == "SeizedResourcesFilterToken", AllocationModel.FactoryFlag.Flag0) as Storage.NumericExpression);
            this.SetSeizedResourcesFilterTask((object)propertyGroup.Find(property => property.Name == "SeizedResourcesFilterTask", AllocationModel.FactoryFlag.Flag0) as Storage.NumericExpression);
            this.SetUseStrictListReferencing((object)propertyGroup.Find(property => property.Name == "UseStrictListReferencing", AllocationModel.FactoryFlag.Flag0) as Storage.BoolExpression);
            this.SetReleaseOperationResources((object)propertyGroup.Find(property => property.Name == "ReleaseOperationResources", AllocationModel.FactoryFlag.Flag0) as Storage.EnumGridProperty);
            this.SetImmediatelyTryAllocate((object)propertyGroup.Find(property => property.Name == "ImmediatelyTryAllocate", AllocationModel.FactoryFlag.Flag0) as Storage.BoolExpression);
            // Base binding runs only after this class's own fields are set.
            base.BindToPropertyInstances();
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.EnumGridProperty GetOwnerType()
        {
            return ownerType;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetOwnerType(Storage.EnumGridProperty value)
        {
            ownerType = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public LogExpressions.ElementPropertyInstance GetOwnerObject()
        {
            return ownerObject;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetOwnerObject(LogExpressions.ElementPropertyInstance value)
        {
            ownerObject = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Tables.RepeatGroup GetResourceReleases()
        {
            return resourceReleases;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetResourceReleases(Tables.RepeatGroup value)
        {
            resourceReleases = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.EnumGridProperty GetSeizedResourcesFilterType()
        {
            return seizedResourcesFilterType;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetSeizedResourcesFilterType(Storage.EnumGridProperty value)
        {
            seizedResourcesFilterType = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.NumericExpression GetSeizedResourcesFilterToken()
        {
            return seizedResourcesFilterToken;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetSeizedResourcesFilterToken(Storage.NumericExpression value)
        {
            seizedResourcesFilterToken = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.NumericExpression GetSeizedResourcesFilterTask()
        {
            return seizedResourcesFilterTask;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetSeizedResourcesFilterTask(Storage.NumericExpression value)
        {
            seizedResourcesFilterTask = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.BoolExpression GetUseStrictListReferencing()
        {
            return useStrictListReferencing;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetUseStrictListReferencing(Storage.BoolExpression value)
        {
            useStrictListReferencing = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.EnumGridProperty GetReleaseOperationResources()
        {
            return releaseOperationResources;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetReleaseOperationResources(Storage.EnumGridProperty value)
        {
            releaseOperationResources = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.BoolExpression GetImmediatelyTryAllocate()
        {
            return immediatelyTryAllocate;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetImmediatelyTryAllocate(Storage.BoolExpression value)
        {
            immediatelyTryAllocate = value;
        }
        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            // The owner is resolved from the owner type and owner object properties for this
            // token.
            Storage.ObjectRunSpace owner = Properties.ElementResolver.ResolveElementFromPropertyValue<Storage.ObjectRunSpace>((Calendars.ExecutionContext)token, (this.GetOwnerType()), (Properties2.PropertyInstance)this.GetOwnerObject(), false, false);
            if (owner == null)
            {
                // Without an owner, nothing is rented or released, and the token continues
                // straight on.
                PrimaryExit.Execute(token, false);
                return;
            }
            // The strict list referencing flag is resolved per token, so it can differ between
            // executions.
            global::Routing.SeizeRequest request = ((LogExpressions.ElementRunSpace)token).GetRunContext().GetSeizeRequestPool().Rent(token, owner, (this.GetSeizedResourcesFilterType()), (this.GetSeizedResourcesFilterToken()), (this.GetSeizedResourcesFilterTask()), (this.GetUseStrictListReferencing().ResolveBooleanValue(token, token.ParentRunSpace)));
            // The row count is evaluated per token, so an expression-driven repeat group can give
            // a different number of releases each time.
            int count = this.GetResourceReleases().GetRowCount((Calendars.ExecutionContext)token, (token.ParentRunSpace), (LogExpressions.ElementRunSpace)null);
            for (int row = 0; row < count; row++)
            {
                // Handles made from the scope are used only inside this using block, which
                // disposes the scope after each row.
                using (AllocationModel.ResolutionScope scope = this.GetResourceReleases().CreateRowScope(row, (Calendars.ExecutionContext)token, (token.ParentRunSpace), (LogExpressions.ElementRunSpace)null, Descriptors.StatisticsOption.Option0))
                {
                    // Handles are made by column index. Columns 0–11 here must match the
                    // ResourceReleases column layout, which GetPropertyForLoad and
                    // CreateStepRunSpace also index.
                    AllocationModel.ElementHandle<Storage.EnumGridProperty> objectType = scope.CreateHandle<Storage.EnumGridProperty>(0);
                    AllocationModel.ElementHandle<ModelElements.CollectionArgument> objectName = scope.CreateHandle<ModelElements.CollectionArgument>(1);
                    AllocationModel.ElementHandle<PropertyGrid.CollectionReference> objectListName = scope.CreateHandle<PropertyGrid.CollectionReference>(2);
                    AllocationModel.ElementHandle<Storage.EnumGridProperty> quantityType = scope.CreateHandle<Storage.EnumGridProperty>(3);
                    AllocationModel.ElementHandle<Storage.NumericExpression> numberOfObjects = scope.CreateHandle<Storage.NumericExpression>(4);
                    AllocationModel.ElementHandle<Storage.NumericExpression> unitsPerObject = scope.CreateHandle<Storage.NumericExpression>(5);
                    AllocationModel.ElementHandle<Storage.EnumGridProperty> releaseOrder = scope.CreateHandle<Storage.EnumGridProperty>(6);
                    AllocationModel.ElementHandle<Storage.NumericExpression> releaseCondition = scope.CreateHandle<Storage.NumericExpression>(7);
                    AllocationModel.ElementHandle<Storage.NumericExpression> keepReservedCondition = scope.CreateHandle<Storage.NumericExpression>(8);
                    AllocationModel.ElementHandle<Storage.NumericExpression> reservationTimeout = scope.CreateHandle<Storage.NumericExpression>(9);
                    AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance> onReleasedProcess = scope.CreateHandle<LogExpressions.ElementPropertyInstance>(10);
                    AllocationModel.ElementHandle<Storage.NumericExpression> skipCondition = scope.CreateHandle<Storage.NumericExpression>(11);
                    // Columns this step has no use for, such as selection goal and visit settings,
                    // are passed as Empty handles. The row index lets the request resolve the
                    // handles in the context of that row.
                    request.TrySeizeWithProperties((App.Inventory.ConstraintLogicRunSpace)null, objectType, objectName, objectListName, quantityType, numberOfObjects, unitsPerObject, AllocationModel.ElementHandle<Storage.EnumGridProperty>.Empty, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, releaseCondition, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, releaseOrder, keepReservedCondition, reservationTimeout, AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance>.Empty, onReleasedProcess, AllocationModel.ElementHandle<Storage.EnumGridProperty>.Empty, AllocationModel.ElementHandle<Definitions.ItemSelectionValue>.Empty, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, AllocationModel.ElementHandle<Storage.EnumGridProperty>.Empty, AllocationModel.ElementHandle<Storage.EnumGridProperty>.Empty, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance>.Empty, skipCondition, row, true);
                }
            }
            // The option is evaluated as a number, and any value above zero turns on release of
            // resources tied to the owner's current operation.
            if ((double)(this.GetReleaseOperationResources().Evaluate(token, (token.ParentRunSpace))) > 0d)
            {
                Nodes.TravelingEntity entity = ((object)owner as Nodes.TravelingEntity);
                // The owner must be a traveling entity with a traveler state whose active segment
                // is above zero. Otherwise a property error naming the owner is reported.
                if (entity == null || entity.GetTravelerState() == null || (entity.GetTravelerState().GetActiveSegment() <= 0))
                {
                    Properties.ErrorReporter.ReportPropertyError((Calendars.ExecutionContext)token, (Properties2.PropertyInstance)(this.GetReleaseOperationResources()), (string.Format((global::Localization.ResourceStrings.ErrorEntityNotPerformingOperationActivity()), (object)(owner.HierarchicalName))));
                }
                AllocationModel.RunTracker tracker = (entity.GetTravelerState());
                // The active segment number is used as the index to fetch the current segment.
                AllocationModel.RunSegment segment = (tracker.GetSegment((tracker.GetActiveSegment())));
                if ((tracker.GetCounter() < (tracker.GetActiveSegment())) && segment.GetBatchIndex() == segment.GetBatchCount())
                {
                    // The operation's definition is taken from the tracker's run context, and its
                    // value expression holds the activity resource rows.
                    App.Inventory.SeizeElement operation = ((object)tracker.GetRunContext().ElementDefinition as App.Inventory.SeizeElement);
                    // Count is reused here for the activity rows, evaluated in the tracker's run
                    // context.
                    count = (operation.GetValueExpression().GetRowCount((Calendars.ExecutionContext)token, (token.ParentRunSpace), (LogExpressions.ElementRunSpace)(tracker.GetRunContext())));
                    if (count > 0)
                    {
                        if (request == null)
                        {
                            // Any request rented here has no task filter and uses non-strict list
                            // referencing.
                            request = ((LogExpressions.ElementRunSpace)token).GetRunContext().GetSeizeRequestPool().Rent(token, owner, (this.GetSeizedResourcesFilterType()), (this.GetSeizedResourcesFilterToken()), (Storage.NumericExpression)null, false);
                        }
                        for (int activityRow = 0; activityRow < count; activityRow++)
                        {
                            if ((tracker.GetFlags()[activityRow]))
                            {
                                using (AllocationModel.ResolutionScope activityScope = operation.GetValueExpression().CreateRowScope(activityRow, (Calendars.ExecutionContext)token, (token.ParentRunSpace), (LogExpressions.ElementRunSpace)(tracker.GetRunContext()), Descriptors.StatisticsOption.Option0))
                                {
                                    // The activity rows use a different column layout: 3 is number
                                    // of objects, 4 is units per object, 9 is the on-released
                                    // process, 10 is the activity range and 11 is the activity
                                    // number.
                                    AllocationModel.ElementHandle<Storage.EnumGridProperty> objectType = activityScope.CreateHandle<Storage.EnumGridProperty>(0);
                                    AllocationModel.ElementHandle<ModelElements.CollectionArgument> objectName = activityScope.CreateHandle<ModelElements.CollectionArgument>(1);
                                    AllocationModel.ElementHandle<PropertyGrid.CollectionReference> objectListName = activityScope.CreateHandle<PropertyGrid.CollectionReference>(2);
                                    AllocationModel.ElementHandle<Storage.NumericExpression> numberOfObjects = activityScope.CreateHandle<Storage.NumericExpression>(3);
                                    AllocationModel.ElementHandle<Storage.NumericExpression> unitsPerObject = activityScope.CreateHandle<Storage.NumericExpression>(4);
                                    AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance> onReleasedProcess = activityScope.CreateHandle<LogExpressions.ElementPropertyInstance>(9);
                                    AllocationModel.ElementHandle<Storage.EnumGridProperty> activityRange = activityScope.CreateHandle<Storage.EnumGridProperty>(10);
                                    AllocationModel.ElementHandle<ModelElements.UnitizedNumericProperty> activityNumberHandle = activityScope.CreateHandle<ModelElements.UnitizedNumericProperty>(11);
                                    Dorvetec.DorvetecEnums.ActivityRange range = (Dorvetec.DorvetecEnums.ActivityRange)(object)(activityRange.ResolveEnum(token, token.ParentRunSpace, activityRow));
                                    // The activity number is truncated through double to int. For
                                    // example, 2.7 becomes 2.
                                    int activityNumber = (int)(double)activityNumberHandle.Resolve((Calendars.ExecutionContext)token, token.ParentRunSpace, activityRow);
                                    bool release = false;
                                    // The activity count is the number of rows in the operation's
                                    // count expression.
                                    int activityCount = operation.GetCountExpression().Rows.Count;
                                    switch (range)
                                    {
                                        case Dorvetec.DorvetecEnums.ActivityRange.AllActivities:
                                        {
                                            // Release happens only at the last activity. Example:
                                            // with 3 activities, it happens when the active
                                            // segment is 3.
                                            if (tracker.GetActiveSegment() == activityCount)
                                            {
                                                release = true;
                                            }
                                        }
                                        break;
                                        case Dorvetec.DorvetecEnums.ActivityRange.SpecificActivity:
                                        {
                                            // Release happens once the active segment has reached
                                            // or passed the activity number, but only if the
                                            // counter has not yet reached it. This catches
                                            // segments skipped between checks. Example: number 2,
                                            // counter 1, active segment 3 gives a release.
                                            if ((activityNumber > 0) && (tracker.GetActiveSegment() >= activityNumber) && (tracker.GetCounter() < activityNumber))
                                            {
                                                release = true;
                                            }
                                        }
                                        break;
                                        case Dorvetec.DorvetecEnums.ActivityRange.ExceptSpecificActivity:
                                        {
                                            // For an activity number from 1 to the activity count,
                                            // release happens either just before the excluded
                                            // activity or at the last activity when the excluded
                                            // one is not last. Example: 4 activities with number 3
                                            // releases at segment 2.
                                            if ((activityNumber > 0) && (activityNumber <= activityCount))
                                            {
                                                if (tracker.GetActiveSegment() == activityNumber - 1)
                                                {
                                                    release = true;
                                                }
                                                else if (tracker.GetActiveSegment() == activityCount && activityNumber < activityCount)
                                                {
                                                    release = true;
                                                }
                                            }
                                            else if (tracker.GetActiveSegment() == activityCount)
                                            {
                                                release = true;
                                            }
                                        }
                                        break;
                                    }
                                    // Range values outside these three cases leave release false.
                                    if (release)
                                    {
                                        // The flag is cleared before the seize call, which marks
                                        // this activity row as handled.
                                        tracker.GetFlags()[activityRow] = false;
                                        // The quantity type is passed Empty here, unlike the
                                        // ResourceReleases rows. The activity row index is used
                                        // for resolution.
                                        request.TrySeizeWithProperties((App.Inventory.ConstraintLogicRunSpace)null, objectType, objectName, objectListName, AllocationModel.ElementHandle<Storage.EnumGridProperty>.Empty, numberOfObjects, unitsPerObject, AllocationModel.ElementHandle<Storage.EnumGridProperty>.Empty, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, AllocationModel.ElementHandle<Storage.EnumGridProperty>.Empty, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance>.Empty, onReleasedProcess, AllocationModel.ElementHandle<Storage.EnumGridProperty>.Empty, AllocationModel.ElementHandle<Definitions.ItemSelectionValue>.Empty, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, AllocationModel.ElementHandle<Storage.EnumGridProperty>.Empty, AllocationModel.ElementHandle<Storage.EnumGridProperty>.Empty, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance>.Empty, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, activityRow, true);
                                    }
                                }
                            }
                        }
                    }
                    tracker.SetCounter((tracker.GetActiveSegment()));
                }
            }
            // Immediate allocation is resolved per token. Both the ResourceReleases rows and the
            // operation rows are released together through the one request.
            this.ReleaseRequests(token, owner, request, (this.GetImmediatelyTryAllocate().ResolveBooleanValue(token, token.ParentRunSpace)));
            PrimaryExit.Execute(token, false);
        }
        /// <summary>
        /// Releases every active requirement in the request, then disposes it. The request must not
        /// be used after this call.
        /// </summary>
        private void ReleaseRequests(Definitions.TokenRunSpace2 token, Storage.ObjectRunSpace owner, global::Routing.SeizeRequest request, bool tryAllocate)
        {
            // A null request means nothing to release or dispose.
            if (request == null)
            {
                return;
            }
            // A request with no active requirements is disposed without releasing anything.
            if (request.GetActiveCount() == 0)
            {
                request.Dispose();
                return;
            }
            for (int index = 0; index < request.GetActiveCount(); index++)
            {
                global::Routing.ResourceRequirement requirement = (request.RequestView[index]);
                // Available entities are asked for with true, except for parent-object
                // requirements, which pass false.
                System.Collections.Generic.List<Storage.ObjectRunSpace> seized = (requirement.GetAvailableEntities((!(requirement.ObjectSeizeType == Dorvetec.DorvetecEnums.ObjectSeizeType.ParentObject))));
                // Only when QuantityKind is 0 is having fewer seized entities than required
                // reported. The loop below is bounded by both counts.
                if (((int)(requirement.QuantityKind) == 0) && seized.Count < (requirement.ComputeNumberOfResources()))
                {
                    string format = (global::Localization.ResourceStrings.ErrorReleaseStepInsufficientSeizedResourcesException());
                    Properties.ErrorReporter.ReportErrorInContext((Calendars.ExecutionContext)token, (string.Format(format, owner.HierarchicalName, requirement.ObjectSeizeType.ToString(), requirement.HierarchicalName, requirement.ComputeNumberOfResources().ToString(), seized.Count.ToString())));
                }
                // The trace shows the smaller of the seized and required counts, which is how many
                // releases the loop attempts.
                if ((token.TraceFlag))
                {
                    string traceFormat = (global::Localization.ResourceStrings.ReleaseStepAttemptingToReleaseResources());
                    string message = (string.Format(traceFormat, owner.HierarchicalName, System.Math.Min(seized.Count, requirement.ComputeNumberOfResources()).ToString(), requirement.ObjectSeizeType.ToString(), requirement.HierarchicalName));
                    token.traceMethod(token, (global::Localization.ScopeKind.Scope0), (message));
                }
                // Example: with 5 seized and 3 required, positions 0–2 are released; with 2 seized
                // and 3 required, only 2 are released.
                for (int position = 0; ((position < ((seized.Count)) && (position < ((requirement.ComputeNumberOfResources()))))); position++)
                {
                    // FirstSeized walks from the start of the seized list. Any other order walks
                    // from the end. Example: with 5 seized, position 0 picks index 4.
                    Storage.ObjectRunSpace resource = seized[(requirement.ReleaseOrder == Dorvetec.DorvetecEnums.ObjectReleaseOrder.FirstSeized) ? position : (seized.Count - 1 - position)];
                    PropertyGrid.ColumnValue column;
                    // The result of TryGetResourceSpecifier is ignored. The column is still passed
                    // to the timeout and units calls.
                    requirement.TryGetResourceSpecifier(resource, out column);
                    bool keepReserved;
                    double reservationTimeout;
                    // The keep-reserved flag and its timeout come together from the requirement
                    // for this resource and column.
                    keepReserved = (requirement.TryReserveTimeout(resource, column, out reservationTimeout));
                    int units = (requirement.ComputeUnitsPerResource(resource, column));
                    // ReleaseUnits returns the amount actually released, compared as a double
                    // against the requested units.
                    double released = (owner.ReleaseUnits(token, resource, (units), requirement, (requirement.ReleaseOrder), (requirement.OnReleasedProcess), (requirement.ResourceList), keepReserved, reservationTimeout, tryAllocate));
                    if ((int)(requirement.QuantityKind) == 0 && released < (units))
                    {
                        string shortfallFormat = (global::Localization.ResourceStrings.ErrorReleaseStepInsufficientResourceCapacityReleasedException());
                        Properties.ErrorReporter.ReportErrorInContext((Calendars.ExecutionContext)token, (string.Format(shortfallFormat, owner.HierarchicalName, resource.HierarchicalName, (object)units, released.ToString())));
                    }
                }
            }
            // The request is disposed after all requirements are processed.
            request.Dispose();
        }
        /// <summary>
        /// Returns a precomputed executor, or null when the configuration can't be fixed ahead of
        /// time. Values resolved here use a null execution context and the sequence's parent run
        /// space, and are then held for the executor's life.
        /// </summary>
        public override Descriptors.DefinitionExecutor CreateStepRunSpace(Definitions.StepSequence sequence)
        {
            // Dynamic references mean values can change per token, so no executor is made.
            if (propertyGroup.HasDynamicReferences())
            {
                return null;
            }
            int rowCount = (this.GetResourceReleases().GetRowCount((Calendars.ExecutionContext)null, (sequence.ParentRunSpace), (LogExpressions.ElementRunSpace)null));
            // The executor holds a single requirement, so more than one row returns null. Zero
            // rows is allowed and uses the defaults below.
            if (rowCount > 1)
            {
                return null;
            }
            // Operation-based release needs per-token traveler state, so an executor is not made
            // when it is True.
            if ((Dorvetec.DorvetecEnums.BooleanType)(object)this.GetReleaseOperationResources().GetEnumValue((Calendars.ExecutionContext)null, (sequence.ParentRunSpace)) == Dorvetec.DorvetecEnums.BooleanType.True)
            {
                return null;
            }
            bool useStrict = (this.GetUseStrictListReferencing().ResolveBooleanValue(null, (sequence.ParentRunSpace)));
            bool tryAllocate = (this.GetImmediatelyTryAllocate().ResolveBooleanValue(null, (sequence.ParentRunSpace)));
            // These defaults are what the executor gets when ResourceReleases has no rows.
            Dorvetec.DorvetecEnums.ObjectSeizeType seizeType = Dorvetec.DorvetecEnums.ObjectSeizeType.Specific;
            Storage.ObjectRunSpace specificObject = null;
            AllocationModel.ElementHandle<PropertyGrid.CollectionReference> objectListName = AllocationModel.ElementHandle<PropertyGrid.CollectionReference>.Empty;
            Dorvetec.Engine.Resources.QuantityType quantityType = (Dorvetec.Engine.Resources.QuantityType.Specific);
            AllocationModel.ElementHandle<Storage.NumericExpression> numberOfObjects = AllocationModel.ElementHandle<Storage.NumericExpression>.Empty;
            AllocationModel.ElementHandle<Storage.NumericExpression> unitsPerObject = AllocationModel.ElementHandle<Storage.NumericExpression>.Empty;
            Dorvetec.DorvetecEnums.ObjectReleaseOrder releaseOrder = Dorvetec.DorvetecEnums.ObjectReleaseOrder.FirstSeized;
            AllocationModel.ElementHandle<Storage.NumericExpression> releaseCondition = AllocationModel.ElementHandle<Storage.NumericExpression>.Empty;
            AllocationModel.ElementHandle<Storage.NumericExpression> keepReservedCondition = AllocationModel.ElementHandle<Storage.NumericExpression>.Empty;
            AllocationModel.ElementHandle<Storage.NumericExpression> reservationTimeout = AllocationModel.ElementHandle<Storage.NumericExpression>.Empty;
            Definitions.StepSequence onReleasedProcess = null;
            AllocationModel.ElementHandle<Storage.NumericExpression> skipCondition = AllocationModel.ElementHandle<Storage.NumericExpression>.Empty;
            if (rowCount > 0)
            {
                // Only row 0 is read. It is the single row allowed by the check above.
                using (AllocationModel.ResolutionScope scope = this.GetResourceReleases().CreateRowScope(0, (Calendars.ExecutionContext)null, (sequence.ParentRunSpace), (LogExpressions.ElementRunSpace)null, Descriptors.StatisticsOption.Option0))
                {
                    AllocationModel.ElementHandle<Storage.EnumGridProperty> objectType = scope.CreateHandle<Storage.EnumGridProperty>(0);
                    AllocationModel.ElementHandle<ModelElements.CollectionArgument> objectName = scope.CreateHandle<ModelElements.CollectionArgument>(1);
                    objectListName = scope.CreateHandle<PropertyGrid.CollectionReference>(2);
                    AllocationModel.ElementHandle<Storage.EnumGridProperty> quantityTypeHandle = scope.CreateHandle<Storage.EnumGridProperty>(3);
                    numberOfObjects = scope.CreateHandle<Storage.NumericExpression>(4);
                    unitsPerObject = scope.CreateHandle<Storage.NumericExpression>(5);
                    AllocationModel.ElementHandle<Storage.EnumGridProperty> releaseOrderHandle = scope.CreateHandle<Storage.EnumGridProperty>(6);
                    releaseCondition = scope.CreateHandle<Storage.NumericExpression>(7);
                    keepReservedCondition = scope.CreateHandle<Storage.NumericExpression>(8);
                    reservationTimeout = scope.CreateHandle<Storage.NumericExpression>(9);
                    AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance> onReleasedHandle = scope.CreateHandle<LogExpressions.ElementPropertyInstance>(10);
                    skipCondition = scope.CreateHandle<Storage.NumericExpression>(11);
                    seizeType = ((Dorvetec.DorvetecEnums.ObjectSeizeType)(object)(objectType.ResolveEnum(null, (sequence.ParentRunSpace), (0))));
                    // For a parent object, the parent is resolved now, and the number-of-objects
                    // handle is cleared.
                    if (seizeType == Dorvetec.DorvetecEnums.ObjectSeizeType.ParentObject)
                    {
                        specificObject = Properties.ElementResolver.ResolveObject<Storage.ObjectRunSpace>((Calendars.ExecutionContext)sequence, (Properties.ElementResolver.ObjectType.ParentObject), ((object)objectType.GetTarget() as Storage.EnumGridProperty), false);
                        numberOfObjects = AllocationModel.ElementHandle<Storage.NumericExpression>.Empty;
                    }
                    else if (seizeType == Dorvetec.DorvetecEnums.ObjectSeizeType.Specific)
                    {
                        ModelElements.CollectionArgument objectNameValue = (objectName.HasTarget() ? (object)objectName.ResolveTargetAt((null), (sequence.ParentRunSpace), (0)) as ModelElements.CollectionArgument : null);
                        // A non-blank object name that references no object can't be resolved
                        // ahead of time, so null is returned.
                        if (!string.IsNullOrWhiteSpace((objectNameValue != null ? objectNameValue.RawValue : null)))
                        {
                            if (objectNameValue?.ReferencedObject == null)
                            {
                                return null;
                            }
                        }
                        // The object is resolved from the name handle at row 0. When the name is
                        // blank, this is what yields specificObject.
                        specificObject = Properties.ElementResolver.ResolveObjectByPropertyInRunSpace<Storage.ObjectRunSpace, ModelElements.CollectionArgument>((Calendars.ExecutionContext)null, objectName, (sequence.ParentRunSpace), 0, true);
                    }
                    // The quantity column may hold either the seize quantity enum or the release
                    // quantity enum. Deficient maps to Deficient and All maps to All. Any other
                    // value keeps Specific.
                    System.Enum quantityValue = (quantityTypeHandle.ResolveEnum(null, (sequence.ParentRunSpace), (0)));
                    if ((quantityValue.GetType() == typeof(Dorvetec.DorvetecEnums.SeizeQuantityType)) && ((Dorvetec.DorvetecEnums.SeizeQuantityType)(object)quantityValue == Dorvetec.DorvetecEnums.SeizeQuantityType.Deficient))
                    {
                        quantityType = Dorvetec.Engine.Resources.QuantityType.Deficient;
                    }
                    else if ((quantityValue.GetType() == typeof(Dorvetec.DorvetecEnums.ReleaseQuantityType)) && ((Dorvetec.DorvetecEnums.ReleaseQuantityType)(object)quantityValue == Dorvetec.DorvetecEnums.ReleaseQuantityType.All))
                    {
                        quantityType = Dorvetec.Engine.Resources.QuantityType.All;
                    }
                    // Parent-object requirements keep the FirstSeized default. Other types read
                    // the release order from the row.
                    if (seizeType != Dorvetec.DorvetecEnums.ObjectSeizeType.ParentObject)
                    {
                        releaseOrder = ((Dorvetec.DorvetecEnums.ObjectReleaseOrder)(object)(releaseOrderHandle.ResolveEnum(null, (sequence.ParentRunSpace), (0))));
                    }
                    LogExpressions.ElementPropertyInstance processValue = (onReleasedHandle.HasTarget() ? (object)onReleasedHandle.ResolveTargetAt((null), (sequence.ParentRunSpace), (0)) as LogExpressions.ElementPropertyInstance : null);
                    // As with the object name, a non-blank process reference with no referenced
                    // element makes the executor impossible.
                    if (!string.IsNullOrWhiteSpace((processValue != null ? processValue.RawValue : null)))
                    {
                        if (processValue?.GetReferencedElement() == null)
                        {
                            return null;
                        }
                    }
                    onReleasedProcess = Properties.ElementResolver.ResolveSpecificElementInContext<Definitions.StepSequence, LogExpressions.ElementPropertyInstance>((Calendars.ExecutionContext)null, onReleasedHandle, (sequence.ParentRunSpace), (0), false, false);
                }
            }
            // The release condition handle is passed in the position the executor stores as its
            // selection condition.
            return new SeizeStepRunSpace(this, useStrict, tryAllocate, seizeType, specificObject, objectListName, quantityType, numberOfObjects, unitsPerObject, releaseCondition, releaseOrder, keepReservedCondition, reservationTimeout, onReleasedProcess, skipCondition);
        }
        /// <summary>
        /// Reports primary-exit-only routing when the step has no release rows and the
        /// release-operation option reads "FALSE", ignoring case.
        /// </summary>
        protected internal override Tables.ModelStep.StaticExitRouting GetStaticExitRoutingFor(Storage.ObjectRunSpace runSpace)
        {
            try
            {
                if (this.GetResourceReleases().GetRowCount((Calendars.ExecutionContext)null, (runSpace), (LogExpressions.ElementRunSpace)null) == 0 && global::ComponentExtensions.StringExtensions.IsSameIgnoreCase((this.GetReleaseOperationResources().GetStringValue(null, (runSpace))), ("FALSE")))
                {
                    return (Tables.ModelStep.StaticExitRouting.Primary2);
                }
            }
            catch (GalteZa.DorvetecRuntimeException)
            {
            }
            // If evaluation throws a runtime exception of the caught type, or the test fails, the
            // base routing is used.
            return base.GetStaticExitRoutingFor(runSpace);
        }
        public override void DoVersionUpgrade(Xml.XmlReadContext context)
        {
            // For files older than version 190 whose filter type raw value is "Token", the filter
            // token expression is set to "Token". This runs before the base upgrade.
            if ((context.GetFileVersion() < 190) && (string.Equals((this.GetSeizedResourcesFilterType().RawValue), "Token", System.StringComparison.OrdinalIgnoreCase)))
            {
                this.GetSeizedResourcesFilterToken().RawValue = "Token";
            }
            base.DoVersionUpgrade(context);
        }
        /// <summary>
        /// Maps property names from older file versions to the current properties. Later
        /// file-version checks are tried only if earlier ones did not match.
        /// </summary>
        public override Properties2.PropertyInstance GetPropertyForLoad(string name, Xml.XmlReadContext context)
        {
            // Before version 42, a property named "Owner" loads into the owner type.
            if ((context.GetFileVersion() < 42) && (global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "Owner")))
            {
                return (this.GetOwnerType());
            }
            // Before version 46, "Releases" loads into the ResourceReleases group.
            if ((context.GetFileVersion() < 46) && (global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "Releases")))
            {
                return (this.GetResourceReleases());
            }
            if (context.GetFileVersion() < 190)
            {
                if ((global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "SeizedResourcesFilter")))
                {
                    return (this.GetSeizedResourcesFilterType());
                }
                else if ((global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "ReleaseQuantityType")))
                {
                    // Single-valued properties from older files load into the last row of
                    // ResourceReleases. Reading them relies on the group having at least one row
                    // at this point. Column 3 is the quantity type, as in Execute.
                    int lastRow = (this.GetResourceReleases().Rows.Count - 1);
                    return (this.GetResourceReleases().Rows[lastRow][3]);
                }
            }
            if ((context.GetFileVersion() < 201) && global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "ReleaseCondition"))
            {
                int lastRow = (this.GetResourceReleases().Rows.Count - 1);
                // Column 7 is the release condition.
                return (this.GetResourceReleases().Rows[lastRow][7]);
            }
            if (context.GetFileVersion() < 215)
            {
                if ((global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "ObjectType")))
                {
                    int lastRow = (this.GetResourceReleases().Rows.Count - 1);
                    // Columns 0, 1, 2, 4 and 5 take the object type, name, list name, number of
                    // objects and units per object, matching Execute's layout.
                    return (this.GetResourceReleases().Rows[lastRow][0]);
                }
                else if ((global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "ObjectName")))
                {
                    int lastRow = (this.GetResourceReleases().Rows.Count - 1);
                    return (this.GetResourceReleases().Rows[lastRow][1]);
                }
                else if ((global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "ObjectListName")))
                {
                    int lastRow = (this.GetResourceReleases().Rows.Count - 1);
                    return (this.GetResourceReleases().Rows[lastRow][2]);
                }
                else if ((global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "NumberOfObjects")))
                {
                    int lastRow = (this.GetResourceReleases().Rows.Count - 1);
                    return (this.GetResourceReleases().Rows[lastRow][4]);
                }
                else if ((global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "UnitsPerObject")))
                {
                    int lastRow = (this.GetResourceReleases().Rows.Count - 1);
                    return (this.GetResourceReleases().Rows[lastRow][5]);
                }
            }
            return (base.GetPropertyForLoad((name), (context)));
        }
        /// <summary>
        /// Executor built by CreateStepRunSpace. It holds values resolved once from the single
        /// release row and skips re-reading the repeat group for each token.
        /// </summary>
        private class SeizeStepRunSpace : Descriptors.DefinitionExecutor
        {
            private readonly bool useStrictListReferencing;
            private readonly bool immediatelyTryAllocate;
            private readonly Dorvetec.DorvetecEnums.ObjectSeizeType objectSeizeType;
            /// <summary>
            /// The specific object is fixed when the executor is built. It is null when the seize
            /// type needs no fixed object or none was resolved.
            /// </summary>
            private readonly Storage.ObjectRunSpace specificObject;
            private readonly AllocationModel.ElementHandle<PropertyGrid.CollectionReference> resourceListName;
            private readonly Dorvetec.Engine.Resources.QuantityType quantityType;
            private readonly AllocationModel.ElementHandle<Storage.NumericExpression> numberOfResources;
            private readonly AllocationModel.ElementHandle<Storage.NumericExpression> unitsPerResource;
            /// <summary>
            /// This holds the release condition handle from column 7, passed through
            /// CreateStepRunSpace.
            /// </summary>
            private readonly AllocationModel.ElementHandle<Storage.NumericExpression> selectionCondition;
            private readonly Dorvetec.DorvetecEnums.ObjectReleaseOrder releaseOrder;
            private readonly AllocationModel.ElementHandle<Storage.NumericExpression> keepReservedCondition;
            private readonly AllocationModel.ElementHandle<Storage.NumericExpression> reservationTimeout;
            private readonly Definitions.StepSequence onReleasedProcess;
            private readonly AllocationModel.ElementHandle<Storage.NumericExpression> skipReleaseCondition;
            public SeizeStepRunSpace(SeizeStep step, bool useStrict, bool tryAllocate, Dorvetec.DorvetecEnums.ObjectSeizeType seizeType, Storage.ObjectRunSpace specific, AllocationModel.ElementHandle<PropertyGrid.CollectionReference> resourceListNamePropertyInstance, Dorvetec.Engine.Resources.QuantityType quantity, AllocationModel.ElementHandle<Storage.NumericExpression> numberOfResourcesPropertyInstance, AllocationModel.ElementHandle<Storage.NumericExpression> unitsPerResourcePropertyInstance, AllocationModel.ElementHandle<Storage.NumericExpression> selectionConditionPropertyInstance, Dorvetec.DorvetecEnums.ObjectReleaseOrder order, AllocationModel.ElementHandle<Storage.NumericExpression> keepReservedConditionPropertyInstance, AllocationModel.ElementHandle<Storage.NumericExpression> reservationTimeoutPropertyInstance, Definitions.StepSequence releasedProcess, AllocationModel.ElementHandle<Storage.NumericExpression> skipReleaseConditionPropertyInstance) : base(step)
            {
                useStrictListReferencing = useStrict;
                immediatelyTryAllocate = tryAllocate;
                objectSeizeType = seizeType;
                specificObject = specific;
                resourceListName = resourceListNamePropertyInstance;
                quantityType = quantity;
                numberOfResources = numberOfResourcesPropertyInstance;
                unitsPerResource = unitsPerResourcePropertyInstance;
                selectionCondition = selectionConditionPropertyInstance;
                releaseOrder = order;
                keepReservedCondition = keepReservedConditionPropertyInstance;
                reservationTimeout = reservationTimeoutPropertyInstance;
                onReleasedProcess = releasedProcess;
                skipReleaseCondition = skipReleaseConditionPropertyInstance;
            }
            /// <summary>
            /// The owner is still resolved per token, because only the release settings are fixed.
            /// </summary>
            public override void Execute(Definitions.TokenRunSpace2 token)
            {
                SeizeStep step = ((object)this.Definition as SeizeStep);
                Storage.ObjectRunSpace owner = Properties.ElementResolver.ResolveElementFromPropertyValue<Storage.ObjectRunSpace>((Calendars.ExecutionContext)token, (step.GetOwnerType()), (Properties2.PropertyInstance)(step.GetOwnerObject()), false, false);
                if (owner == null)
                {
                    step.PrimaryExit.Execute(token, false);
                    return;
                }
                // Filter type, token and task come from the step for each token. Strict
                // referencing uses the value fixed at build time.
                global::Routing.SeizeRequest request = ((LogExpressions.ElementRunSpace)token).GetRunContext().GetSeizeRequestPool().Rent(token, owner, (step.GetSeizedResourcesFilterType()), (step.GetSeizedResourcesFilterToken()), (step.GetSeizedResourcesFilterTask()), useStrictListReferencing);
                // A single requirement is added from the stored values. Settings this step has no
                // use for get fixed values: smallest-value selection goal, no visit, per-use cost
                // on seize, and null sequences and nodes.
                request.TrySeizeByType((App.Inventory.ConstraintLogicRunSpace)null, objectSeizeType, specificObject, resourceListName, quantityType, numberOfResources, unitsPerResource, Dorvetec.DorvetecEnums.SeizeSelectionGoal.SmallestValue, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, selectionCondition, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, releaseOrder, keepReservedCondition, reservationTimeout, (Definitions.StepSequence)null, onReleasedProcess, Dorvetec.DorvetecEnums.SeizeRequestVisitType.None, (Nodes.TransferNode)null, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, false, Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod.OnSeize, 0, (Definitions.StepSequence)null, skipReleaseCondition, true);
                // The release loop and disposal are shared with the step's own Execute.
                step.ReleaseRequests(token, owner, request, immediatelyTryAllocate);
                step.PrimaryExit.Execute(token, false);
            }
        }
    }
}
