using System;
using Bindings;
using Nodes;
using Properties2;

namespace ModelElements
{
    /// <summary>
    /// Value of a destination property: the instance name of a node of the owning model.
    /// </summary>
    internal class NodeReferenceProperty : PropertyInstance
    {
        public NodeReferenceProperty(DestinationPropertyDefinition definition, TableRow row) : base(definition, row)
        {
        }

        /// <summary>
        /// The node the name refers to; null when the name is blank or names no node.
        /// </summary>
        public FacilityNode GetReferencedNode()
        {
            var name = StringValue?.Trim();
            if (string.IsNullOrEmpty(name))
                return null;
            return GetOwningModel()?.FindProcessByName(name);
        }

        public FacilityNode GetNode() => GetReferencedNode();
    }
}
