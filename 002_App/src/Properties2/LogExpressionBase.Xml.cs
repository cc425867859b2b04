/*
 * Saves a log expression's settings to one XML element and loads them back. WriteXml writes most
 * settings as attributes, leaving out those at their default, and puts the expression text in a
 * child Expression element. ReadXml applies the attributes first and the child second. That order
 * matters: the Units text is resolved against the unit type already set, and SetUnitType resets
 * the unit index to zero, so reversing the order would lose the chosen units.
 */
using System;
using System.Xml;
using Dorvetec.DorvetecEnums;
using GalteZa;
using Xml;

namespace Properties2;

internal abstract partial class LogExpressionBase
{
    #region Saving and loading

    /// <summary>Writes a log expression (or derived) object attribute</summary>
    /// <param name="writer">XML writer to write contents to</param>
    internal void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement(LogExpressionXmlElement);

        XmlFormatter.WriteAttribute(writer, "Name", GetExpressionName());
        XmlFormatter.WriteAttribute(writer, "Description", Description);

        XmlFormatter.WriteEnumAttribute<ExpressionDataFormat>(writer, "DataFormat", DataFormat);
        // UnitType is written only for the Double and Integer formats, the same test the grid uses
        // to enable the unit type property.
        if (HasRelevantUnits())
        {
            XmlFormatter.WriteEnumAttribute<UnitType>(writer, "UnitType", GetUnitType());
        }

        XmlFormatter.WriteEnumAttribute<LogExpressionEvaluationType>(writer, "EvaluationType", EvaluationType);

        // GetGanttDisplayType returns None whenever the derived class does not support Gantt
        // display, so such classes never write this attribute.
        if (GetGanttDisplayType() != ExpressionGanttDisplayType.None)
        {
            XmlFormatter.WriteEnumAttribute<ExpressionGanttDisplayType>(writer, "GanttDisplayType", GetGanttDisplayType());
        }

        if (GanttColorType != GalteZa.LogExpressionGanttColorType.SingleColor)
        {
            XmlFormatter.WriteEnumAttribute<GalteZa.LogExpressionGanttColorType>(writer, "GanttColorType", GanttColorType);
        }

        if (GanttItemTextType != GalteZa.LogExpressionItemTextType.ObjectName)
        {
            XmlFormatter.WriteEnumAttribute<GalteZa.LogExpressionItemTextType>(writer, "GanttItemTextType", GanttItemTextType);
        }

        // Both flags and the trait filter are written only when true or non-empty, so a missing
        // attribute must be read as false or empty.
        XmlFormatter.WriteBoolAttributeIfTrue(writer, "ShowInTooltips", GetShowInTooltips());
        XmlFormatter.WriteBoolAttributeIfTrue(writer, "ShowInDropdowns", GetShowInDropdowns());
        XmlFormatter.WriteAttributeIfNotEmpty(writer, "TraitFilter", GetTraitFilter());

        if (!string.IsNullOrEmpty(Expression))
        {
            writer.WriteStartElement("Expression");
            // Units are stored as display text, which ReadXml turns back into an index through
            // SetUnitsText.
            if ((GetUnitType() != UnitType.None) && HasRelevantUnits())
            {
                XmlFormatter.WriteAttribute(writer, "Units", GetUnitsText());
            }
            // The Expression getter returns the compiled expression's ToString when compilation
            // succeeded, so the saved text can differ from what was typed.
            writer.WriteString(Expression);
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    /// <summary>Reads a log expression (or derived) object attribute</summary>
    /// <param name="reader">XML reader containing the log expression data</param>
    /// <param name="context">The source load context</param>
    protected void ReadXml(XmlReader reader, XmlReadContext context)
    {
        XmlFormatter.ReadSimpleElement(
            reader, LogExpressionXmlElement, (z) =>
            {
                var attrVal = z.GetAttribute("Name");
                // An empty or missing Name keeps the name generated by the constructor, such as
                // "Expression3".
                if (!string.IsNullOrEmpty(attrVal))
                {
                    SetExpressionName(attrVal);
                }

                attrVal = z.GetAttribute("Description");
                if (!string.IsNullOrEmpty(attrVal))
                {
                    Description = attrVal;
                }

                XmlFormatter.ReadBoolAttribute<ExpressionDataFormat>(reader, "DataFormat", value => DataFormat = value);
                XmlFormatter.ReadBoolAttribute<UnitType>(reader, "UnitType", value => SetUnitType(value));
                XmlFormatter.ReadBoolAttribute<LogExpressionEvaluationType>(reader, "EvaluationType", value => EvaluationType = value);
                XmlFormatter.ReadBoolAttribute<ExpressionGanttDisplayType>(reader, "GanttDisplayType", value => SetGanttDisplayType(value));
                XmlFormatter.ReadBoolAttribute<GalteZa.LogExpressionGanttColorType>(reader, "GanttColorType", value => GanttColorType = value);
                XmlFormatter.ReadBoolAttribute<GalteZa.LogExpressionItemTextType>(reader, "GanttItemTextType", value => GanttItemTextType = value);
                // Files below this threshold carry no tooltip or dropdown attributes, so both
                // flags are switched on instead of being left false.
                if (context.GetFileVersion() >= 179)
                {
                    XmlFormatter.ReadBoolAttribute(reader, "ShowInTooltips", (bool v) => SetShowInTooltips(v));
                    XmlFormatter.ReadBoolAttribute(reader, "ShowInDropdowns", (bool v) => SetShowInDropdowns(v));
                }
                else
                {
                    SetShowInDropdowns(true);
                    SetShowInTooltips(true);
                }

                XmlFormatter.ReadBoolAttribute(reader, "TraitFilter", (string v) => SetTraitFilter(v));
            }, (c) =>
            {
                // Setting Expression compiles the text against the owning library and records or
                // clears a property error on it, so the owner must not be null here.
                if (XmlFormatter.ReadSimpleElement(c, "Expression", (r) =>
                    {
                        var str = r.GetAttribute("Units");
                        if (!string.IsNullOrEmpty(str))
                        {
                            SetUnitsText(str);
                        }
                    }, (r) => XmlFormatter.ReadBinaryData(r, (string v) => Expression = v)))
                {
                    return true;
                }

                // Reaching this point means the Expression child could not be read, and the whole
                // load is aborted.
                throw new FormatException("Invalid file format");
            });
    }

    #endregion Saving and loading
}
