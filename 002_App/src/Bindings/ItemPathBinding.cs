/*
 * Binds a path to a process element. Names come from process elements, and the possible values
 * come from ItemNameHarvester without descending into children. An empty trailing name resolves to
 * the already resolved target when that target is a process that is not in use.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System.Diagnostics.CodeAnalysis;

namespace Bindings
{
	internal class ItemPathBinding : Properties.PathBinding
	{
		protected override string GetName(object item)
		{
			Definitions.ProcessElement process = item as Definitions.ProcessElement;
			if (process != null)
			{
				return process.Name;
			}
			return null;
		}

		protected override object FindByName(Hosting.ElementDefinition definition, string name)
		{
			// Only an empty remainder can match, because the resolved reference is itself the
			// process. A named remainder returns null, which Resolve then reports as an error.
			if (string.IsNullOrWhiteSpace(name))
			{
				Definitions.ProcessElement process = this.PossibleValues().GetTarget().Item as Definitions.ProcessElement;
				if (process != null && !process.IsInUse())
				{
					return this.PossibleValues().GetTarget();
				}
			}
			return null;
		}

		protected override Properties.NameHarvester ReferenceHarvester
		{
			get
			{
				return new ItemNameHarvester();
			}
		}

		protected override bool ShowChildrenInPossibleValues
		{
			get
			{
				return false;
			}
		}
	}
}
