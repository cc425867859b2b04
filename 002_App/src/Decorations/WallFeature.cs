/*
 * Copies a symbol by writing it as a "Fragment" XML element into a string and reading that string
 * back. Also hosts a single symbol as a chart context's default selection. Writing puts the symbol
 * into the element, followed by the items its export writer collected. Reading scans the XML once
 * so the context can prepare, then scans it again to rebuild symbols, passing each one to a
 * callback.
 */
using App.Tools;
using Constraints;
using Experimentation;
using PropertyGrid2;
using System;
using System.IO;
using System.Xml;

namespace Decorations
{
  internal static class FragmentXml2
  {
    public static Symbol CloneThroughXml(Symbol symbol, ServiceContainer services)
    {
      using (StringWriter stringWriter = new StringWriter())
      {
        // The callback overwrites the holder with every symbol read. The clone is therefore the
        // last symbol in the fragment, or null when none is found.
        ResultHolder holder = new ResultHolder();
        using (XmlWriter writer = XmlWriter.Create(stringWriter, Xml.XmlSettings.WriterSettings))
          FragmentXml2.WriteFragment(symbol, writer);
        holder.Result = (Symbol) null;
        Xml.XmlReadContext context = new Xml.XmlReadContext(services);
        context.SetFragmentMode(true);
        FragmentXml2.ReadFragments(stringWriter.ToString(), context, (Action<Symbol>) (read => holder.Result = read));
        return holder.Result;
      }
    }

    public static void WriteFragment(Symbol symbol, XmlWriter writer)
    {
      writer.WriteStartElement("Fragment");
      SymbolExportWriter exportWriter = new SymbolExportWriter();
      symbol.WriteXml(writer, exportWriter);
      // Items gathered by the export writer while the symbol was written go after it, inside the
      // same Fragment element, so the reader can resolve them.
      exportWriter.WriteXml(writer);
      writer.WriteEndElement();
    }

    public static void ReadFragments(string xml, Xml.XmlReadContext context, Action<Symbol> onFragment)
    {
      FragmentReaderState state = new FragmentReaderState();
      state.Context = context;
      state.OnFragment = onFragment;
      using (StringReader input = new StringReader(xml))
      {
        // The first pass only lets the context Prepare from the whole document. A new StringReader
        // and XmlReader are needed for the second pass because an XmlReader moves forward only.
        using (XmlReader xmlReader = XmlReader.Create((TextReader) input, Xml.XmlSettings.ReaderSettings))
          state.Context.Prepare(xmlReader);
      }
      using (StringReader input = new StringReader(xml))
      {
        using (XmlReader reader = XmlReader.Create((TextReader) input, Xml.XmlSettings.ReaderSettings))
        {
          reader.MoveToContent();
          Xml.XmlFormatter.ReadSimpleElement(reader, "Fragment", (Xml.XmlFormatter.ReadAttributesHandler) null, new Xml.XmlFormatter.ReadBodyHandler(state.TryReadFragment));
        }
      }
    }

    private sealed class ResultHolder
    {
      public Symbol Result;

      public void SetResult(Symbol symbol) => Result = symbol;
    }

    private sealed class FragmentReaderState
    {
      public Action<Symbol> OnFragment;
      public Xml.XmlReadContext Context;

      /// <summary>
      /// Each child of the Fragment element is tried as a symbol first. Anything else goes to the
      /// context's TryReadItem, whose result says whether the child was consumed.
      /// </summary>
      public bool TryReadFragment(XmlReader reader)
      {
        Symbol symbol = Symbol.ReadSymbol(reader, Context);
        if (symbol != null)
        {
          OnFragment(symbol);
          return true;
        }
        return Context.TryReadItem(reader);
      }

    }
  }
}

namespace Visuals
{
  internal class SymbolSelectionHost : ChartContext
  {
    private Symbol symbol;

    public SymbolSelectionHost(ServiceContainer services)
      : base(null, services)
    {
    }

    public void SetSymbol(Symbol symbol) => this.symbol = symbol;

    public Symbol Symbol() => symbol;

    /// <summary>
    /// Null until SetSymbol is called.
    /// </summary>
    protected override IGridObject DefaultSelectedObject => (IGridObject) symbol;
  }
}
