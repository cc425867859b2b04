/*
 * Reads and stores the session's IDefinitionCollection in ServiceSlot.Slot40 of a
 * ServiceContainer; both static methods use that same slot.
 */
using System.Runtime.CompilerServices;

namespace Localization
{
	internal class SessionStateAccessor
	{
		public static IDefinitionCollection ReadSessionData(Constraints.ServiceContainer container)
		{
			return container.GetSlot<IDefinitionCollection>(Constraints.ServiceContainer.ServiceSlot.Slot40);
		}
		public static void WriteSessionData(Constraints.ServiceContainer container, IDefinitionCollection definitions)
		{
			container.SetSlot(Constraints.ServiceContainer.ServiceSlot.Slot40, definitions);
		}
	}
}
