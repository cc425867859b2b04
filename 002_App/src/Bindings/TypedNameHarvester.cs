/*
 * Lists the names of an element's state variables whose definitions are of type T, for use as
 * reference choices.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Bindings
{
	internal class TypedNameHarvester<T> : Properties.NameHarvester where T : StateVariableDefinition
	{
		protected override string[] HarvestNamesFrom(LogExpressions.ModelElement element)
		{
			return (from state in element.States.FindAll((StateVariable2 item) => item.Definition is T)
				select state.Definition.Name).ToArray<string>();
		}
	}
}
