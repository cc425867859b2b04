/*
 * Keeps the model's file connections as a bindable list and moves them to and from a
 * FileConnections XML element. CreateFileConnection builds an item from a connector definition id
 * and names it after its definition, or "FileConnection" when none resolves. That name is made
 * unique against the names already in the list before the item is appended. WriteXml emits the
 * wrapper element with each item's own XML. ReadXml hands each child element to
 * FileConnectionItem.ReadFromXml and adds every item it returns, all bound to the list's one
 * model.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Dorvetec;


namespace PeriodicStatistics
{
    class FileConnectionList : BindingList<Recording.FileConnectionItem>
    {
        /// <summary>
        /// Model handed to every item created or read, and its Context is the service container
        /// items use to find the connector registry.
        /// </summary>
        private readonly Storage.ObjectDefinition model;

        private const string FileConnectionsElement
            = "FileConnections";

        public FileConnectionList(Storage.ObjectDefinition model)
        {
            this.model = model;
        }

        public Storage.ObjectDefinition GetModelHost()
        {
            return model;
        }

        public Recording.FileConnectionItem CreateFileConnection(Guid id)
        {
            var result = new Recording.FileConnectionItem(
                id, GetModelHost(), GetModelHost().Context);

            // Sometimes the file connector doesn't exist, so we use a placeholder name.
            string uniqueName
                = new[] { result.ConnectorDefinition?.Name ?? "FileConnection" }
                    .Select(
                        x => Xml.NameValidator.GetUniqueName(x,
                                        Predicate))
                    .First();
            result.Name = uniqueName;

            // The item is named before it is added, so the uniqueness test made through Predicate
            // never sees the new item itself.
            Add(result);

            return result;
        }


        internal void WriteXml(
            XmlWriter writer, Xml.ItemsDocumentWriter schema)
        {
            // An empty list writes nothing at all, so no empty FileConnections element is
            // produced.
            if (Count > 0)
            {
                writer.WriteStartElement(FileConnectionsElement);

                foreach (var item in this)
                {
                    item.WriteXml(writer);
                }

                writer.WriteEndElement();
            }
        }


        public bool ReadXml(
            XmlReader reader, Xml.XmlReadContext schema)
        {
            return Xml.XmlFormatter.ReadSimpleElement(reader, FileConnectionsElement,
                            null, elementReader =>
                            {
                                var conn
                                    = Recording.FileConnectionItem.ReadFromXml(
                                        reader, schema, GetModelHost());

                                // A null item means the child was not a FileConnection element,
                                // and returning false reports it to ReadSimpleElement as unread.
                                if (conn != null)
                                {
                                    Add(conn);
                                    return true;
                                }
                                return false;
                            });
        }

        /// <summary>
        /// True when any item already carries exactly this name, compared case-sensitively;
        /// GetUniqueName receives this as its test for taken names.
        /// </summary>
        private bool Predicate(string s)
        {
            return this.Any(x => x.Name == s);
        }
    }
}
