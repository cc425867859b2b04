/*
 * Binds a path to a state variable definition of type T by looking up the trailing name among the
 * definition's states. A state of another type gives null, so Resolve reports an error.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System.Diagnostics.CodeAnalysis;

namespace Bindings
{
	internal class TypedPathBinding<T> : Properties.PathBinding where T : StateVariableDefinition
	{
		protected override string GetName(object item)
		{
			return ((StateVariableDefinition)item).Name;
		}

		protected override object FindByName(Hosting.ElementDefinition definition, string name)
		{
			return definition.GetStates().FindState(name) as T;
		}

		protected override Properties.NameHarvester ReferenceHarvester
		{
			get
			{
				return new TypedNameHarvester<T>();
			}
		}
	}
}
