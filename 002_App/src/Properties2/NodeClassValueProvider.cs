/*
 * Builds the node class names offered for a node-class property. It collects names of node objects
 * referenced under the given definition, then every node object in the project library, then the
 * definition's own node-class property names. The list is sorted, and when a null value was
 * supplied that value is placed first.
 */
using System.Collections.Generic;
using AllocationModel;
using ModelElements;
using Nodes;
using Storage;

namespace Properties2;

internal class NodeClassValueProvider : IValueLookup
{
	private string nullValue;

	public NodeClassValueProvider(string nullValue)
	{
		this.nullValue = nullValue;
	}

	public string[] GetValuesUnder(ObjectDefinition definition)
	{
		// A null definition gives null, not an empty array.
		if (definition == null)
		{
			return null;
		}
		List<string> list = new List<string>();
		foreach (ReferenceResolver.ReferenceEntry item in definition.GetQueryHelper().AllReferences())
		{
			if (item.Definition() is NodeObject)
			{
				string name = item.Definition().Name;
				if (!list.Contains(name))
				{
					list.Add(name);
				}
			}
		}
		foreach (NodeObject item2 in definition.Coordinator.Project.GetObjectLibrary().ListOfAll<NodeObject>(false, false))
		{
			string name2 = item2.Name;
			if (!list.Contains(name2))
			{
				list.Add(name2);
			}
		}
		using (List<PropertyDefinition>.Enumerator enumerator = definition.GetRootPropertyGroup().GetDefinitionEnumerator())
		{
			while (enumerator.MoveNext())
			{
				if (enumerator.Current is NodeClassPropertyDefinition nodeClassProperty)
				{
					// Property names are added without the Contains check used in the two loops
					// above.
					list.Add(nodeClassProperty.Name);
				}
			}
		}
		list.Sort();
		if (nullValue != null)
		{
			// Inserted after sorting, so it stays first whatever its text.
			list.Insert(0, nullValue);
		}
		return list.ToArray();
	}
}
