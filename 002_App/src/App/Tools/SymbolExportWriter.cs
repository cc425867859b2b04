/*
 * Extends the items document writer with materials, path decorators and symbols, written in
 * batches. WriteItemsToXml lets the base write first, then emits each list from the index stored
 * in the shared writtenCounts dictionary to its end and records the new index. MoreToWrite reads
 * the same keys to tell whether another pass is needed. The other overrides add XML taken from the
 * contexts of an object definition.
 */
using App.Geometry;
using Experimentation;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using Storage;
using Textures;
using Xml;

namespace App.Tools;

internal class SymbolExportWriter : ItemsDocumentWriter
{
    public SymbolExportWriter()
    {
    }

    public SymbolExportWriter(ItemFlags flags) : base(flags)
    {
    }

    protected override void WriteItemsToXml(System.Xml.XmlWriter XmlW, Dictionary<string, int> writtenCounts)
    {
        base.WriteItemsToXml(XmlW, writtenCounts);
        if (Materials.Count > 0 || Symbols.Count > 0 || PathDecorators.Count > 0)
        {
            var mString = "mWrote";
            var sString = "sWrote";
            var pString = "pWrote";
            var matToWrite = 0;
            var symToWrite = 0;
            var pdToWrite = 0;
            // A missing key leaves the out value at 0, so the first batch starts each list at
            // index 0; for example, with five materials and a stored 3, only indexes 3 and 4 are
            // written and 5 is stored.
            writtenCounts.TryGetValue(mString, out matToWrite);
            writtenCounts.TryGetValue(sString, out symToWrite);
            writtenCounts.TryGetValue(pString, out pdToWrite);
            // A list with nothing new gets no wrapper element at all, so an empty Materials
            // element is never written.
            if (matToWrite < Materials.Count)
            {
                XmlW.WriteStartElement("Materials");
                // Null materials are skipped but still counted, so the stored count reaches
                // Materials.Count and a later batch does not write the same range again.
                for (var i = matToWrite; i < Materials.Count; i++)
                {
                    if (Materials[i] != null)
                    {
                        Materials[i].WriteXml(XmlW, this);
                    }
                    matToWrite++;
                }

                writtenCounts[mString] = matToWrite;

                XmlW.WriteEndElement();
            }

            if (pdToWrite < PathDecorators.Count)
            {
                XmlW.WriteStartElement("PathDecorators");
                for (var i = pdToWrite; i < PathDecorators.Count; i++)
                {
                    PathDecorators[i].WriteXml(XmlW, this);
                    pdToWrite++;
                }

                writtenCounts[pString] = pdToWrite;

                XmlW.WriteEndElement();
            }

            if (symToWrite < Symbols.Count)
            {
                XmlW.WriteStartElement("Symbols");
                for (var i = symToWrite; i < Symbols.Count; i++)
                {
                    Symbols[i].WriteXml(XmlW, this);
                    symToWrite++;
                }

                writtenCounts[sString] = symToWrite;

                XmlW.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// These public lists are read on each batch; items appended between calls are written by the
    /// next call, since each loop runs to the current Count.
    /// </summary>
    public List<Symbol> Symbols = new();
    public List<MaterialBase> Materials = new();
    public List<PathDecorator> PathDecorators = new();

    /// <summary>
    /// True if the base still has work or any list is longer than its stored count; a missing key
    /// counts as 0, so any unwritten non-empty list gives true.
    /// </summary>
    protected override bool MoreToWrite(Dictionary<string, int> writtenCounts)
    {
        if (base.MoreToWrite(writtenCounts))
        {
            return true;
        }

        var mString = "mWrote";
        var sString = "sWrote";
        var pString = "pWrote";
        var matToWrite = 0;
        var symToWrite = 0;
        var pdToWrite = 0;
        writtenCounts.TryGetValue(mString, out matToWrite);
        writtenCounts.TryGetValue(sString, out symToWrite);
        writtenCounts.TryGetValue(pString, out pdToWrite);
        if ((matToWrite < Materials.Count) ||
            (symToWrite < Symbols.Count) ||
            (pdToWrite < PathDecorators.Count)
           )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// After the base output, adds object XML only when the context, its definition and a
    /// NetworkModelView primary context are all present; a null context writes just the base part.
    /// </summary>
    public override void WriteAdditionalInformationFor(System.Xml.XmlWriter XmlW, IExportContext2 context)
    {
        base.WriteAdditionalInformationFor(XmlW, context);
        if (context?.Definition != null)
        {
            if (context.Definition.GetPrimaryContext() is NetworkModelView)
            {
                ((NetworkModelView)context.Definition.GetPrimaryContext()).WriteObjectXml(XmlW, this, context);
            }
        }
    }

    public override void WriteAdditionalInformationFor(System.Xml.XmlWriter XmlW, ObjectDefinition definition)
    {
        base.WriteAdditionalInformationFor(XmlW, definition);
        if (definition != null)
        {
            // Primary-context XML is written bare, while the tertiary check below wraps its
            // fragment in an XmlExtension.ElementName element; the two tests are independent, so
            // one definition can produce both.
            if (definition.GetPrimaryContext() is NetworkModelView && ((NetworkModelView)definition.GetPrimaryContext()).HasXMLToWrite)
            {
                ((ChartContext)definition.GetPrimaryContext()).WriteFragment(XmlW, this);
            }

            if (definition.GetTertiaryContext() is XmlExtension && ((XmlExtension)definition.GetTertiaryContext()).HasXMLToWrite)
            {
                XmlW.WriteStartElement(XmlExtension.ElementName);
                ((ChartContext)definition.GetTertiaryContext()).WriteFragment(XmlW, this);
                XmlW.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// A null definition leaves only the base answer; otherwise an ExternalInfoProvider secondary
    /// context with pending XML also gives true.
    /// </summary>
    public override bool HasAdditionalInformationForExternal(System.Xml.XmlWriter XmlW, ObjectDefinition definition)
    {
        if (base.HasAdditionalInformationForExternal(XmlW, definition))
        {
            return true;
        }

        if (definition != null)
        {
            if (definition.GetSecondaryContext() is ExternalInfoProvider && ((ExternalInfoProvider)definition.GetSecondaryContext()).HasXMLToWrite)
            {
                return true;
            }
        }

        return false;
    }

    public override void WriteAdditionalInformationForExternal(System.Xml.XmlWriter XmlW, ObjectDefinition definition)
    {
        base.WriteAdditionalInformationForExternal(XmlW, definition);
        if (definition != null)
        {
            // Uses the same test as HasAdditionalInformationForExternal; changing one without the
            // other would let that check disagree with what is written.
            if (definition.GetSecondaryContext() is ExternalInfoProvider && ((ExternalInfoProvider)definition.GetSecondaryContext()).HasXMLToWrite)
            {
                ((ChartContext)definition.GetSecondaryContext()).WriteFragment(XmlW, this);
            }
        }
    }
}
