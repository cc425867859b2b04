/*
 * Defines the Fail step and the instance that runs it for each token. The definition adds an
 * optional failure element reference and a token-wait action enum to its root property group. Each
 * instance binds both properties by name. When a token arrives, the instance resolves the failure
 * and hands it the token and the chosen action. If no failure resolves, the token simply continues
 * out of the primary exit.
 */
using LogExpressions;
namespace Steps
{
	using System;
	using AllocationModel;
	using App.Reservations;
	using Bindings;
	using Constraints;
	using Definitions;
	using Hosting;
	using Localization;
	using Properties;
	using Dorvetec.Containers;
	using Storage;

	[StepCategory("Regular", typeof(RepairStep))]
	internal class FailStep : SingletonStepDefinition<FailStep>
	{
		public FailStep(ServiceContainer container) : base("Fail", container, default(ValueTuple<string, string, string>?))
		{
			this.SetDescription(ResourceStrings.StepDescriptionFail());
			// FailureName is optional and defaults to empty, so a step with no failure chosen is
			// accepted. Execute then routes the token straight on.
			ElementReferenceProperty t1 = new ElementReferenceProperty("FailureName", typeof(FailureElement))
			{
				DisplayName = ResourceStrings.FailFailureNameDisplayName(),
				Description = ResourceStrings.FailFailureNameDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			// The default is RouteExit. The value is read again for each token in Execute and cast
			// back to FailTokenWaitAction.
			EnumProperty t2 = new EnumProperty("TokenWaitAction", typeof(Dorvetec.DorvetecEnums.FailTokenWaitAction))
			{
				DisplayName = ResourceStrings.FailTokenWaitActionDisplayName(),
				Description = ResourceStrings.FailTokenWaitActionDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = Dorvetec.DorvetecEnums.FailTokenWaitAction.RouteExit.ToString()
			};
			this.GetRootPropertyGroup().Add(t1);
			this.GetRootPropertyGroup().Add(t2);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new FailStepInstance(name, this.Context);
		}
	}

	internal class FailStepInstance : SeededDefinitionBase<FailStep>
	{
		public FailStepInstance(string name, ServiceContainer container) : base(name, container)
		{
		}

		protected override void BindToPropertyInstances()
		{
			// These names must match the names given in the FailStep constructor. A mismatch
			// leaves the property null, and GetSummary or Execute would then dereference null.
			this.FailureName = this.propertyGroup.Find(pi => pi.Name == "FailureName", FactoryFlag.Flag0) as ElementPropertyInstance;
			this.TokenWaitAction = this.propertyGroup.Find(pi => pi.Name == "TokenWaitAction", FactoryFlag.Flag0) as EnumGridProperty;
			base.BindToPropertyInstances();
		}

		public LogExpressions.ElementPropertyInstance FailureName { get; private set; }

		public EnumGridProperty TokenWaitAction { get; private set; }

		public override string GetSummary()
		{
			return this.FailureName.StringValue;
		}

		public override void Execute(TokenRunSpace2 context)
		{
			FailureRunSpace failure = ElementResolver.ResolveSpecificElement<FailureRunSpace>(context, this.FailureName, false, false);
			if (failure == null)
			{
				// No failure resolved, for example because FailureName is empty, so the token
				// leaves by the primary exit.
				this.PrimaryExit.Execute(context, false);
				return;
			}
			Dorvetec.DorvetecEnums.FailTokenWaitAction action = (Dorvetec.DorvetecEnums.FailTokenWaitAction)this.TokenWaitAction.GetEnumValue(context, context.ParentRunSpace);
			// When a failure resolves, this step calls no exit itself, and the token's further
			// routing is left to HandleFailToken.
			failure.HandleFailToken(context, action);
		}
	}
}
