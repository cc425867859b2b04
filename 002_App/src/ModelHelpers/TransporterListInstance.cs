/*
 * Holds one row's transporter-list property value, adding nothing to the generic base.
 */
namespace ModelHelpers
{
	internal class TransporterListInstance : ModelElements.PropertyInstanceBase<Definitions.TransporterListDefinition>
	{
		public TransporterListInstance(Definitions.TransporterListDefinition definition, Bindings.TableRow containingRunSpace) : base(definition, containingRunSpace)
		{
		}
	}
}
