/*
 * Copies a material by serialising it into an in-memory XML Fragment and reading that back as a
 * new instance. WriteFragment writes the material followed by the export writer's collected output
 * inside one Fragment element. ReadFragment parses the same string twice: once to let the read
 * context prepare, then to read each Fragment child as a material or another item.
 */
namespace Behaviors
{
    internal static class FragmentSerializer
    {
        /// <summary>
        /// Returns null if the fragment yields no material, and the last material if it yields
        /// several, since each callback overwrites the holder. The copy keeps the source's Guid
        /// because ReadHeader restores the written Id.
        /// </summary>
        public static App.Tools.MaterialBase CloneMaterial(App.Tools.MaterialBase material, Constraints.ServiceContainer services)
        {
            using (System.IO.StringWriter stringWriter = new System.IO.StringWriter())
            {
                FragmentSerializer.FragmentHolder holder = new FragmentSerializer.FragmentHolder();
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(stringWriter, Xml.XmlSettings.WriterSettings))
                {
                    WriteFragment(material, writer);
                }
                holder.material = null;
                Xml.XmlReadContext readContext = new Xml.XmlReadContext(services);
                // The XmlWriter has been disposed by this point, so its output is flushed and the
                // string is complete.
                ReadFragment(stringWriter.ToString(), readContext, holder.SetMaterial);
                return holder.material;
            }
        }

        public static void WriteFragment(App.Tools.MaterialBase material, System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Fragment");
            App.Tools.SymbolExportWriter exportWriter = new App.Tools.SymbolExportWriter();
            material.WriteXml(writer, exportWriter);
            exportWriter.WriteXml(writer);
            writer.WriteEndElement();
        }

        public static void ReadFragment(string xml, Xml.XmlReadContext readContext, System.Action<App.Tools.MaterialBase> callback)
        {
            FragmentSerializer.FragmentReadContext context = new FragmentSerializer.FragmentReadContext();
            context.context = readContext;
            context.callback = callback;
            using (System.IO.StringReader stringReader = new System.IO.StringReader(xml))
            {
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stringReader, Xml.XmlSettings.ReaderSettings))
                {
                    // A separate reader over the whole string is handed to Prepare before the main
                    // pass, which then starts again from a fresh reader.
                    context.context.Prepare(reader);
                }
            }
            using (System.IO.StringReader fragmentStringReader = new System.IO.StringReader(xml))
            {
                using (System.Xml.XmlReader fragmentReader = System.Xml.XmlReader.Create(fragmentStringReader, Xml.XmlSettings.ReaderSettings))
                {
                    // Moves past any declaration to the root element so ReadSimpleElement starts
                    // on Fragment.
                    fragmentReader.MoveToContent();
                    Xml.XmlFormatter.ReadSimpleElement(fragmentReader, "Fragment", null, context.ReadMaterialOrSkip);
                    return;
                }
            }
        }

        private sealed class FragmentHolder
        {
            public App.Tools.MaterialBase material;
            public FragmentHolder() {}
            internal void SetMaterial(App.Tools.MaterialBase value)
            {
                material = value;
            }
        }
        
        private sealed class FragmentReadContext
        {
            public Xml.XmlReadContext context;
            public System.Action<App.Tools.MaterialBase> callback;
            public FragmentReadContext() {}
            
            /// <summary>
            /// Children that are recognised materials go to the callback. Anything else is offered
            /// to the read context, and false is returned only when neither recognises it.
            /// </summary>
            internal bool ReadMaterialOrSkip(System.Xml.XmlReader reader)
            {
                App.Tools.MaterialBase material = App.Tools.MaterialBase.ReadMaterial(reader, context);
                if (material != null)
                {
                    callback(material);
                    return true;
                }
                if (context.TryReadItem(reader))
                {
                    return true;
                }
                return false;
            }
        }
    }
}
