namespace Xml
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml;
    using ComponentExtensions;
    using Storage;
    using Visuals;

    /// <summary>
    /// The script steps (Python step types) a model defines, in order. Inserting and removing
    /// tell the model (OnScriptItemInserted/OnScriptItemRemoved). In the model's XML they are a
    /// ScriptSteps element of ScriptStep elements (Name, Id); the scripts themselves live in the
    /// model's script directory.
    /// </summary>
    internal class ScriptStepCollection : IEnumerable<ScriptItem>
    {
        public const string XmlElementName = "ScriptSteps";
        public const string ItemElementName = "ScriptStep";

        private readonly ObjectDefinition owner;
        private readonly List<ScriptItem> items = new List<ScriptItem>();

        public ScriptStepCollection(ObjectDefinition owner)
        {
            this.owner = owner;
        }

        public int Count => items.Count;

        public ScriptItem this[int index] => items[index];

        public ScriptItem FindByName(string name)
        {
            foreach (ScriptItem item in items)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(item.Name, name))
                    return item;
            }
            return null;
        }

        public ScriptItem FindById(Guid id)
        {
            foreach (ScriptItem item in items)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Creates a script step named <paramref name="name"/> at the end of the list.
        /// </summary>
        public ScriptItem AddNew(string name, Guid id)
        {
            ScriptItem item = new ScriptItem(owner, name, id);
            Insert(items.Count, item);
            return item;
        }

        public void Insert(int index, ScriptItem item)
        {
            items.Insert(index, item);
            owner.OnScriptItemInserted(item, index);
        }

        public bool Remove(ScriptItem item)
        {
            if (!items.Remove(item))
                return false;
            owner.OnScriptItemRemoved(item);
            return true;
        }

        public IEnumerator<ScriptItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Writes the script steps; nothing is written when there are none.
        /// </summary>
        public void WriteXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
        {
            if (items.Count == 0)
                return;
            writer.WriteStartElement(XmlElementName);
            foreach (ScriptItem item in items)
            {
                writer.WriteStartElement(ItemElementName);
                writer.WriteAttributeString("Name", item.Name);
                writer.WriteAttributeString("Id", item.Id.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a ScriptSteps element into this collection (steps of <paramref name="definition"/>);
        /// false, with the reader unmoved, when the reader is on another element.
        /// </summary>
        public bool TryReadXml(XmlReader reader, XmlReadContext context, ObjectDefinition definition)
        {
            return XmlFormatter.ReadSimpleElement(reader, XmlElementName, null, ReadItem);
        }

        private bool ReadItem(XmlReader reader)
        {
            string name = null;
            Guid id = Guid.Empty;
            bool read = XmlFormatter.ReadSimpleElement(reader, ItemElementName, delegate (XmlReader attributes)
            {
                name = attributes.GetAttribute("Name");
                Guid.TryParse(attributes.GetAttribute("Id"), out id);
            }, null);
            if (read && !string.IsNullOrEmpty(name) && FindByName(name) == null)
            {
                AddNew(name, id);
            }
            return read;
        }
    }
}
