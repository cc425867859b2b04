/*
 * Records a warning as an identifier plus a stack of location names, and writes it to and reads it
 * from a Warning XML element. Locations are pushed and popped as a path, with the most recently
 * pushed one on top. Cloning, equality and the XML round trip all keep that stack order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xml;
using X = System.Xml;

namespace Localization
{
    internal class RuntimeWarning : IEquatable<RuntimeWarning>, ICloneable
    {
        private string identifier;
        private const string ElementName = "Warning";
        /// <summary>
        /// Top of the stack is the last location pushed; Peek and Pop both work from it.
        /// </summary>
        private Stack<string> locations = new Stack<string>();
        public RuntimeWarning(string identifier)
        {
            this.identifier = identifier;
        }
        private RuntimeWarning() { }

        /// <summary>
        /// Null or empty locations are dropped silently, so they never appear in the stack or in
        /// the joined Location attribute.
        /// </summary>
        public void Push(string location)
        {
            if (!string.IsNullOrEmpty(location))
            {
                locations.Push(location);
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the stack is empty, so callers can pop past the
        /// bottom.
        /// </summary>
        public string Pop()
        {
            if (locations.Count != 0)
            {
                return locations.Pop();
            }
            return null;
        }

        public string Peek()
        {
            if (locations.Count > 0)
            {
                return locations.Peek();
            }
            return null;
        }

        public string GetIdentifier()
        {
            return identifier;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as RuntimeWarning);
        }

        public override int GetHashCode()
        {
            // Hashes only the identifier; warnings that differ just in locations share a hash
            // code, which Equals then tells apart.
            return identifier == null ? 0 : identifier.GetHashCode();
        }

        public bool Equals(RuntimeWarning other)
        {
            if (other == null)
            {
                return false;
            }
            if (!identifier.Equals(other.identifier))
            {
                return false;
            }
            if (this.locations.Count != other.locations.Count)
            {
                return false;
            }
            // Order matters: pushing "a" then "b" is not equal to pushing "b" then "a".
            return this.locations.SequenceEqual(other.locations);
        }

        #region ICloneable Members

        public object Clone()
        {
            RuntimeWarning stack = new RuntimeWarning(identifier);
            // A Stack enumerates top first, so reversing yields bottom first and the constructor
            // re-pushes in original order. Pushed "a","b" enumerates b,a, is reversed to a,b and
            // rebuilt with "b" on top.
            stack.locations = new Stack<string>(locations.Reverse());
            return stack;
        }

        #endregion

        #region XmlSerialization Support

        internal void WriteXml(XmlWriter xmlWriter, ItemsDocumentWriter xmlSettings)
        {
            xmlWriter.WriteStartElement(ElementName);
            XmlFormatter.WriteAttribute(xmlWriter, "Identifier", identifier);
            // ToArray is top first: pushed "Outer","Inner" writes "Inner.Outer".
            string str = string.Join(".", locations.ToArray());
            if (!string.IsNullOrEmpty(str))
            {
                XmlFormatter.WriteAttribute(xmlWriter, "Location", str);
            }
            xmlWriter.WriteEndElement();
        }

        internal bool ReadElement(XmlReader xmlReader)
        {
            return XmlFormatter.ReadSimpleElement(xmlReader, ElementName, new XmlFormatter.ReadAttributesHandler(this.ReadAttributes), null);
        }

        internal static RuntimeWarning FromXml(XmlReader xmlReader)
        {
            // Returns null when the reader is not on a Warning element.
            if (xmlReader.Name == ElementName)
            {
                RuntimeWarning stack = new RuntimeWarning();
                stack.ReadElement(xmlReader);
                return stack;
            }
            return null;
        }

        private void ReadAttributes(X.XmlReader A_0)
        {
            identifier = A_0.GetAttribute("Identifier");
            string attribute = A_0.GetAttribute("Location");
            if (!string.IsNullOrEmpty(attribute))
            {
                // Reversing before pushing undoes the top-first join: "Inner.Outer" pushes Outer
                // then Inner, leaving Inner on top again.
                foreach (string str in System.Linq.Enumerable.Reverse(attribute.Split('.')))
                {
                    this.Push(str);
                }
            }
        }

        #endregion
    }
}
