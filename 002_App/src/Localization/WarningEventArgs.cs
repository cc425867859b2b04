/*
 * Holds the data for one runtime warning (time, run space, heading, content, details, cause and a
 * handled flag) and turns it into XML and back. ToXml writes the time and the non-blank text
 * fields, and Parse rebuilds an instance from that form. The run space, the cause and the handled
 * flag are not part of the XML, so a parsed instance has a null run space, the default cause and
 * is unhandled.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using Definitions;

using Xml;

namespace Localization
{
    internal class WarningEventArgs : EventArgs
    {
        private double time;
        private TokenRunSpace2? tokenRunSpace;
        private string? heading;
        private string? content;
        private string? details;
        /// <summary>
        /// Backing field for GetIsHandled and SetIsHandled. It starts false and is not copied by
        /// the protected constructor or written by ToXml.
        /// </summary>
        private bool isSaveImmediately = false;

        /// <summary>
        /// Keeps the default RuntimeWarning value when the first constructor or Parse creates the
        /// instance.
        /// </summary>
        private RuntimeWarning type;
        //------------------------------------------------------------

        public WarningEventArgs(double time, TokenRunSpace2? tokenRunSpace, string heading, string content, string details)
        {
            // This overload never sets type, so Cause returns the enum's default value.
            this.time = time;
            this.tokenRunSpace = tokenRunSpace;
            this.heading = heading;
            this.content = content;
            this.details = details;
        }
        //------------------------------------------------------------

        public WarningEventArgs(double time, TokenRunSpace2 tokenRunSpace, string heading, string content, string details, RuntimeWarning type)
        {
            this.time = time;
            this.tokenRunSpace = tokenRunSpace;
            this.heading = heading;
            this.content = content;
            this.details = details;
            this.type = type;
        }
        //------------------------------------------------------------

        protected WarningEventArgs(WarningEventArgs obj)
        {
            // Copies every field except isSaveImmediately, so a copy always starts as not handled.
            this.time = obj.time;
            this.tokenRunSpace = obj.tokenRunSpace;
            this.heading = obj.heading;
            this.content = obj.content;
            this.details = obj.details;
            this.type = obj.type;
        }
        //------------------------------------------------------------

        public double GetTime()
        {
            return this.time;
        }
        //------------------------------------------------------------

        public TokenRunSpace2? RunSpace
        {
            get
            {
                return this.tokenRunSpace;
            }
        }
        //------------------------------------------------------------

        public string? GetHeading()
        {
            return this.heading;
        }
        //------------------------------------------------------------

        public string? GetContent()
        {
            return this.content;
        }
        //------------------------------------------------------------

        public string? Details
        {
            get
            {
                return this.details;
            }
        }
        //------------------------------------------------------------

        public RuntimeWarning Cause
        {
            get
            {
                return this.type;
            }
        }
        //------------------------------------------------------------

        public bool GetIsHandled()
        {
            // Reports the value last passed to SetIsHandled, or false if it was never called.
            return this.isSaveImmediately;
        }
        //------------------------------------------------------------

        public void SetIsHandled(bool value)
        {
            this.isSaveImmediately = value;
        }
        //------------------------------------------------------------

        public static WarningEventArgs? Parse(string xml)
        {
            // These defaults survive when the reader never invokes the matching callbacks, so a
            // missing time gives 0 and a missing element gives an empty string.
            double time = 0;
            string heading = string.Empty;
            string content = string.Empty;
            string details = string.Empty;

            try
            {
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(xml), XmlSettings.ReaderSettings))
                {
                    xmlReader.MoveToContent();
                    // The first callback reads the Time attribute and the second handles child
                    // elements. A false result from ReadSimpleElement makes Parse return null.
                    if (!XmlFormatter.ReadSimpleElement(xmlReader, "Warning",
                        reader => XmlFormatter.ReadBoolAttribute(reader, "Time", (double d) => time = d),
                        delegate(XmlReader reader)
                        {
                            // Each child element is tried against the three names in turn. The
                            // callback returns true for the first match and false when no name
                            // matches.
                            if (XmlFormatter.ReadSimpleElement(reader, "Heading", null, r => XmlFormatter.ReadBinaryData(r, (string s) => heading = s))) return true;
                            if (XmlFormatter.ReadSimpleElement(reader, "Content", null, r => XmlFormatter.ReadBinaryData(r, (string s) => content = s))) return true;
                            if (XmlFormatter.ReadSimpleElement(reader, "Details", null, r => XmlFormatter.ReadBinaryData(r, (string s) => details = s))) return true;
                            return false;
                        })) return null;
                }
            }
            catch
            {
                // Any exception while reading, such as malformed XML, yields null instead of
                // propagating to the caller.
                return null;
            }

            // The XML carries neither the run space nor the cause, so the run space is null and
            // Cause keeps its default.
            return new WarningEventArgs(time, null, heading, content, details);
        }
        //------------------------------------------------------------

        #region ToXml() Method

        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, XmlSettings.WriterSettings))
            {
                writer.WriteStartElement("Warning");
                // The value 0 here is the default that Parse also falls back to when Time is
                // absent.
                XmlFormatter.WriteDoubleAttribute(writer, "Time", this.time, 0);
                // Null or whitespace-only text is skipped. A heading of "  " is therefore not
                // written and comes back from Parse as an empty string.
                if (!String.IsNullOrWhiteSpace(this.heading)) writer.WriteElementString("Heading", this.heading);
                if (!String.IsNullOrWhiteSpace(this.content)) writer.WriteElementString("Content", this.content);
                if (!String.IsNullOrWhiteSpace(this.details)) writer.WriteElementString("Details", this.details);
                writer.WriteEndElement();
            }
            return sb.ToString();
        }
        #endregion

    }
}
