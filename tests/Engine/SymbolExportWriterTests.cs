using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

namespace Tests.Engine
{
    // The symbol export writer works in batches and stops once every list is written; a null
    // entry in its materials must not keep a batch pending.
    public class SymbolExportWriterTests
    {
        private class BatchWriter : App.Tools.SymbolExportWriter
        {
            public bool WriteBatch(XmlWriter writer, Dictionary<string, int> writtenCounts)
            {
                WriteItemsToXml(writer, writtenCounts);
                return MoreToWrite(writtenCounts);
            }
        }

        [Fact]
        public void NullMaterialEndsTheBatches()
        {
            var export = new BatchWriter();
            export.Materials.Add(null);
            using (XmlWriter writer = XmlWriter.Create(new StringWriter()))
            {
                writer.WriteStartElement("Fragment");
                Assert.False(export.WriteBatch(writer, new Dictionary<string, int>()));
            }
        }
    }
}
