/*
 * Lists the instance names of processes that are not in use, taken from an element whose
 * definition is an object definition. Any other element yields an empty array.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Bindings
{
	internal class ItemNameHarvester : Properties.NameHarvester
	{
		protected override string[] HarvestNamesFrom(LogExpressions.ModelElement element)
		{
			Storage.ObjectDefinition objectDefinition = element.definition as Storage.ObjectDefinition;
			if (objectDefinition != null)
			{
				return (from process in objectDefinition.Processes
					where !process.IsInUse()
					select process.InstanceName).ToArray<string>();
			}
			return new string[0];
		}
	}
}
