/*
 * Binds a transporter property definition and a table row as a collection argument, and resolves
 * its value as a transporter run space.
 */
namespace Definitions
{
	class TransporterPropertyInstance : ModelElements.CollectionArgument
	{
		public TransporterPropertyInstance(Definitions.TransporterPropertyDefinition domainObject, Bindings.TableRow takeBlock) : base(domainObject, takeBlock) { }

		/// <summary>
		/// Passes -1 as the dimension id when the caller names no dimension.
		/// </summary>
		public Nodes.TransporterRunSpace Dispatch(Calendars.ExecutionContext currentToken, Storage.ObjectRunSpace arguments) => DispatchAt(currentToken, arguments, -1);
		/// <summary>
		/// Passes a null element run space, and the `as` cast returns null when the resolved value
		/// is not a transporter run space.
		/// </summary>
		public Nodes.TransporterRunSpace DispatchAt(Calendars.ExecutionContext currentToken, Storage.ObjectRunSpace arguments, int dimId) => ResolveValue(currentToken, arguments, dimId, (LogExpressions.ElementRunSpace)null) as Nodes.TransporterRunSpace;
	}
}
