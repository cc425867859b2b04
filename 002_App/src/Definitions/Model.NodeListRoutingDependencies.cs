/*
 * Defines a property whose values are nodes. Each table row gets a selection value bound to this
 * definition. Grid labels come from resource strings, and the referenced element type is the node
 * object. When older files are read, localized text for "no destination" is mapped to the shared
 * no-destination node. The property is also exposed as a node table column.
 */
using Bindings;

using Hosting;

using Localization;

using LogExpressions;

using ModelElements;

using Nodes;

using Properties2;

using Dorvetec.Containers;

using GalteZa;

using Xml;

using ListType = Dorvetec.ListType;

namespace Definitions
{
    #region Node Property
    [PropertyDefinitionName("NodeProperty")]
    internal class NodePropertyDefinition
        : ObjectReferenceProperty, INodeInstanceReferencePropertyDefinition, IObjectInstanceReferencePropertyDefinition
            , GalteZa.IPropertyDefinition
    {
        #region Public Instance Methods and Events
        /// <summary>
        /// Constructs a node property definition.
        /// </summary>
        public NodePropertyDefinition(string pName)
            : base(pName, Dorvetec.DorvetecEnums.ValidObjectType.Node)
        {
        }

        public override PropertyInstance CreateInstance(TableRow qd)
        {
            // Each call builds a new ItemSelectionValue that is tied to both this definition and
            // the given row, so rows never share a value object.
            return new ItemSelectionValue(this, qd);
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.NodePropertyClassName();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.NodePropertyClassDescription();
        }

        protected override Hosting.ElementDefinition ElementReferenceValueTypeCore
        {
            get
            {
                // Values of this property refer to node elements, which are obtained through the
                // current Services.
                return NodeObject.GetOrCreate(Services);
            }
        }

        internal override string GetPropertyValueFixup(XmlReadContext reader, string s)
        {
            // Files of versions before 88 may hold a localized default
            // value that doesn't match the current one.
            if (reader.GetFileVersion() < 88)
            {
                // A string is replaced only when it matches one of these literals exactly.
                switch (s)
                {
                    case "Не Дестинация":
                    case "Ne Cíl":
                    case "Kein Ziel":
                    case "Sin destino":
                    case "Non Destination":
                    case "いいえ先ん":
                    case "Hiçbir Hedef":
                    case "无目的地":
                        return NodeObject.NoDestination;
                }
            }
            // Any other string, and every string from files of version 88 or later, is passed
            // unchanged to the base class fixup.
            return base.GetPropertyValueFixup(reader, s);
        }
        #endregion

        #region Protected Instance Methods

        /// <summary>
        /// Overriden to configure this property as a node table column.
        /// </summary>
        public override ListType? TableColumnListType
        {
            get
            {
                // Returning the node list type makes this property appear as a column of node
                // tables.
                return ListType.Node;
            }
        }
        #endregion
    }
    #endregion
}
