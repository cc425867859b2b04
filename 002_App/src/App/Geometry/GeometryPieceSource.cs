/*
 * Holds what every geometry piece shares: a back-reference to its owning mesh source, a material,
 * a geometry kind and the XML round trip of the material reference. Subclasses supply the vertex
 * data through OpenData, IsEmpty and ByteCount. Data wrappers call GetMaterialName for their
 * MaterialName, and it resolves the material against the owner's loader node.
 */
using System.Globalization;
using System.Xml;
using Xml;
using App.Tools;
using DorvetecTypes;

namespace App.Geometry
{
    internal abstract class GeometryPieceSource : IGeometryPieceSource
    {
        private MeshGeometrySource owner;

        public MaterialBase Materials;

        public GeometryType Kind;

        public const string ElementName = "GeometryDataPiece";

        /// <summary>
        /// Needs a non-null owner. Returns null when the owner has no loader node or no material is
        /// set; otherwise returns the material chosen for that node's parent group.
        /// </summary>
        internal string GetMaterialName()
        {
            IDisplayNode node = owner.Loader;
            if (node != null && Materials != null)
            {
                return Materials.GetMaterial(node.ParentGroup).Name;
            }
            return null;
        }

        internal void WriteXml(XmlWriter writer, SymbolExportWriter exportWriter, int id)
        {
            // A piece without a material writes no element at all. The id uses the invariant
            // culture, so it reads back the same under any locale.
            if (Materials != null)
            {
                writer.WriteStartElement("GeometryDataPiece");
                XmlFormatter.WriteAttribute(writer, "Id", id.ToString(CultureInfo.InvariantCulture));
                Materials?.WriteReference(writer, exportWriter);
                writer.WriteEndElement();
            }
        }

        internal void ReadXml(XmlReader reader, XmlReadContext context)
        {
            MaterialBase material = null;
            XmlFormatter.ReadSimpleElement(reader, "GeometryDataPiece", null, bodyReader => MaterialBase.ReadReference(bodyReader, context, readMaterial => material = readMaterial));
            // A missing reference keeps any material already set instead of clearing it.
            if (material != null)
            {
                Materials = material;
            }
        }

        protected GeometryPieceSource(MeshGeometrySource y)
        {
            owner = y;
        }

        public MeshGeometrySource GetOwner()
        {
            return owner;
        }

        public void SetOwner(MeshGeometrySource y)
        {
            owner = y;
        }

        public abstract bool IsEmpty
        {
            get;
        }
        public abstract DorvetecTypes.IGeometryPieceSourceData OpenData();

        public abstract int ByteCount
        {
            get;
        }
    }
}
