/*
 * Implements two runtime steps that manage an entity's operation tracker, the per-entity state
 * kept through GetTravelerState and SetTravelerState. StartOperationInstance resolves an operation
 * element, rents a RunTracker from the run context's pool, stores it on the entity and calls
 * Begin. StopOperationInstance expects that tracker to exist already and starts its next segment.
 * The order therefore matters: the operation must be started before a segment can be started on
 * the same entity. Both steps write trace messages when the token's trace flag is set and send the
 * token on through PrimaryExit on their normal paths.
 */
namespace App.Reservations
{
    using AllocationModel;
    using App.Inventory;
    using Bindings;
    using Constraints;
    using Definitions;
    using Localization;
    using LogExpressions;
    using Nodes;
    using Properties;
    using Dorvetec.Containers;
    using Dorvetec.Utils;
    using Steps;
    using ElementRunSpace = LogExpressions.ElementRunSpace;

    /// <summary>
    /// Runtime instance that starts a new segment on the tracker the associated entity already
    /// holds, rather than creating a tracker.
    /// </summary>
    internal class StopOperationInstance : SeededDefinitionBase<StartActivityStep>
    {
        public StopOperationInstance(string name, ServiceContainer services) : base(name, services)
        {
        }

        public override void Execute(TokenRunSpace2 token)
        {
            TravelingEntity entity = ElementResolver.ResolveElement<TravelingEntity>(token, ElementResolver.ObjectType.AssociatedObject, null, false, false);
            RunTracker tracker = entity.GetTravelerState();
            // A null tracker means no operation was begun for this entity. This branch only
            // reports the error and does not send the token on through PrimaryExit.
            bool noTracker = tracker is null;
            if (noTracker)
            {
                ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorStartActivityStepEntityNotPerformingAnOperation(), entity.HierarchicalName));
            }
            else
            {
                // A segment index of 0 is read as "no active segment". Any other value means the
                // previous activity is still open, so a new one is refused.
                bool activityRunning = tracker.GetActiveSegment() != 0;
                if (activityRunning)
                {
                    ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorStartActivityStepEntityHasNotEndedPreviousActivity(), entity.HierarchicalName));
                }
                else
                {
                    tracker.StartSegment(token);
                    // StartSegment can leave the active segment at 0, so the index is read again
                    // instead of assumed. A failed start is only traced, and the token still
                    // leaves through PrimaryExit.
                    bool notStarted = tracker.GetActiveSegment() == 0;
                    if (notStarted)
                    {
                        bool traceFlag = token.TraceFlag;
                        if (traceFlag)
                        {
                            string message = string.Format(ResourceStrings.StartActivityStepFailedToStartActivity(), new object[]
                            {
                                entity.HierarchicalName
                            });
                            token.traceMethod(token, ScopeKind.Scope0, message);
                        }

                        PrimaryExit.Execute(token, false);
                    }
                    else
                    {
                        bool traceFlag2 = token.TraceFlag;
                        if (traceFlag2)
                        {
                            string message = null;
                            // The segment is fetched by the index that StartSegment just set, so
                            // the trace describes the activity that was actually started.
                            RunSegment segment = tracker.GetSegment(tracker.GetActiveSegment());
                            bool multipleBatches = segment.GetBatchCount() > 1;
                            // The batch count picks the trace wording. With more than one batch,
                            // the message also carries the tracker's initial index, the batch
                            // count and the batch size.
                            if (multipleBatches)
                            {
                                string format = ResourceStrings.StartActivityStepStartingActivityMultipleBatches();
                                message = string.Format(format, entity.HierarchicalName, segment.GetDefinition().HierarchicalName, tracker.GetInitialIndex(), segment.GetBatchCount(), segment.GetBatchSize());
                            }
                            else
                            {
                                message = string.Format(ResourceStrings.StartActivityStepStartingActivitySingleBatch(), new object[]
                                {
                                    entity.HierarchicalName,
                                    segment.GetDefinition().HierarchicalName
                                });
                            }

                            token.traceMethod(token, ScopeKind.Scope0, message);
                        }

                        PrimaryExit.Execute(token, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deprecated definition of the "StartOperation" step, with a single optional OperationName
    /// property that must refer to a SeizeElement.
    /// </summary>
    [Deprecated]
    [StepCategory("Regular", typeof(EndOperationStep))]
    internal class StartOperationStep : SingletonStepDefinition<StartOperationStep>
    {
        public StartOperationStep(ServiceContainer services) : base("StartOperation", services, null)
        {
            SetDescription(ResourceStrings.StepDescriptionStartOperation());
            ElementReferenceProperty operationNameProperty = new ElementReferenceProperty("OperationName", typeof(SeizeElement));
            operationNameProperty.DisplayName = ResourceStrings.StartOperationOperationNameDisplayName();
            operationNameProperty.Description = ResourceStrings.StartOperationOperationNameDescription();
            // The reference defaults to empty and is not required, so Execute has to handle an
            // operation that does not resolve.
            operationNameProperty.DefaultString = string.Empty;
            operationNameProperty.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            operationNameProperty.RequiredValue = false;
            GetRootPropertyGroup().Add(operationNameProperty);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            // Each instance receives the definition's Context as its service container.
            return new StartOperationInstance(name, Context);
        }
    }

    internal class StartOperationInstance : SeededDefinitionBase<StartOperationStep>
    {
        private readonly ElementPropertyInstance operationNameProperty;

        public StartOperationInstance(string name, ServiceContainer services) : base(name, services)
        {
            // The property instance is looked up by its name once and cached. The `as` cast leaves
            // the field null if the match is not an ElementPropertyInstance.
            this.operationNameProperty = propertyGroup.Find(property => property.Name == "OperationName", FactoryFlag.Flag0) as ElementPropertyInstance;
        }

        public ElementPropertyInstance OperationNameProperty()
        {
            return this.operationNameProperty;
        }

        public override void Execute(TokenRunSpace2 token)
        {
            TravelingEntity entity = ElementResolver.ResolveElement<TravelingEntity>(token, ElementResolver.ObjectType.AssociatedObject, null, false, false);
            // An existing traveler state means an operation is already in progress on this entity.
            // That case is reported as an error.
            bool alreadyPerforming = entity.GetTravelerState() != null;
            if (alreadyPerforming)
            {
                ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorStartOperationStepEntityAlreadyPerformingOperation(), entity.HierarchicalName));
            }

            SeizeRunSpace operation = ElementResolver.ResolveSpecificElement<SeizeRunSpace>(token, this.OperationNameProperty(), false, false);
            bool noOperation = operation is null;
            // When the operation does not resolve, no tracker is rented and the token simply moves
            // on.
            if (noOperation)
            {
                PrimaryExit.Execute(token, false);
            }
            else
            {
                RunTrackerPool pool = ((ElementRunSpace)token).GetRunContext().GetRunTrackerPool();
                // The tracker is rented from the run context's pool for this operation, token and
                // entity, not created directly.
                RunTracker tracker = pool.Rent(operation, token, entity);
                entity.SetTravelerState(tracker);
                // Begin is called on the tracker read back from the entity, so the tracker must be
                // stored with SetTravelerState first.
                entity.GetTravelerState().Begin(token);
                bool traceFlag = token.TraceFlag;
                if (traceFlag)
                {
                    string format = ResourceStrings.StartOperationStepStartingOperation();
                    // The trace lists the entity, the operation, the operation's parent and the
                    // tracker's initial index, in the order the format string expects.
                    string message = string.Format(format, entity.HierarchicalName, operation.HierarchicalName, operation.GetRunSpaceParent().HierarchicalName, entity.GetTravelerState().GetInitialIndex());
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }

                PrimaryExit.Execute(token, false);
            }
        }
    }
}
