/*
 * Builds a process as an ordered list of step factories and later turns that list into connected
 * steps. Each Add method queues an InitializedStep that holds a step type, a display name taken
 * from stepNames and a delegate that fills in the new step's properties. AddStep with a delegate
 * queues a sub-process, and AddMergeLabel queues a label. No step is created until CreateSteps
 * walks the list in order: it creates each step in the resolver's process, connects it to the
 * previous step's exit and registers labels and jumps with the MergeLabelResolver.
 */
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using AddInLoading;
using App.Reservations;
using Calendars;
using Definitions;
using ModelElements;
using Steps;
using Steps2;
using TaskSteps;

// ReSharper disable once CheckNamespace
namespace Schedules
{
    internal class ProcessStepBuilder
    {
        /// <summary>
        /// Looks up the display name for a step type and falls back to "Step" when the type is not
        /// listed. When the name contains a dot, only the part after the last dot is kept, cut
        /// before "Instance"; for example, "A.B.FooInstance" gives "Foo". A name without a dot is
        /// returned as it is.
        /// </summary>
        private string GetStepName(Type stepType)
        {
            string name;
            if (!stepNames.TryGetValue(stepType, out name))
                name = "Step";
            int index = name.LastIndexOf('.');
            if (index != -1)
            {
                name = name.Substring(index + 1);
                index = name.IndexOf("Instance");
                name = name.Substring(0, index);
            }
            return name;
        }
        /// <summary>
        /// The step name is resolved now, when the factory is queued, but the initializer runs only
        /// later, when CreateSteps builds the step.
        /// </summary>
        protected void AddStep<TStep, TDefinition>(Action<TStep> initializer) where TStep : SeededDefinitionBase<TDefinition> where TDefinition : SingletonStepDefinition<TDefinition>
        {
            steps.Add(new InitializedStep<TStep, TDefinition>(GetStepName(typeof(TStep)), initializer));
        }
        protected void AddDecide(string triggerExpression)
        {
            this.AddStep<DecideStep, DecideStepDefinition>(d =>
            {
                // The decide type is always ProbabilityBased, and the expression is stored as the
                // condition-or-probability value.
                d.GetDecideType().Value = DecideType.ProbabilityBased.ToString();
                d.GetConditionOrProbability().Value = triggerExpression;
            });
        }
        protected void AddAssign(string destinationOperand, string value)
        {
            this.AddStep<AssignInstance, AssignStep>(d =>
            {
                d.GetStateVariableNameProperty().Value = destinationOperand;
                d.GetNewValueProperty().Value = value;
            });
        }
        protected void AddAssignWithValue(string destinationOperand, string value, int index)
        {
            this.AddStep<AssignInstance, AssignStep>(d =>
            {
                d.GetStateVariableNameProperty().Value = destinationOperand;
                d.GetNewValueProperty().Value = value;
                // Does the same as AddAssign, then also sets the given index as an integer value
                // on the new-value property.
                d.GetNewValueProperty().SetIntegerValue(index);
            });
        }
        protected void AddDelay(DelayType delayType, string operand)
        {
            this.AddStep<DelayStep, DelayStepDefinition>(d =>
            {
                d.GetDelayType().Value = delayType.ToString();
                // Only Duration and UntilEndTime use the operand; for any other delay type only
                // the type is set and the operand is ignored.
                switch (delayType)
                {
                    case DelayType.Duration:
                        d.GetDelayTime().Value = operand;
                        break;
                    case DelayType.UntilEndTime:
                        d.GetDelayEndTime().Value = operand;
                        break;
                }
            });
        }
        protected void AddCreate(string entityType, int quantity)
        {
            this.AddStep<CreateStepInstance, CreateStepDefinition>(d =>
            {
                d.EntityTypeProperty.Value = entityType;
                // The quantity is stored as text through ToString.
                d.NumberToCreateProperty.Value = quantity.ToString();
            });
        }
        protected void AddDestroy(DestroyType destroyType, string destroyUsingValueExpr)
        {
            this.AddStep<DestroyStep, DestroyStepDefinition>(d =>
            {
                d.GetDestroyType().Value = destroyType.ToString();
                d.GetEntityObject().Value = destroyUsingValueExpr;
            });
        }
        protected void AddSetValue(SetValueObjectType objectTypeName, string objectName, DestinationModes destinationMode, string destinationOperand)
        {
            this.AddStep<SetNodeInstance, SetNodeStep>(d =>
            {
                d.GetEntityType().Value = objectTypeName.ToString();
                // The object name is written only for SpecificObject, and every other object type
                // ignores objectName.
                if (objectTypeName == SetValueObjectType.SpecificObject)
                    d.GetEntityObject().Value = objectName;
                d.GetDestinationType().Value = destinationMode.ToString();
                // destinationOperand goes to a different property for each mode: the node name,
                // the match condition or the node id number. Any other mode sets only the
                // destination type.
                switch (destinationMode)
                {
                    case DestinationModes.Specific:
                        d.GetNodeName().Value = destinationOperand;
                        break;
                    case DestinationModes.SelectFromList:
                        d.GetMatchCondition().Value = destinationOperand;
                        break;
                    case DestinationModes.BySequence:
                        d.GetNodeIdNumber().Value = destinationOperand;
                        break;
                }
            });
        }
        protected void AddSetTable(string tableName, SetTableObjectType objectType, string objectPath, string value)
        {
            this.AddStep<AddRowInstance, AddRowDefinition>(d =>
            {
                d.TableNameProperty().Value = tableName;
                // The value argument goes to the key column value property, and objectPath goes to
                // the object-or-element property.
                d.KeyColumnValueProperty().Value = value;
                d.ObjectTypeProperty().Value = objectType.ToString();
                d.ObjectOrElementProperty().Value = objectPath;
            });
        }
        protected void AddSetRow(string singleRowTableName, string column, SetTableObjectType objectType, string objectOrElementName)
        {
            this.AddStep<SetRowStepInstance, SetRowStep>(d =>
            {
                d.TableName.Value = singleRowTableName;
                // The column argument is stored in the RowNumber property.
                d.RowNumber.Value = column;
                d.ObjectType.Value = objectType.ToString();
                d.ObjectOrElement.Value = objectOrElementName;
            });
        }
        protected void AddRemoveRows(string tableName, RemoveRowsType type, RemoveRowsObjectType objectType, string objectOrElementName)
        {
            this.AddStep<RemoveRowsInstance, RemoveRowsStep>(d =>
            {
                d.TableNameProperty.Value = tableName;
                d.RemovalTypeProperty.Value = type.ToString();
                d.ObjectTypeProperty.Value = objectType.ToString();
                d.ObjectOrElementProperty.Value = objectOrElementName;
            });
        }
        protected void AddEndTransfer()
        {
            // A null initializer is allowed because InitializedStep calls it with ?.Invoke, which
            // leaves the step as created.
            AddStep<EndTransferInstance, EndTransferStep>(null);
        }
        protected void AddTransfer(TransferFromType transferFrom, TransferToType transferTo, string transferToName, string toName2)
        {
            this.AddStep<TransferStep2, TransferStep>(d =>
            {
                d.GetFromTypeProperty().Value = transferFrom.ToString();
                // When transferring from CurrentLink, no destination type is set and both names
                // are ignored.
                if (transferFrom != TransferFromType.CurrentLink)
                {
                    d.GetToTypeProperty().Value = transferTo.ToString();
                    switch (transferTo)
                    {
                        case TransferToType.Node:
                            d.GetNodeNameProperty().Value = transferToName;
                            break;
                        case TransferToType.Station:
                            d.GetStationNameProperty().Value = transferToName;
                            break;
                        case TransferToType.ParentExternalNode:
                            d.GetExternalNodeNameProperty().Value = transferToName;
                            break;
                        // For a container, transferToName names the container, and a non-blank
                        // toName2 also sets a flow regulator.
                        case TransferToType.ContainerEntity:
                            d.GetContainerNameProperty().Value = transferToName;
                            if (!String.IsNullOrWhiteSpace(toName2))
                                d.GetFlowRegulatorNameProperty().Value = toName2;
                            break;
                        // Tank and FlowNode use only toName2, for the flow regulator, and ignore
                        // transferToName.
                        case TransferToType.Tank:
                            if (!String.IsNullOrWhiteSpace(toName2))
                                d.GetFlowRegulatorNameProperty().Value = toName2;
                            break;
                        case TransferToType.FlowNode:
                            if (!String.IsNullOrWhiteSpace(toName2))
                                d.GetFlowRegulatorNameProperty().Value = toName2;
                            break;
                        // FreeSpace writes a facility name only when a non-blank one is given.
                        case TransferToType.FreeSpace:
                            if (!String.IsNullOrWhiteSpace(transferToName))
                                d.GetFacilityNameProperty().Value = transferToName;
                            break;
                    }
                }
            });
        }
        protected void AddExecuteStart(string elementStepName)
        {
            this.AddStep<RunProcessStep, ExecuteStep>(d =>
            {
                d.ProcessReference.Value = elementStepName;
                // The start and end variants differ only in the wait selector: WaitUntilCompleted
                // here and ContinueExecution in AddExecuteEnd.
                d.TokenWaitSelector.Value = ExecuteStepAction.WaitUntilCompleted.ToString();
            });
        }
        protected void AddExecuteEnd(string elementStepName)
        {
            AddStep<RunProcessStep, ExecuteStep>(d =>
            {
                d.ProcessReference.Value = elementStepName;
                d.TokenWaitSelector.Value = ExecuteStepAction.ContinueExecution.ToString();
            });
        }
        public void AddFire(string eventName)
        {
            this.AddStep<FireStepInstance, FireStep>(d =>
            {
                d.EventName.Value = eventName;
            });
        }
        public void AddWait(string expression)
        {
            this.AddStep<WaitInstance, WaitStep>(d =>
            {
                d.EventNameProperty().Value = expression;
            });
        }
        public void AddSeize(OwnerType ownerType, ObjectSeizeType objectType, string objectName)
        {
            this.AddStep<SeizeStep2, App.Reservations.SeizeStep>(d =>
            {
                d.GetOwnerType().Value = ownerType.ToString();
                // The width of each seize row depends on the object type. Specific gives the type
                // and the name, FromList gives the type, an empty cell and then the name, and
                // ParentObject gives the type alone. Any other object type adds no row.
                switch (objectType)
                {
                    case ObjectSeizeType.Specific:
                        d.GetResourceSeizes().AddRows(new string[,] { { objectType.ToString(), objectName } });
                        break;
                    case ObjectSeizeType.FromList:
                        d.GetResourceSeizes().AddRows(new string[,] { { objectType.ToString(), String.Empty, objectName } });
                        break;
                    case ObjectSeizeType.ParentObject:
                        d.GetResourceSeizes().AddRows(new string[,] { { objectType.ToString() } });
                        break;
                }
            });
        }
        public void AddRelease(OwnerType ownerType, ObjectSeizeType objectType, string objectName)
        {
            // Uses the same row layout as AddSeize; the step type Steps.SeizeStep is the one that
            // stepNames maps to "Release".
            this.AddStep<Steps.SeizeStep, ReleaseStep>(d =>
            {
                d.GetOwnerType().Value = ownerType.ToString();
                switch (objectType)
                {
                    case ObjectSeizeType.Specific:
                        d.GetResourceReleases().AddRows(new string[,] { { objectType.ToString(), objectName } });
                        break;
                    case ObjectSeizeType.FromList:
                        d.GetResourceReleases().AddRows(new string[,] { { objectType.ToString(), String.Empty, objectName } });
                        break;
                    case ObjectSeizeType.ParentObject:
                        d.GetResourceReleases().AddRows(new string[,] { { objectType.ToString() } });
                        break;
                }
            });
        }
        protected void AddTally(string tallyName, TallyValueType valueType, string expression, int? replication, string statisticName)
        {
            this.AddStep<TallyInstance, TallyStep>(d =>
            {
                d.GetTallyStatisticName().Value = tallyName;
                d.GetValueType().Value = valueType.ToString();
                // The expression and replication are read only for the Expression value type, and
                // a null expression becomes an empty string.
                if (valueType == TallyValueType.Expression)
                {
                    d.GetValueExpression().Value = expression ?? string.Empty;
                    if (replication.HasValue)
                        d.GetValueExpression().SetIntegerValue(replication.Value);
                }
                // A null statisticName leaves the number-of-observations property untouched.
                if (statisticName != null)
                    d.GetNumberOfObservations().Value = statisticName;
            });
        }
        protected void AddStep(Action<BranchBuilder> subProcess)
        {
            // Sub-process steps queued here always use SeizeMode.Mode1.
            steps.Add(new SubProcessStep(subProcess, SeizeMode.Mode1));
        }
        protected void AddMergeLabel(string name)
        {
            steps.Add(new MergeLabelStep(name));
        }
        /// <summary>
        /// Turns the queued factories into steps inside resolver.Model and returns a context that
        /// holds the first created definition, the resolver's current frame as endpoints and the
        /// label of the last created step. The mode decides where chaining starts: Mode0 uses the
        /// Origin of the current frame, Mode1 uses its Destination, and any other mode throws.
        /// </summary>
        public StepContext CreateSteps(MergeLabelResolver resolver, SeizeMode mode)
        {
            StepEndpoints endpoints = resolver.CurrentFrame;
            Connector connector;
            switch (mode)
            {
                case SeizeMode.Mode0:
                    connector = endpoints.Origin;
                    break;
                case SeizeMode.Mode1:
                    connector = endpoints.Destination;
                    break;
                default:
                    throw new InvalidOperationException();
            }
            // result gathers the first definition and the last label, while pendingLabel holds a
            // merge label that is waiting for the next created step.
            StepContext result = default(StepContext);
            string pendingLabel = null;
            foreach (IStepFactory factory in steps)
            {
                // A created step that returned a non-null Label must be the last one, so any
                // factory after it throws.
                if (result.Label != null)
                    throw new Exception("Something happened after a GoTo(), which shouldn't be possible");
                if (factory is MergeLabelStep mergeLabel)
                {
                    // Each label must be followed by a real step before another label can appear,
                    // so two labels in a row throw.
                    if (pendingLabel != null)
                        throw new Exception("Two merge labels in a row were detected. If you are trying to get to the End Step of the process use the .End() call.");
                    pendingLabel = mergeLabel.GetLabel();
                }
                else if (factory is GoToStep goTo)
                {
                    // A jump creates no step and does not move the connector; it gives the
                    // resolver the current connector to join to the named label later.
                    resolver.AddPendingConnector(goTo.GetLabel(), connector);
                }
                else
                {
                    // The current endpoints are pushed as a frame only for the duration of the
                    // factory call and popped right after it.
                    resolver.PushFrame(endpoints);
                    StepContext stepContext = factory.CreateAndInitStep(resolver.Model, resolver);
                    resolver.PopFrame();

                    // The first created step sets this, and if that step has no definition, the
                    // next created step fills it instead.
                    if (result.Definition == null) // first step
                        result.Definition = stepContext.Definition;
                    if (pendingLabel != null)
                    {
                        // The waiting label now points to this step's definition, so jumps to that
                        // label land here.
                        resolver.RegisterLabel(pendingLabel, stepContext.Definition);
                        pendingLabel = null;
                    }
                    // A step with no definition is not connected, but the chain still moves on to
                    // its endpoints below.
                    if (stepContext.Definition != null)
                        connector.Connect(stepContext.Definition);
                    endpoints = stepContext.Endpoints;
                    // Chaining continues from the new step's Origin, which for an InitializedStep
                    // is its PrimaryExit; for example, an Assign followed by a Delay connects the
                    // Assign's PrimaryExit to the Delay's routing.
                    connector = endpoints.Origin;
                    // Each created step overwrites this, so only the last step's label survives,
                    // and a non-null one trips the check at the top of the loop.
                    result.Label = stepContext.Label;
                }
            }
            // The endpoints are read from the resolver after the loop, not taken from the last
            // created step.
            result.Endpoints = resolver.CurrentFrame;
            // A label at the end of the list has no step to attach to, so it throws.
            if (pendingLabel != null)
                throw new Exception("A merge label without a subsequent step was detected");
            return result;
        }

        /// <summary>
        /// Factories are kept in call order, which is the order in which CreateSteps creates and
        /// connects them.
        /// </summary>
        protected List<IStepFactory> steps = new List<IStepFactory>();
        public ProcessStepBuilder()
        {
        }
        /// <summary>
        /// Maps step types to the display names that GetStepName uses; a type that is not listed
        /// gets "Step". The dictionary is public and static, so every builder shares it.
        /// </summary>
        public static Dictionary<Type, string> stepNames = new Dictionary<Type, string>()
        {
            { typeof(ProcessTokenHandler), "Begin" },
            { typeof(EndInstance), "End" },
            { typeof(AssignInstance), "Assign" },
            { typeof(EndTransferInstance), "EndTransfer" },
            { typeof(BatchInstance), "Batch" },
            { typeof(MaterialConsumption), "Consume" },
            { typeof(CreateStepInstance), "Create" },
            { typeof(DecideStep), "Decide"},
            { typeof(DelayStep), "Delay" },
            { typeof(DropoffInstance), "Dropoff" },
            { typeof(DestroyStep), "Destroy" },
            { typeof(SelectVisitInstance), "SelectVisit" },
            { typeof(DisengageStep), "Disengage" },
            { typeof(EngageInstance), "Engage" },
            { typeof(VisitNodeInstance), "VisitNode" },
            { typeof(RunProcessStep), "Execute" },
            { typeof(UnParkStepInstance), "UnPark" },
            { typeof(FireStepInstance), "Fire" },
            { typeof(SetNetworkInstance), "SetNetwork" },
            { typeof(ParkStep), "Park" },
            { typeof(PlanTransporterVisit), "Pickup" },
            { typeof(ProduceElement), "Produce" },
            { typeof(Steps.SeizeStep), "Release" },
            { typeof(EntityPlanVisit), "PlanVisit" },
            { typeof(SetRowStepInstance), "SetRow" },
            { typeof(SeizeStep2), "Seize" },
            { typeof(TallyInstance), "Tally" },
            { typeof(MoveStep), "Travel" },
            { typeof(UnBatchInstance), "UnBatch" },
            { typeof(WaitInstance), "Wait" },
            { typeof(SetNodeInstance), "SetNode" },
            { typeof(RideStep), "Ride" },
            { typeof(RouteStepInstance), "Route" },
            { typeof(SuspendStepInstance), "Suspend" },
            { typeof(ResumeStep2), "Resume" },
            { typeof(SelectTransporterInstance), "SelectDropoff" },
            { typeof(StopOperationInstance), "StartActivity" },
            { typeof(EndActivityInstance), "EndActivity" },
            { typeof(FailStepInstance), "Fail" },
            { typeof(RepairInstance), "Repair" },
            { typeof(StartOperationInstance), "StartOperation" },
            { typeof(EndOperationInstance), "EndOperation" },
            { typeof(AllocateInstance), "Allocate" },
            { typeof(TransferStep2), "Transfer" },
            { typeof(SearchStep2), "Search" },
            { typeof(SubscribeStepInstance), "Subscribe" },
            { typeof(UnSubscribeInstance), "UnSubscribe" },
            { typeof(QueueInsertStep), "Insert" },
            { typeof(RemoveFromQueueInstance), "Remove" },
            { typeof(ArriveInstance), "Arrive" },
            { typeof(InterruptStepInstance), "Interrupt" },
            { typeof(MoveStepInstance), "Move"},
            { typeof(AddRowInstance), "AddRow" },
            { typeof(RemoveRowsInstance), "RemoveRows" },
            { typeof(EndRunInstance), "EndRun" },
            { typeof(NotifyStep), "Notify" },
            { typeof(ClearStatisticsStepInstance), "ClearStatistics" },
            { typeof(FindStepInstance), "Find" },
            { typeof(StartTasksInstance), "StartTasks" },
            { typeof(ReserveUnReserveStep), "Reserve" },
            { typeof(ReserveUnReserveElement), "UnReserve" },
            { typeof(StipulateInstance), "Stipulate" },
            { typeof(SetWorkScheduleStepInstance), "SetWorkschedule" },
            { typeof(ChangeoverStepInstance), "Changeover" },
            { typeof(ScanStepInstance), "Scan" },
            { typeof(NotifyConstraintStep), "NotifyConstraint" },
            { typeof(RestartRunInstance), "RestartRun" },
            { typeof(AddStockInstance), "AddStock" },
            { typeof(RemoveStockInstance), "RemoveStock" },
            { typeof(ReserveBinsInstance), "ReserveBins" },
            { typeof(ReserveStockInstance), "ReserveStock" },
        };

        /// <summary>
        /// Delays the creation of one step by remembering its display name and initializer. When
        /// called, it creates the step in the given process and applies the initializer. It reports
        /// the step's routing as the definition, with PrimaryExit as Origin and AlternateExit as
        /// Destination. Label stays null, so these steps never trip the label check in CreateSteps.
        /// </summary>
        private class InitializedStep<TStep, TDefinition> : IStepFactory where TStep : SeededDefinitionBase<TDefinition> where TDefinition : SingletonStepDefinition<TDefinition>
        {
            private string _stepName;
            private Action<TStep> _initializer;

            public InitializedStep(string stepName, Action<TStep> initializer)
            {
                _stepName = stepName;
                _initializer = initializer;
            }
            public StepContext CreateAndInitStep(ProcessElement process, MergeLabelResolver resolver)
            {
                TStep step = process.CreateStep<TStep, TDefinition>(_stepName);
                _initializer?.Invoke(step);
                return new StepContext()
                {
                    Definition = step.Routing,
                    Endpoints = new StepEndpoints()
                    {
                        Origin = step.PrimaryExit,
                        Destination = step.AlternateExit,
                    },
                };
            }
        }
    }
}
