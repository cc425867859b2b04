/*
 * Binds a path to an event definition by looking up the trailing name among the definition's
 * events. Only non-private event names from the root element are offered as choices.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System.Diagnostics.CodeAnalysis;

namespace Bindings
{
	internal class ListItemPathBinding : Properties.PathBinding
	{
		protected override string GetName(object item)
		{
			return ((Recording.EventDefinition)item).Name;
		}

		protected override object FindByName(Hosting.ElementDefinition definition, string name)
		{
			return definition.GetEvents().Find(name);
		}

		protected override Properties.NameHarvester ReferenceHarvester
		{
			get
			{
				return new AvailableNameHarvester();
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
