/*
 * Defines a RestartRun step with no properties. Its instance's Execute takes one of two paths.
 * When the run context reports operational planning, it sets the model duration to the current
 * hours, clears the hold and flags the run context as suspended. Otherwise it raises a runtime
 * warning.
 */
namespace App.Reservations
{
	using App.Experiments;
	using Bindings;
	using Constraints;
	using Definitions;
	using Localization;
	using LogExpressions;
	using Dorvetec.Containers;
	using Dorvetec.DorvetecEnums;
	using ElementRunSpace = LogExpressions.ElementRunSpace;

	[StepCategory("Regular")]
	internal class RestartRunStep : SingletonStepDefinition<RestartRunStep>
	{
		/// <summary>
		/// Passes null where ReserveStockStep passes its exit tuple, and adds no properties.
		/// </summary>
		public RestartRunStep(ServiceContainer div) : base("RestartRun", div, null)
		{
			SetDescription(ResourceStrings.StepDescriptionRestartRun());
		}

		public override ObjectInstance CreateInstance(string instanceName)
		{
			// Each instance gets this definition's Context.
			return new RestartRunInstance(instanceName, Context);
		}
	}

	internal class RestartRunInstance : SeededDefinitionBase<RestartRunStep>
	{
		public RestartRunInstance(string instanceName, ServiceContainer div) : base(instanceName, div)
		{
		}

		/// <summary>
		/// No fields of its own to bind, so only the base binding runs.
		/// </summary>
		protected override void BindToPropertyInstances()
		{
			base.BindToPropertyInstances();
		}

		/// <summary>
		/// Restarts the current run when IsOperationalPlanning() allows it and otherwise raises a warning. Either way
		/// the token leaves the primary exit with passed false.
		/// </summary>
		public override void Execute(TokenRunSpace2 executionContext)
		{
			// A false IsOperationalPlanning() is reported as not licensed to use this step. No restart calls are made
			// in that case.
			if (((ElementRunSpace)executionContext).GetRunContext().IsOperationalPlanning())
			{
				// The trace shows the current time in display time units and RunCounter() + 1 as
				// the run number; a counter of 2 prints 3. Interactive mode adds a second trace
				// line.
				if (executionContext.TraceFlag)
				{
					string message = string.Format(ResourceStrings.RestartRunStepRestartingRun(), ((ElementRunSpace)executionContext).GetRunContext().ScaleToDisplayUnits(executionContext.GetModelContext().CurrentHours(), UnitType.Time).ToString(), ((ElementRunSpace)executionContext).GetRunContext().GetDisplayUnitName(UnitType.Time),
						(((ElementRunSpace)executionContext).GetRunContext().RunCounter() + 1).ToString());
					executionContext.traceMethod(executionContext, ScopeKind.Scope0, message);

					if (((ElementRunSpace)executionContext).GetRunContext().RunMode() == ModelSession.RunMode.InteractiveMode)
					{
						executionContext.traceMethod(executionContext, ScopeKind.Scope0, ResourceStrings.RestartRunStepRestartingRunInteractiveMode());
					}
				}
				// The duration is set from the current hours and the hold is cleared before the
				// run context is flagged suspended.
				executionContext.GetModelContext().SetDurationHours(executionContext.GetModelContext().CurrentHours());
				executionContext.GetModelContext().SetHeld(false);
				((ElementRunSpace)executionContext).GetRunContext().SetSuspendedFlag(true);
			}
			else
			{
				executionContext.runtimeWarningHandler(executionContext.ParentRunSpace, new RuntimeWarning("NotLicensedToUseRestartRunStep"), executionContext,
					ResourceStrings.WarningNotLicensedToUseRestartRunStepHeading(), ResourceStrings.WarningNotLicensedToUseRestartRunStepContent(), null);
			}
			// Reached on both paths, with passed false.
			PrimaryExit.Execute(executionContext, false);
		}
	}
}
