/*
 * Collects the steps of one branch inside a process flow through a fluent interface, where each
 * call queues one step definition on the inherited step list and returns the builder for chaining.
 * A caller passes a delegate to BranchTo, which receives a BranchBuilder, and the resolver and
 * seize mode given at construction are the ones its steps are later built with. A branch is closed
 * by GoTo or End, which appends a jump step, immediately runs CreateSteps and stores the result in
 * Outcome. End jumps to the shared end label, which ProcessStepBuilder.End registers just before
 * the process end step.
 */
namespace Calendars {
    using System;
    using App.Experiments;
    using LogExpressions;
    using Definitions;
    using Schedules;

    class BranchBuilder : Schedules.ProcessStepBuilder, IFlowBuilder
    {
        /// <summary>
        /// Shared label and connector resolver of the enclosing build, passed to CreateSteps when
        /// the branch is closed.
        /// </summary>
        private MergeLabelResolver _resolver;
        /// <summary>
        /// Set by GoTo, and so also by End, and never cleared afterwards.
        /// </summary>
        private bool _hasGoTo;
        /// <summary>
        /// Seize mode handed to this branch; it is used only when GoTo builds the steps, while the
        /// root sequence in ProcessStepBuilder.End builds with SeizeMode.Mode0.
        /// </summary>
        private SeizeMode _seizeMode;
        /// <summary>
        /// Result of CreateSteps; it holds its default value until GoTo or End has been called.
        /// </summary>
        private StepContext _outcome;

        public bool HasGoTo { get { return _hasGoTo; } }

        /// <summary>
        /// Both arguments are only stored here and are first used when GoTo builds the branch.
        /// </summary>
        internal BranchBuilder(MergeLabelResolver resolver, SeizeMode seizeMode)
        {
            _resolver = resolver;
            _seizeMode = seizeMode;
        }

		/// <summary>
		/// Queues a step of definition type T with a null configure action; the overload below
		/// forwards the caller's Action of T instead.
		/// </summary>
		public IFlowBuilder Step<T, V>() where T : SeededDefinitionBase<V> where V : SingletonStepDefinition<V>
        {
            AddStep<T, V>(null);
            return this;
        }
        public IFlowBuilder Step<T, V>(Action<T> configure) where T : SeededDefinitionBase<V> where V : SingletonStepDefinition<V>
        {
            AddStep<T, V>(configure);
            return this;
        }

        /// <summary>
        /// Queues a nested branch; the delegate gets its own BranchBuilder, whose steps are built
        /// when that inner builder calls GoTo or End.
        /// </summary>
        public IFlowBuilder BranchTo(Action<BranchBuilder> actionOnBuilder)
        {
            AddStep(actionOnBuilder);
            return this;
        }

        /// <summary>
        /// Marks a merge point that jumps elsewhere in the flow can target by this name.
        /// </summary>
        public IFlowBuilder Label(string label)
        {
            AddMergeLabel(label);
            return this;
        }

        public StepContext Outcome { get { return _outcome; } }

        /// <summary>
        /// Closes the branch: the jump step is added before CreateSteps runs, so it is part of the
        /// step list that produces Outcome, and steps queued after this call come after that run.
        /// </summary>
        public void GoTo(string label)
        {
            _hasGoTo = true;
            steps.Add(new GoToStep(label));
            _outcome = CreateSteps(_resolver, _seizeMode);
        }

        /// <summary>
        /// ProcessStepBuilder here resolves to the Calendars builder, whose End places EndLabel
        /// directly before the process end step, so this branch finishes the whole process.
        /// </summary>
        public void End()
        {
            GoTo(ProcessStepBuilder.EndLabel);
        }
        
        public IFlowBuilder Decide(string condition)
        {
            AddDecide(condition);
            return this;
        }
    	
        public IFlowBuilder Assign(string destinationVariable, string valueExpression)
        {
            AddAssign(destinationVariable, valueExpression);
            return this;
        }
        /// <summary>
        /// The integer is forwarded unchanged to AddAssignWithValue; the two-argument form calls
        /// AddAssign instead.
        /// </summary>
        public IFlowBuilder Assign(string destinationVariable, string valueExpression, int plusEquals)
        {
            AddAssignWithValue(destinationVariable, valueExpression, plusEquals);
            return this;
        }
    	
        /// <summary>
        /// Delay and DelayUntil build the same delay step and differ only in DelayType, Quantity
        /// here and Until below.
        /// </summary>
        public IFlowBuilder Delay(string timeExpression)
        {
            AddDelay(Dorvetec.DorvetecEnums.DelayType.Quantity, timeExpression);
            return this;
        }
        public IFlowBuilder DelayUntil(string untilExpression)
        {
            AddDelay(Dorvetec.DorvetecEnums.DelayType.Until, untilExpression);
            return this;
        }

        /// <summary>
        /// Always creates exactly one entity; unlike ProcessStepBuilder, this builder has no
        /// overload that takes a count.
        /// </summary>
        public IFlowBuilder Create(string entityClass)
        {
            AddCreate(entityClass, 1);
            return this;
        }

        /// <summary>
        /// The three Destroy forms differ only in DestroyType: This and Parent pass String.Empty as
        /// the expression, while Expression passes the caller's text.
        /// </summary>
        public IFlowBuilder Destroy()
        {
            AddDestroy(Dorvetec.DorvetecEnums.DestroyType.This, String.Empty);
            return this;
        }
        public IFlowBuilder Destroy(string destroyEntityExpression)
        {
            AddDestroy(Dorvetec.DorvetecEnums.DestroyType.Expression, destroyEntityExpression);
            return this;
        }
        public IFlowBuilder DestroyParent()
        {
            AddDestroy(Dorvetec.DorvetecEnums.DestroyType.Parent, String.Empty);
            return this;
        }
    	
        /// <summary>
        /// Every SetNode variant builds a SetValue step, choosing PathNode or PathElement as the
        /// target and Specific, ById, ByCondition or BySequence as the destination mode. Only the
        /// PathElement overload fills the element name, and BySequence needs no expression, so
        /// String.Empty fills those slots.
        /// </summary>
        public IFlowBuilder SetNode(string pathNodeDestinationExpression)
        {
            AddSetValue(Dorvetec.DorvetecEnums.SetValueObjectType.PathNode, String.Empty, Dorvetec.DorvetecEnums.DestinationModes.Specific, pathNodeDestinationExpression);
            return this;
        }
        public IFlowBuilder SetNode(string pathElementName, string pathNodeDestinationExpression)
        {
            AddSetValue(Dorvetec.DorvetecEnums.SetValueObjectType.PathElement, pathElementName, Dorvetec.DorvetecEnums.DestinationModes.Specific, pathNodeDestinationExpression);
            return this;
        }
        public IFlowBuilder SetNodeById(string pathNodeIdDestinationExpression)
        {
            AddSetValue(Dorvetec.DorvetecEnums.SetValueObjectType.PathNode, String.Empty, Dorvetec.DorvetecEnums.DestinationModes.ById, pathNodeIdDestinationExpression);
            return this;
        }
        public IFlowBuilder SetNodeByCondition(string nodeConditionExpression)
        {
            AddSetValue(Dorvetec.DorvetecEnums.SetValueObjectType.PathNode, String.Empty, Dorvetec.DorvetecEnums.DestinationModes.ByCondition, nodeConditionExpression);
            return this;
        }
        public IFlowBuilder SetNodeBySequence()
        {
            AddSetValue(Dorvetec.DorvetecEnums.SetValueObjectType.PathNode, String.Empty, Dorvetec.DorvetecEnums.DestinationModes.BySequence, String.Empty);
            return this;
        }

        /// <summary>
        /// Optional table arguments default to the current object and null names and are passed
        /// through unchanged to AddSetTable.
        /// </summary>
        public IFlowBuilder AddRow(string rowDataVariableName, Dorvetec.DorvetecEnums.SetTableObjectType tableObjectType = Dorvetec.DorvetecEnums.SetTableObjectType.ThisObject, string objectOrElementName = null, string keyColumnExpressionValue = null)
        {
            AddSetTable(rowDataVariableName, tableObjectType, objectOrElementName, keyColumnExpressionValue);
            return this;
        }
        public IFlowBuilder SetRow(string rowDataVariableName, string tableRowExpression, Dorvetec.DorvetecEnums.SetTableObjectType tableObjectType = Dorvetec.DorvetecEnums.SetTableObjectType.ThisObject, string objectOrElementName = null)
        {
            AddSetRow(rowDataVariableName, tableRowExpression, tableObjectType, objectOrElementName);
            return this;
        }
        public IFlowBuilder RemoveRows(string tableRowExpression, Dorvetec.DorvetecEnums.RemoveRowsType removeRowsType = Dorvetec.DorvetecEnums.RemoveRowsType.SpecificRow, Dorvetec.DorvetecEnums.RemoveRowsObjectType tableObjectType = Dorvetec.DorvetecEnums.RemoveRowsObjectType.ThisObject, string objectOrElementName = null)
        {
            AddRemoveRows(tableRowExpression, removeRowsType, tableObjectType, objectOrElementName);
            return this;
        }

        public IFlowBuilder EndTransfer()
        {
            base.AddEndTransfer();
            return this;
        }
        /// <summary>
        /// Null, empty and whitespace-only target names all reach AddTransfer as String.Empty, so "
        /// " becomes "", and this overload always passes null as the fourth argument.
        /// </summary>
        public IFlowBuilder Transfer(Dorvetec.DorvetecEnums.TransferFromType fromType, Dorvetec.DorvetecEnums.TransferToType toType, string toName = null)
        {
            if( String.IsNullOrWhiteSpace(toName))
            {
                toName = String.Empty;
            }
            AddTransfer(fromType, toType, toName, null);
            return this;
        }
        public IFlowBuilder Transfer(Dorvetec.DorvetecEnums.TransferFromType fromType, Dorvetec.DorvetecEnums.TransferToType toType, string toElementNameOrObject, string toObject)
        {
            AddTransfer(fromType, toType, toElementNameOrObject, toObject);
            return this;
        }

        /// <summary>
        /// Execute maps to AddExecuteStart and ExecuteWithoutWait maps to AddExecuteEnd, with the
        /// method string forwarded exactly as written.
        /// </summary>
        public IFlowBuilder Execute(string pythonMethodWithParameters)
        {
            AddExecuteStart(pythonMethodWithParameters);
            return this;
        }
        
        public IFlowBuilder ExecuteWithoutWait(string pythonMethodWithParameters)
        {
            AddExecuteEnd(pythonMethodWithParameters);
            return this;
        }

        public IFlowBuilder Fire(string triggerName)
        {
            AddFire(triggerName);
            return this;
        }

        public IFlowBuilder Wait(string delayTimeExpression)
        {
            AddWait(delayTimeExpression);
            return this;
        }

        /// <summary>
        /// Seize and Release take the same owner, object type and expression triple, so a Release
        /// can mirror an earlier Seize argument for argument.
        /// </summary>
        public IFlowBuilder Seize(Dorvetec.DorvetecEnums.OwnerType ownerType, Dorvetec.DorvetecEnums.ObjectSeizeType objectType, string objectExpression)
        {
            AddSeize(ownerType, objectType, objectExpression);
            return this;
        }
        public IFlowBuilder Release(Dorvetec.DorvetecEnums.OwnerType ownerType, Dorvetec.DorvetecEnums.ObjectSeizeType objectType, string objectExpression)
        {
            AddRelease(ownerType, objectType, objectExpression);
            return this;
        }

        /// <summary>
        /// Records an Observation of the value expression; the tally option and observation count
        /// stay null when omitted.
        /// </summary>
        public IFlowBuilder Tally(string tallyName, string observationValueExpression, int? tallyOption = null, string numberOfObservations = null)
        {
            AddTally(tallyName, Dorvetec.DorvetecEnums.TallyValueType.Observation, observationValueExpression, tallyOption, numberOfObservations);
            return this;
        }
        /// <summary>
        /// Uses TallyValueType.Between, so the value expression and tally option are both passed as
        /// null.
        /// </summary>
        public IFlowBuilder TallyTimeBetween(string tallyName, string numberOfObservations = null)
        {
            AddTally(tallyName, Dorvetec.DorvetecEnums.TallyValueType.Between, null, null, numberOfObservations);
            return this;
        }
    }
}
