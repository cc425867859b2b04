/*
 * Supplies the names of an element's event bindings whose definitions are not private, so
 * reference choices list only the events that a path may use.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Bindings
{
	internal class AvailableNameHarvester : Properties.NameHarvester
	{
		protected override string[] HarvestNamesFrom(LogExpressions.ModelElement element)
		{
			return (from binding in element.Events.FindAll((PeriodicStatistics.EventDefinitionBinding item) => !item.Definition.GetIsPrivate())
				select binding.Definition.Name).ToArray<string>();
		}
	}
}
