using System;
using System.Xml;
using Xml;

namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// One entry of the definition's save history (the SaveHistories element): when it was
        /// saved, by which engine version and edition, and whether it was a copy (a read-only
        /// save) or a save of the definition itself.
        /// </summary>
        public sealed class ChildDefinition
        {
            public const string ElementName = "SaveHistory";
            public const string CopyKind = "Copy";
            public const string SaveKind = "Save";

            public ChildDefinition(DateTime time, string version, string edition, bool copy)
            {
                Time = time;
                Version = version ?? string.Empty;
                Edition = edition ?? string.Empty;
                Kind = copy ? CopyKind : SaveKind;
            }

            private ChildDefinition()
            {
            }

            public DateTime Time { get; private set; }

            public string Version { get; private set; }

            public string Edition { get; private set; }

            public string Kind { get; private set; }

            public void SetEdition(string edition)
            {
                Edition = edition ?? string.Empty;
            }

            public void SetTime(DateTime time)
            {
                Time = time;
            }

            public void WriteXml(XmlWriter writer, ItemsDocumentWriter context)
            {
                writer.WriteStartElement(ElementName);
                XmlFormatter.WriteRoundTripDateTimeAttribute(writer, "Time", Time);
                XmlFormatter.WriteAttribute(writer, "Version", Version);
                XmlFormatter.WriteAttribute(writer, "Edition", Edition);
                XmlFormatter.WriteAttribute(writer, "Kind", Kind);
                writer.WriteEndElement();
            }

            /// <summary>
            /// The entry the reader stands on, or null when it is not a save history entry (the
            /// reader is then left where it was).
            /// </summary>
            public static ChildDefinition ReadXml(XmlReader reader)
            {
                if (reader.NodeType != XmlNodeType.Element || reader.Name != ElementName)
                {
                    return null;
                }
                ChildDefinition entry = new ChildDefinition();
                XmlFormatter.ReadRoundTripDateTimeAttribute(reader, "Time", entry.SetTime);
                entry.Version = reader.GetAttribute("Version") ?? string.Empty;
                entry.Edition = reader.GetAttribute("Edition") ?? string.Empty;
                entry.Kind = reader.GetAttribute("Kind") ?? SaveKind;
                reader.Skip();
                return entry;
            }
        }

        /// <summary>
        /// Writes the save history entries of SaveHistories.
        /// </summary>
        private sealed class SaveRecordWriter
        {
            public XmlWriter Writer;

            public ItemsDocumentWriter Context;

            internal void WriteRecord(ChildDefinition record)
            {
                record.WriteXml(Writer, Context);
            }
        }

        /// <summary>
        /// Reads the entries of SaveHistories into Owner's history.
        /// </summary>
        private sealed class SaveHistoryReader
        {
            public XmlReader Reader;

            public ObjectDefinition Owner;

            internal bool IsSaveHistory(XmlReader reader)
            {
                ChildDefinition entry = ChildDefinition.ReadXml(reader);
                if (entry == null)
                {
                    return false;
                }
                Owner.Subdefinitions.Add(entry);
                return true;
            }
        }
    }
}
