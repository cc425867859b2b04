/*
 * Defines the Fire step, which raises a named event and then lets the token continue. The
 * definition has one optional string property marked as an event reference. At run time each
 * instance resolves that event for the current token, traces if enabled, and raises the event with
 * the token's parent override. The token then always leaves by the primary exit.
 */
using LogExpressions;
namespace Steps
{
	using System;
	using AllocationModel;
	using Bindings;
	using Constraints;
	using Definitions;
	using Hosting;
	using Localization;
	using PeriodicStatistics;
	using Properties;
	using Dorvetec.Containers;
	using Steps2;

	[StepCategory("Common Steps", typeof(WaitStep))]
	internal class FireStep : SingletonStepDefinition<FireStep>
	{
		public FireStep(ServiceContainer container) : base("Fire", container, default(ValueTuple<string, string, string>?))
		{
			this.SetDescription(ResourceStrings.StepDescriptionFire());
			StringProperty t1 = new StringProperty("EventName")
			{
				DisplayName = ResourceStrings.FireEventNameDisplayName(),
				Description = ResourceStrings.FireEventNameDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			t1.SetIsEventReference(true);
			StringProperty t2 = t1;
			this.GetRootPropertyGroup().Add(t2);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new FireStepInstance(name, this.Context);
		}
	}

	internal class FireStepInstance : SeededDefinitionBase<FireStep>
	{
		public FireStepInstance(string name, ServiceContainer container) : base(name, container)
		{
		}

		protected override void BindToPropertyInstances()
		{
			this.EventName = this.propertyGroup.Find(pi => pi.Name == "EventName", FactoryFlag.Flag0) as LogExpressions.EventDefinition;
			base.BindToPropertyInstances();
		}

		public LogExpressions.EventDefinition EventName { get; private set; }

		public override string GetSummary()
		{
			// The summary is the event name text exactly as entered, possibly empty.
			return this.EventName.StringValue;
		}

		public override void Execute(TokenRunSpace2 context)
		{
			// An unresolved or empty event name is not treated as an error. The raise is skipped,
			// and the token still leaves by the primary exit.
			EventSource eventInstance = ElementResolver.ResolveEvent(context, this.EventName);
			if (eventInstance != null)
			{
				if (context.TraceFlag)
				{
					string userMessage = string.Format(ResourceStrings.TraceFireStepFiringEvent(), eventInstance.GetHierarchicalName());
					context.traceMethod(context, ScopeKind.Scope0, userMessage);
				}
				eventInstance.Raise(context.ParentOverride);
			}
			this.PrimaryExit.Execute(context, false);
		}
	}
}
