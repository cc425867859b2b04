/*
 * Defines the node-list property type. It starts with the null string as its default and uses the
 * list data format, reports Node as its list type, creates one NodeListPropertyInstance per table
 * row, and reads its grid class name and description from localized resources.
 */
using AllocationModel;
using Bindings;
using Localization;
using ModelElements;
using Properties2;
using PropertyGrid;
using GalteZa;
using Dorvetec;
using Dorvetec.Containers;

namespace Definitions;

[PropertyDefinitionName("NodeListProperty")]
internal class NodeListPropertyDefinition : ListTypedPropertyBase, INodeInstanceListReferencePropertyDefinition, IPropertyDefinition
{
	public NodeListPropertyDefinition(string name)
		: base(name)
	{
		DefaultString = NullString;
		DataFormat = DataFormat.List;
	}

	public override ListType ListType => ListType.Node;

	public override PropertyInstance CreateInstance(TableRow row)
	{
		return new NodeListPropertyInstance(this, row);
	}

	public override string GetGridObjectClassName()
	{
		return ResourceStrings.NodeListPropertyClassName();
	}

	public override string GetGridObjectDescription()
	{
		return ResourceStrings.NodeListPropertyClassDescription();
	}

	public override TreeItemList GetGridPropertyItemList(TreeItemList itemList, ObjectDefinition definition)
	{
		// Grid items come from the list-property builder in the base class; nothing specific to
		// nodes is added here.
		return BuildGridPropertyItemList(itemList, definition);
	}
}
