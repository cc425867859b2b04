/*
 * Defines the node-class property type. It defaults to "Node" in list format, creates a
 * NodeClassProperty for each table row, and supplies a NodeClassValueProvider whose choices begin
 * with the null string.
 */
using AllocationModel;
using Bindings;
using Localization;
using Properties2;
using Dorvetec;
using Dorvetec.Containers;

namespace ModelElements;

[PropertyDefinitionName("NodeClassProperty")]
internal class NodeClassPropertyDefinition : Properties2.PropertyDefinition
{
	public NodeClassPropertyDefinition(string name)
		: base(name)
	{
		DefaultString = "Node";
		DataFormat = DataFormat.List;
	}

	public override PropertyInstance CreateInstance(TableRow row)
	{
		return new NodeClassProperty(this, row);
	}

	public override string GetGridObjectClassName()
	{
		return ResourceStrings.NodeClassPropertyClassName();
	}

	public override string GetGridObjectDescription()
	{
		return ResourceStrings.NodeClassPropertyClassDescription();
	}

	/// <summary>
	/// Each read of this property builds a new provider.
	/// </summary>
	internal override IValueLookup ValueProvider => new NodeClassValueProvider(NullString);
}
