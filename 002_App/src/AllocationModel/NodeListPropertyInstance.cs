/*
 * Binds a node-list property definition to a table row through the shared property-instance base
 * class.
 */
using Bindings;
using Definitions;
using ModelElements;

namespace AllocationModel;

internal class NodeListPropertyInstance : PropertyInstanceBase<NodeListPropertyDefinition>
{
	public NodeListPropertyInstance(NodeListPropertyDefinition definition, TableRow row)
		: base(definition, row)
	{
	}
}
