/*
 * Binds a path to a whole element of type T rather than to a member of it. The bound object is the
 * resolved target itself, so the element's own name adds nothing to the rebuilt path.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System.Diagnostics.CodeAnalysis;

namespace Bindings
{
	internal class TypedRootPathBinding<T> : Properties.PathBinding where T : LogExpressions.ModelElement
	{
		protected override string GetName(object item)
		{
			return string.Empty;
		}

		protected override object FindByName(Hosting.ElementDefinition definition, string name)
		{
			// A non-empty remainder after the element, or a target of another type, returns null,
			// and resolution then fails.
			if (string.IsNullOrWhiteSpace(name) && this.PossibleValues().GetTarget().Item is T)
			{
				return this.PossibleValues().GetTarget();
			}
			return null;
		}

		protected override Properties.NameHarvester ReferenceHarvester
		{
			get
			{
				return new TypedChildNameHarvester<T>();
			}
		}
	}
}
