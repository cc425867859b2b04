using System.Collections.Generic;
using System.Linq;
using App.Geometry;
using Experimentation;
using ModelElements;
using Schedules;
using Storage;
using Visuals;

namespace Textures
{
    /// <summary>
    /// The external drawing of an object definition: what an instance of it looks like where it
    /// is placed in another model. The definition keeps it as its secondary context; the symbol
    /// built from it is what placed instances show and are sized by.
    /// </summary>
    internal class ExternalInfoProvider : ModelContext
    {
        public ExternalInfoProvider(ObjectDefinition definition, IVisualAssigner assigner)
            : base(definition, assigner)
        {
        }

        /// <summary>
        /// The provider of the definition, or null when it has no external drawing.
        /// </summary>
        public static ExternalInfoProvider For(ObjectDefinition definition)
        {
            return definition?.GetSecondaryContext() as ExternalInfoProvider;
        }

        /// <summary>
        /// True when the drawing holds anything, so it is written with the definition.
        /// </summary>
        public bool HasXMLToWrite => this.Items().Count > 0;

        /// <summary>
        /// The symbol placed instances of the definition show; null while the drawing is empty.
        /// </summary>
        public Symbol GetExternalSymbol()
        {
            return this.Items().Count > 0 ? this.CurrentSymbol() : null;
        }

        /// <summary>
        /// The symbols the drawing offers to placed instances: its external symbol, or none while
        /// the drawing is empty.
        /// </summary>
        public IList<Symbol> GetSymbols()
        {
            Symbol symbol = this.GetExternalSymbol();
            return symbol == null ? new List<Symbol>() : new List<Symbol> { symbol };
        }

        /// <summary>
        /// Adds the drawing of an external node (a place where instances connect) and selects it.
        /// </summary>
        public NodeClassVisual CreateVisual(ExternalNodeElement node)
        {
            return this.AddItem<NodeClassVisual>(new NodeClassVisual(node, this), true);
        }

        /// <summary>
        /// The external node a NodeClassVisual writes: the definition read that node with its
        /// transfer points before this drawing, so the visual read back shows it; a node the
        /// definition does not hold is made for it. Shapes are made by the base.
        /// </summary>
        protected override Behaviors.IDeletable CreateReaderFromName(string nodeName, System.Xml.XmlReader reader, Xml.XmlReadContext context)
        {
            if (nodeName == ExternalNodeElement.XmlElementName)
            {
                string name = reader.GetAttribute("Name");
                ExternalNodeElement node = this.Definition().transferPointsList().FirstOrDefault(existing => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(existing.InstanceName, name)) ?? ExternalNodeElement.CreateFromXml(reader, this.Definition());
                return new NodeClassVisual(node, this);
            }
            return base.CreateReaderFromName(nodeName, reader, context);
        }

        /// <summary>
        /// Where to place an instance of the definition so that its symbol is centred on the given
        /// location: the location moved back by the symbol's centre. Unchanged when the definition
        /// has no external symbol.
        /// </summary>
        public static LocationData CreateLocation(ObjectDefinition definition, LocationData location)
        {
            Symbol symbol = ExternalInfoProvider.For(definition)?.GetExternalSymbol();
            if (symbol == null)
            {
                return location;
            }
            return location - new Expressions2.Direction3D(symbol.GetCenter());
        }
    }
}
