using App.Geometry;
using DorvetecTypes;
using EvlaRex;
using Xml;

namespace App.Tools
{
    /// <summary>
    /// Where a view's camera is and how it looks: eye position, view direction, projection and,
    /// for the top-down projection, zoom.
    /// </summary>
    internal struct CameraState
    {
        public const string CameraStateElementName = "CameraState";

        public Vector3 Position;
        public Vector3 Direction;
        public DisplayOrientation Orientation;
        public double Zoom;

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(CameraStateElementName);
            writer.WriteAttributeString("Position", PointFormatter.Format(this.Position));
            writer.WriteAttributeString("Direction", PointFormatter.Format(this.Direction));
            XmlFormatter.WriteAttribute(writer, "Orientation", this.Orientation.ToString());
            XmlFormatter.WriteDoubleAttribute(writer, "Zoom", this.Zoom, 0.0);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a state written by WriteXml; false, with this state unchanged, when the reader is
        /// not on one.
        /// </summary>
        public bool TryReadXml(System.Xml.XmlReader reader)
        {
            CameraState read = this;
            bool found = XmlFormatter.ReadSimpleElement(reader, CameraStateElementName, (System.Xml.XmlReader attributes) =>
            {
                XmlFormatter.ReadBoolAttribute(attributes, "Position", (string value) => read.Position = PointFormatter.Parse(value));
                XmlFormatter.ReadBoolAttribute(attributes, "Direction", (string value) => read.Direction = PointFormatter.Parse(value));
                XmlFormatter.ReadBoolAttribute(attributes, "Orientation", (DisplayOrientation value) => read.Orientation = value);
                XmlFormatter.ReadBoolAttribute(attributes, "Zoom", (double value) => read.Zoom = value);
            }, null);
            if (found)
            {
                this = read;
            }
            return found;
        }
    }
}
