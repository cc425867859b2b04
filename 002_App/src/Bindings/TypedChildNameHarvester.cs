/*
 * Lists the instance names of the child elements of type T held by an element's object definition.
 * It returns an empty array when the element's definition is not an object definition.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Bindings
{
	internal class TypedChildNameHarvester<T> : Properties.NameHarvester where T : LogExpressions.ModelElement
	{
		protected override string[] HarvestNamesFrom(LogExpressions.ModelElement element)
		{
			Storage.ObjectDefinition objectDefinition = element.definition as Storage.ObjectDefinition;
			if (objectDefinition != null)
			{
				return (from child in objectDefinition.Elements
					where child is T
					select child.InstanceName).ToArray<string>();
			}
			return new string[0];
		}
	}
}
