using System;
using Bindings;
using Nodes;
using Properties2;

namespace ModelElements
{
    /// <summary>
    /// Value of a node class property: the name of the node class (a node object definition)
    /// used for a node.
    /// </summary>
    internal class NodeClassProperty : PropertyInstance
    {
        public NodeClassProperty(NodeClassPropertyDefinition definition, TableRow row) : base(definition, row)
        {
        }

        /// <summary>
        /// The node class the name refers to among the definitions the owning model references;
        /// null when there is no such class.
        /// </summary>
        public NodeObject GetValue()
        {
            var name = StringValue?.Trim();
            var model = GetOwningModel();
            if (string.IsNullOrEmpty(name) || model == null)
                return null;
            foreach (ReferenceResolver.ReferenceEntry entry in model.GetQueryHelper().AllReferences())
            {
                if (entry.Definition() is NodeObject node && string.Equals(node.Name, name, StringComparison.OrdinalIgnoreCase))
                    return node;
            }
            return null;
        }
    }
}
