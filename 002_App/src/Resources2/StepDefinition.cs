using GalteZa.Extensions;
using Constraints;

namespace Resources2
{
	internal partial class StepDefinition
	{
		/// <summary>
		/// Wraps an add-in step definition; the step is known by the add-in's id.
		/// </summary>
		internal StepDefinition(IStepDefinition definition, ServiceContainer services)
			: base(definition.Name, services)
		{
			this.pstepDefinition = definition;
			this.pUniqueID = definition.UniqueID;
		}
	}
}
