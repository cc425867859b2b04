/*
 * Runs a referenced step sequence for the arriving token by spawning a child token in it. Execute
 * creates the child with the caller's parent override, pending transfer, allocation and table row
 * references. It passes any named arguments, then either waits on the child or only schedules it.
 * In both cases the caller continues out the primary exit. When waiting, the completion handler
 * runExpressions copies the child's row-reference value, positional return values and, optionally,
 * its table row references back to the caller. GetPropertyForLoad maps an older property name onto
 * the wait selector.
 */
using LogExpressions;
using ModelElements;
using Tables;
namespace Steps
{
	using System;
	using AllocationModel;
	using ComponentExtensions;
	using Constraints;
	using DataTable2;
	using Definitions;
	using Expressions2;
	using Hosting;
	using Localization;
	using Properties;
	using Properties2;
	using ReplicationRunner;
	using Storage;
	using Xml;

	internal class RunProcessStep : SeededDefinitionBase<ExecuteStep>
	{
		/// <summary>
		/// Created once per instance and reused, so the same delegate is registered for every
		/// waited child token.
		/// </summary>
		private readonly EventHandler<RunSpaceEventArgs> createdTokenCompletedHandler;

		public RunProcessStep(string name, ServiceContainer container) : base(name, container)
		{
			this.createdTokenCompletedHandler = new EventHandler<RunSpaceEventArgs>(this.runExpressions);
		}

		protected override void BindToPropertyInstances()
		{
			this.ProcessReference = this.propertyGroup.Find(pi => pi.Name == "ProcessName", FactoryFlag.Flag0) as ElementPropertyInstance;
			// TokenWaitAction binds as TokenWaitSelector and
			// CopyTableRowReferencesFromCreatedToken binds as CopyFlag. These strings must match
			// the definition's property names.
			this.TokenWaitSelector = this.propertyGroup.Find(pi => pi.Name == "TokenWaitAction", FactoryFlag.Flag0) as EnumGridProperty;
			this.CopyFlag = this.propertyGroup.Find(pi => pi.Name == "CopyTableRowReferencesFromCreatedToken", FactoryFlag.Flag0) as BoolExpression;
			base.BindToPropertyInstances();
		}

		public LogExpressions.ElementPropertyInstance ProcessReference { get; private set; }

		public EnumGridProperty TokenWaitSelector { get; private set; }

		public BoolExpression CopyFlag { get; private set; }

		public override string GetSummary()
		{
			return this.ProcessReference.StringValue;
		}

		public override void Execute(TokenRunSpace2 context)
		{
			StepSequence process = ElementResolver.ResolveSpecificElement<StepSequence>(context, this.ProcessReference, false, false);
			if (process == null)
			{
				// No process resolved, so the token moves on without spawning anything.
				this.PrimaryExit.Execute(context, false);
				return;
			}
			Dorvetec.DorvetecEnums.ExecuteStepAction action = (Dorvetec.DorvetecEnums.ExecuteStepAction)this.TokenWaitSelector.GetEnumValue(context, context.ParentRunSpace);
			// The child's data parent is DataSourceParent when it is set, otherwise the caller's
			// parent run space.
			TokenRunSpace2 newToken = process.SpawnToken(context, null, context.ParentOverride, context.DataSourceParent ?? context.ParentRunSpace, context.GetPendingTransfer(), context.Allocation, context.tableRowReferences);
			NamedTarget[] returnTargets = this.ProcessReference.GetNamedTargets(context, context.ParentRunSpace);
			if (returnTargets != null)
			{
				process.AssignAttributes(newToken, returnTargets);
			}
			// Only WaitUntilCompleted registers the completion handler, and it does so before
			// ProcessToken runs the child. Any other action goes through EnterToken with no
			// handler, so no values flow back to the caller.
			if (action == Dorvetec.DorvetecEnums.ExecuteStepAction.WaitUntilCompleted)
			{
				context.AddWaiter(newToken, this.createdTokenCompletedHandler);
				if (context.TraceFlag)
				{
					string traceText = string.Format(ResourceStrings.TraceExecuteStepExecutingProcess(), process.HierarchicalName);
					context.traceMethod(context, ScopeKind.Scope0, traceText);
				}
				process.ProcessToken(newToken);
			}
			else
			{
				if (context.TraceFlag)
				{
					string traceText = string.Format(ResourceStrings.TraceExecuteStepSchedulingExecutionOfProcess(), process.HierarchicalName);
					context.traceMethod(context, ScopeKind.Scope0, traceText);
				}
				process.EnterToken(newToken);
			}
			// The caller leaves by the primary exit right after the child is started or scheduled,
			// in both modes.
			this.PrimaryExit.Execute(context, false);
		}

		/// <summary>
		/// Completion handler for waited children. It reaches the caller through the child's
		/// ParentTokenRunSpace and copies the row-reference value first. It then maps return value
		/// k onto the caller's k-th argument, but only when the reference resolves, its definition
		/// allows process return values, and arguments exist. Table row references are merged last,
		/// and only when CopyFlag evaluates true for the caller.
		/// </summary>
		private void runExpressions(object sender, RunSpaceEventArgs args)
		{
			TokenRunSpace2 callerToken = args.RunSpace.ParentTokenRunSpace;
			TokenRunSpace2 createdToken = args.RunSpace;
			StepSequence process = args.RunSpace.GetOwner();
			callerToken.RowReferences().SetValue(createdToken.RowReferences().GetValue());
			ExpressionValue[] returnValues = process.GetPropertyValues(createdToken);
			if (returnValues != null)
			{
				ObjectRunSpace scope = callerToken.ParentRunSpace;
				ElementPropertyInstance instance = (ElementPropertyInstance)this.ProcessReference.ResolveInstance(callerToken, callerToken.ParentRunSpace, ref scope);
				if (instance != null && ((ElementReferenceProperty)instance.GetDefinition()).allowProcessReturnValues && instance.Arguments() != null)
				{
					for (int k = 0; k < returnValues.Length; k++)
					{
						ConnectionArgument argument = (ConnectionArgument)instance.Arguments().propertyGroup[k];
						VariableBinding binding = ElementResolver.ResolveStateInRunSpace(callerToken, argument, scope);
						StateAssignmentHelper.AssignStateVariable(callerToken, new ElementHandle<ConnectionArgument>(argument), binding, returnValues[k]);
					}
				}
			}
			if (this.CopyFlag.ResolveBooleanValue(callerToken, callerToken.ParentRunSpace))
			{
				callerToken.tableRowReferences.MergeFrom(createdToken.tableRowReferences);
			}
		}

		protected internal override Tables.ModelStep.StaticExitRouting GetStaticExitRoutingFor(ObjectRunSpace runSpace)
		{
			try
			{
				if (this.ProcessReference.HasConstantValue(runSpace))
				{
					return ModelStep.StaticExitRouting.Primary2;
				}
			}
			catch
			{
			}
			return base.GetStaticExitRoutingFor(runSpace);
		}

		public override PropertyInstance GetPropertyForLoad(string name, XmlReadContext context)
		{
			// Files before version 24 named the wait selector property Action.
			if (context.GetFileVersion() < 24 && StringExtensions.IsSameIgnoreCaseAlt(name, "Action"))
			{
				return this.TokenWaitSelector;
			}
			return base.GetPropertyForLoad(name, context);
		}
	}
}
