/*
 * Declares the deprecated StartActivity step, with an "OK" primary exit and an extra "Failed"
 * exit, both given localized names and descriptions. Its CreateInstance returns a
 * StopOperationInstance as the runtime object.
 */
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.Utils;
using Localization;
using Constraints;
using Definitions;
using Bindings;
using Steps;

namespace App.Reservations
{
	/// <summary>
	/// Deprecated StepDefinition implementation: StartActivityStep.
	/// </summary>
	[Deprecated]
	[StepCategory("Regular", typeof(EndActivityStep))]
	class StartActivityStep : SingletonStepDefinition<StartActivityStep>
	{
		public StartActivityStep(ServiceContainer container) 
			: base("StartActivity", container, ("Failed", ResourceStrings.StartActivityFailedExitDescription(), ResourceStrings.StartActivityFailedExitDisplayName()))
		{
			SetDescription(ResourceStrings.StepDescriptionStartActivity());
			// Renames the default exit to "OK".
			GetExitConnector().Name = "OK";
			GetExitConnector().Description = ResourceStrings.StartActivityOkExitDescription();
			GetExitConnector().DisplayName = ResourceStrings.StartActivityOkExitDisplayName();
		}

		/// <summary>
		/// IDefinition method implementation.  Creates an instance of the corresponding Step class.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
			return new StopOperationInstance(name, Context);
		}
	}
}
