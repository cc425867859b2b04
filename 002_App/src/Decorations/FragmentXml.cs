using System;
using System.IO;
using System.Xml;
using App.Tools;
using Constraints;
using Xml;

namespace Decorations{
    /// <summary>
    /// Reads and writes path decorators as XML fragments.
    /// </summary>
    internal static class FragmentXml
    {
        /// <summary>
        /// Deep-copy a path decorator by writing it to xml and reading it back.
        /// </summary>
        /// <param name="original">The original path decorator</param>
        /// <param name="services">The services used when reading the copy back.</param>
        /// <returns>A path decorator that is a deep-copy of the original.</returns>
        public static App.Tools.PathDecorator Transform(App.Tools.PathDecorator original, ServiceContainer services)
        {
            // Write the decorator to xml, then read back from string.
            using (var sw = new StringWriter())
            {  
                // The writer must be disposed before sw.ToString() is called, so that all of its
                // output is flushed into the string.
                using (var xw = XmlWriter.Create(sw, XmlSettings.WriterSettings))
                {
                    WriteFragment(original, xw);
                }

                var clone = new ResultHolder();
                var readContext = new XmlReadContext(services);
                ReadFragments(sw.ToString(), readContext, clone.SetResult);
                // Each decorator overwrites the last one, so several decorators leave the last
                // one. If none is read, the result is null.
                return clone.Result; 
            }
        }

        /// <summary>
        /// Writes a path decorator without a container element.
        /// </summary>
        public static void WriteFragment(App.Tools.PathDecorator decorator, XmlWriter writer)
        {
            // This element name must match the "Fragment" element that ReadFragments expects.
            writer.WriteStartElement("Fragment");
            SymbolExportWriter symbolWriter = new SymbolExportWriter();
            decorator.WriteXml(writer, symbolWriter);
            // This output goes inside the Fragment element, after the decorator.
            symbolWriter.WriteXml(writer);
            writer.WriteEndElement();

        }

        /// <summary>
        /// Reads the path decorators of a fragment, invoking action for each one.
        /// </summary>
        public static void ReadFragments(string xml, XmlReadContext readContext, Action<App.Tools.PathDecorator> action)
        {
            var w = new FragmentReader();
            w.OnFragment = action;
            w.Context = readContext;

            using (var sr = new StringReader(xml))
            {
                using (var xreader = XmlReader.Create(sr, XmlSettings.ReaderSettings))
                {
                    w.Context.Prepare(xreader);
                }
            }

            // A second reader is needed because XmlReader is forward-only; the first pass has
            // already let the context load shared data, so decorators read here can use it.
            using (var sr = new StringReader(xml))
            {
                using (var xreader = XmlReader.Create(sr, XmlSettings.ReaderSettings))
                {
                    xreader.MoveToContent();
                    XmlFormatter.ReadSimpleElement(xreader, "Fragment", null, w.TryReadNode);
                }
            }


        }

        private sealed class ResultHolder
        {
            public App.Tools.PathDecorator Result;

            internal void SetResult(App.Tools.PathDecorator decorator)
            {
                Result = decorator;
            }
        }

        private sealed class FragmentReader
        {
            public XmlReadContext Context;
            public Action<App.Tools.PathDecorator> OnFragment;

            internal bool TryReadNode(XmlReader reader)
            {
                App.Tools.PathDecorator decorator = App.Tools.PathDecorator.FromXml(reader, Context);
                if (decorator != null)
                {
                    // The action is invoked once per decorator, in document order.
                    OnFragment(decorator);
                    return true;
                }
                // Nodes that are not decorators are offered to the context. Returning false means
                // neither the decorator reader nor the context handled the node.
                if (Context.TryReadItem(reader))
                {
                    return true;
                }
                return false;
            }
        }
    }
}
