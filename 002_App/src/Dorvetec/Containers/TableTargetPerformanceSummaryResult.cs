/*
 * Holds one summary cell for a table target: a count or percentage of rows in one bounds category,
 * shown through display-named read-only properties for grid binding. WriteToXml stores the table
 * and target by name, along with the bounds category, the statistic and the value. CreateFromXml
 * reads those attributes back and resolves the names against the session's schedule helper and the
 * table's model. It returns null unless every part resolves.
 */
using Dorvetec.Containers;
using System;
using App.Experiments;
using DataTable2;
using Localization;
using Schedules;
using ValueProviders;
using Xml;
using System.ComponentModel;
using System.Xml;
using System.Reflection;
using BoundTable = Tables.BoundTable;

namespace Dorvetec.Containers
{
  [Obfuscation(Exclude = true)]
  class TableTargetPerformanceSummaryResult
  {
    /// <summary>
    /// All fields are set once in the constructor and the properties below only read them, so an
    /// instance does not change after creation.
    /// </summary>
    private readonly BoundTable _table;
    private readonly TableTarget _target;
    private readonly BoundsType _bounds;
    private readonly TableTargetPerformanceSummaryStatistics _statistic;
    private readonly double _value;

    public TableTargetPerformanceSummaryResult(BoundTable table, TableTarget target, BoundsType bounds, TableTargetPerformanceSummaryStatistics statistic, double value)
    {
      _table = table;
      _target = target;
      _bounds = bounds;
      _statistic = statistic;
      _value = value;
    }

    [DisplayName("Table Name")]
    public string TableName
    {
      get { return _table.Name; }
    }

    [DisplayName("Target Name")]
    public string TargetName
    {
      get { return _target.Name; }
    }

    [DisplayName("Data Item")]
    public string DataItem
    {
      get
      {
        // Picks the target's text for the stored bounds category, removes every space from it and
        // inserts the result into the localized data-item format. A value outside the four handled
        // categories yields an empty string.
        switch (_bounds)
        {
          case BoundsType.AboveBounds: return string.Format(ResourceStrings.DataItemFormat(), _target.GetAboveUpperBoundText().Replace(" ", ""));
          case BoundsType.BelowBounds: return string.Format(ResourceStrings.DataItemFormat(), _target.GetBelowLowerBoundText().Replace(" ", ""));
          case BoundsType.WithinBounds: return string.Format(ResourceStrings.DataItemFormat(), _target.GetWithinBoundsText().Replace(" ", ""));
          case BoundsType.NoValue: return string.Format(ResourceStrings.DataItemFormat(), _target.GetNoValueText().Replace(" ", ""));
          default: return string.Empty;
        }
      }
    }

    [DisplayName("Statistic")]
    public string Statistic
    {
      get
      {
        // Only Percent and Total have display names; any other statistic value shows as an empty
        // string.
        switch (_statistic)
        {
          case TableTargetPerformanceSummaryStatistics.Percent: return SummaryStatisticNames.Percent;
          case TableTargetPerformanceSummaryStatistics.Total: return SummaryStatisticNames.Total;
          default: return string.Empty;
        }
      }
    }

    [DisplayName("Total")]
    public double Total
    {
      get { return _value; }
    }

    /// <summary>
    /// Used both to open the element when writing and to recognise it when reading, so the two
    /// methods stay paired through this one value.
    /// </summary>
    internal static string XML_ELEMENT_NAME = "TargetPerformanceSummaryResult";

    internal void WriteToXml(XmlWriter writer)
    {
      writer.WriteStartElement(XML_ELEMENT_NAME);

      XmlFormatter.WriteAttributeIfNotEmpty(writer, "TableName", TableName);
      XmlFormatter.WriteAttributeIfNotEmpty(writer, "TargetName", TargetName);
      XmlFormatter.WriteEnumAttribute<BoundsType>(writer, "BoundsType", _bounds);
      XmlFormatter.WriteEnumAttribute<TableTargetPerformanceSummaryStatistics>(writer, "Statistic", _statistic);
      XmlFormatter.WriteDoubleAttribute(writer, "Total", Total, Double.MinValue);

      writer.WriteEndElement();
    }

    internal static TableTargetPerformanceSummaryResult CreateFromXml(XmlReader reader, XmlReadContext readContext, ModelSession model)
    {
      // If the reader is on a different element, nothing is read and the method returns null.
      if (reader.Name == XML_ELEMENT_NAME)
      {
        string tableName = null;
        string targetName = null;
        BoundsType? bounds = null;
        TableTargetPerformanceSummaryStatistics? statistic = null;
        // NaN marks a total that was never read, just as null marks a missing bounds category or
        // statistic; the check before construction relies on these markers.
        double total = Double.NaN;

        if (XmlFormatter.ReadSimpleElement(reader, XML_ELEMENT_NAME,
                        (XmlReader attrReader) =>
                        {
                          XmlFormatter.ReadBoolAttribute(attrReader, "TableName", (string s) => tableName = s);
                          XmlFormatter.ReadBoolAttribute(attrReader, "TargetName", (string s) => targetName = s);
                          XmlFormatter.ReadBoolAttribute<BoundsType>(attrReader, "BoundsType", b => bounds = b);
                          XmlFormatter.ReadBoolAttribute<TableTargetPerformanceSummaryStatistics>(attrReader, "Statistic", s => statistic = s);
                          XmlFormatter.ReadBoolAttribute(attrReader, "Total", (double d) => total = d);
                        }, null))
        {
          // Each step must succeed in turn: table name present, table found, target name present,
          // target found in that table's model, and bounds, statistic and total all read. For
          // example, an element with both names but no Total attribute leaves total as NaN, so the
          // method falls through to return null.
          if (!string.IsNullOrWhiteSpace(tableName))
          {
            var table = model.GetObjectDefinition().GetScheduleHelper().FindTable(tableName);
            if (table != null)
            {
              if (!string.IsNullOrWhiteSpace(targetName))
              {
                var target = table.GetModel().FindTarget(targetName);
                if (target != null && bounds.HasValue && statistic.HasValue && !Double.IsNaN(total))
                {
                  return new TableTargetPerformanceSummaryResult(table, target, bounds.Value, statistic.Value, total);
                }
              }
            }
          }
        }
      }
      return null;
    }
  }
}
