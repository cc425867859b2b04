using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Xml;
using Xml;

namespace Dorvetec.Containers
{
    /// <summary>
    /// Class for defining chart item axes.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class DashboardChartItem
    {
        #region AccessPropertiesAndMethods

        /// <summary>
        /// Public access to XAxis that governs display of chart item X Axis.
        /// </summary>
        [Display(GroupName = "{Tabs}/X-Axis/<XAxis|>")]
        public DashboardChartItemAxis XAxis { get; set; }

        /// <summary>
        /// Public access to YAxis that governs display of chart item Y Axis.
        /// </summary>
        [Display(GroupName = "{Tabs}/Y-Axis/<YAxis|>")]
        public DashboardChartItemAxis YAxis { get; set; }

        /// <summary>
        /// Both axes start with their default settings.
        /// </summary>
        public DashboardChartItem()
        {
            XAxis = new DashboardChartItemAxis();
            YAxis = new DashboardChartItemAxis();
        }

        #endregion AccessPropertiesAndMethods

        #region XML API Methods

        public void WriteToXML(XmlWriter writer, string chartName)
        {
            // Nothing is written when both axes are default. Reading then finds no element and
            // leaves the axes at their defaults.
            if (XAxis.IsDefault && YAxis.IsDefault)
                return;
            writer.WriteStartElement(DASHBOARDCHARTITEMAXIS_XML_ELEMENT);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "ChartItemName", chartName);

            // Once either axis differs from its default, both axes are written.
            XAxis.WriteToXML(writer, "XAxis");
            YAxis.WriteToXML(writer, "YAxis");
            writer.WriteEndElement();
        }

        public bool ReadFromXML(XmlReader reader, out string chartItemName)
        {
            string chartItemNameInput = string.Empty;
            // The element name must match the one WriteToXML uses. The result of reading the
            // element is passed back to the caller.
            bool isRead = XmlFormatter.ReadSimpleElement(reader, DASHBOARDCHARTITEMAXIS_XML_ELEMENT,
                delegate (XmlReader attr)
                {
                    XmlFormatter.ReadBoolAttribute(reader, "ChartItemName",
                        delegate (string value) { chartItemNameInput = value; });

                },
                delegate (XmlReader body)
                {
                    // Each child element is offered to the X axis first and then to the Y axis.
                    // True means the child was consumed.
                    if (XAxis.ReadFromXML(body, "XAxis"))
                        return true;
                    if (YAxis.ReadFromXML(body, "YAxis"))
                        return true;

                    return false;
                });

            // The name stays empty when the attribute is absent.
            chartItemName = chartItemNameInput;
            return isRead;
        }

        #endregion XML API Methods

        #region Internal Data

        private const string DASHBOARDCHARTITEMAXIS_XML_ELEMENT = "DashboardChartItem";

        #endregion Internal Data
    }

    /// <summary>
    /// Class for defining chart item axes.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class DashboardChartItemAxis
    {
        #region AccessPropertiesAndMethods

        /// <summary>
        /// Gets or sets if the chartItemAxis is the default it will not be serialized when written to XML.
        /// </summary>
        [Display(GroupName = "<Default>", Order = 1, Name = "Is Default", AutoGenerateField = false)]
        public bool IsDefault { get; set; } = true;

        /// <summary>
        /// Gets or sets the pane name for a second axis.
        /// </summary>
        [Display(GroupName = "<Pane>", Order = 1, Name = "Pane")]
        public string PaneName { get; set; }

        #region Whole Range scales

        /// <summary>
        /// Gets or sets the Whole Range scale.  True for automatic Min and Max, False for user defined Min and Max
        /// </summary>
        [Display(GroupName = "<Range->/Whole Range", Order = 1, Name = "Auto")]
        public bool WholeRangeAuto { get; set; } = true;

        /// <summary>
        /// Gets or sets the whole range minimum.  Type is object since it could be number or date
        /// </summary>
        [Display(GroupName = "<Range->/Whole Range", Order = 2, Name = "Min")]
        public object MinWholeRange { get; set; }

        /// <summary>
        /// Gets or sets the whole range maximum.  Type is object since it could be number or date
        /// </summary>
        [Display(GroupName = "<Range->/Whole Range", Order = 3, Name = "Max")]
        public object MaxWholeRange { get; set; }
        #endregion Whole Range Scales

        #region Visual Range Scales

        /// <summary>
        /// Gets or sets the Visual Range scale.  True for automatic Min and Max, False for user defined Min and Max
        /// </summary>
        [Display(GroupName = "<Range->/Visual Range", Order = 4, Name = "Auto")]
        public bool VisualRangeAuto { get; set; } = true;

        /// <summary>
        /// Gets or sets the visual range minimum.  Type is object since it could be number or date
        /// </summary>
        [Display(GroupName = "<Range->/Visual Range", Order = 5, Name = "Min")]
        public object MinVisualRange { get; set; }

        /// <summary>
        /// Gets or sets the visual range maximum.  Type is object since it could be number or date
        /// </summary>
        [Display(GroupName = "<Range->/Visual Range", Order = 6, Name = "Max")]
        public object MaxVisualRange { get; set; }
        #endregion Visual Range Scales

        #region Minor Ticks Settings

        /// <summary>
        /// Gets or sets whether to draw minor ticks on the chartItemaxis.
        /// </summary>
        [Display(GroupName = "<Ticks->/Minor Ticks", Order = 7, Name = "Show Minor Ticks")]
        public bool MinorTicks { get; set; } = true;

        /// <summary>
        /// Gets or sets the length of minor ticks along the chartItemAxis.
        /// </summary>
        [Display(GroupName = "<Ticks->/Minor Ticks", Order = 8, Name = "Length")]
        [DefaultValue(2)]
        public int MinorLength { get; set; } = 2;

        /// <summary>
        /// Gets or sets the thickness of minor ticks along the chartItemAxis.
        /// </summary>
        [Display(GroupName = "<Ticks->/Minor Ticks", Order = 9, Name = "Thickness")]
        public int MinorThickness { get; set; } = 1;

        /// <summary>
        /// Gets or sets the number of minor ticks between major ticks.
        /// </summary>
        [Display(GroupName = "<Ticks->/Minor Ticks", Order = 10, Name = "Count")]
        public int Minorcount { get; set; } = 2;
        #endregion Minor Ticks Settings

        #region Major Ticks Settings

        /// <summary>
        /// Gets or sets whether to draw major ticks on the chartItemAxis.
        /// </summary>
        [Display(GroupName = "<Ticks->/Major Ticks", Order = 11, Name = "Show Major Ticks")]
        public bool MajorTicks { get; set; } = true;

        /// <summary>
        /// Gets or sets the length of major ticks along the chartItemAxis.
        /// </summary>
        [Display(GroupName = "<Ticks->/Major Ticks", Order = 12, Name = "Length")]
        public int MajorLength { get; set; } = 5;

        /// <summary>
        /// Gets or sets the thickness of major ticks along the chartItemAxis.
        /// </summary>
        [Display(GroupName = "<Ticks->/Major Ticks", Order = 13, Name = "Thickness")]
        public int MajorThickness { get; set; } = 1;
        #endregion Major Ticks Settings

        #region Cross Axis settings

        /// <summary>
        /// Gets or sets whether to set CrossAxis on the chart.
        /// </summary>
        [Display(GroupName = "<Crossaxis|>", Order = 14, Name = "Crossaxis")]
        public bool CrossAxis { get; set; }

        #endregion Cross Axis settings

        #endregion AccessPropertiesAndMethods

        #region XML API Methods

        /// <summary>
        /// Writes every setting as an attribute of an element named axisName. Each range bound is
        /// written only when it holds a double, int or DateTime. A null bound writes no attribute.
        /// </summary>
        public void WriteToXML(XmlWriter writer, string axisName)
        {
            writer.WriteStartElement(axisName);
            XmlFormatter.WriteAttribute(writer, "PaneName", PaneName);
            XmlFormatter.WriteBoolAttribute(writer, "MajorTicks", MajorTicks);
            XmlFormatter.WriteIntAttribute(writer, "MajorLength", MajorLength);
            XmlFormatter.WriteIntAttribute(writer, "MajorThickness", MajorThickness);
            XmlFormatter.WriteBoolAttribute(writer, "MinorTicks", MinorTicks);
            XmlFormatter.WriteIntAttribute(writer, "MinorLength", MinorLength);
            XmlFormatter.WriteIntAttribute(writer, "MinorThickness", MinorThickness);
            XmlFormatter.WriteIntAttribute(writer, "Minorcount", Minorcount);

            XmlFormatter.WriteBoolAttribute(writer, "WholeRangeAuto", WholeRangeAuto);
            // A double is checked before an int, and a DateTime last. The same order is used for
            // every range bound.
            if (MinWholeRange is double)
                XmlFormatter.WriteDoubleAttribute(writer, "MinWholeRange", Convert.ToDouble(MinWholeRange), 0d);
            else if (MinWholeRange is int)
                XmlFormatter.WriteIntAttribute(writer, "MinWholeRange", Convert.ToInt32(MinWholeRange));
            else if (MinWholeRange is DateTime)
                XmlFormatter.WriteDateTimeAttribute(writer, "MinWholeRange", Convert.ToDateTime(MinWholeRange));
            if (MaxWholeRange is double)
                XmlFormatter.WriteDoubleAttribute(writer, "MaxWholeRange", Convert.ToDouble(MaxWholeRange), 0d);
            else if (MaxWholeRange is int)
                XmlFormatter.WriteIntAttribute(writer, "MaxWholeRange", Convert.ToInt32(MaxWholeRange));
            else if (MaxWholeRange is DateTime)
                XmlFormatter.WriteDateTimeAttribute(writer, "MaxWholeRange", Convert.ToDateTime(MaxWholeRange));

            XmlFormatter.WriteBoolAttribute(writer, "VisualRangeAuto", VisualRangeAuto);
            if (MinVisualRange is double)
                XmlFormatter.WriteDoubleAttribute(writer, "MinVisualRange", Convert.ToDouble(MinVisualRange), 0d);
            else if (MinVisualRange is int)
                XmlFormatter.WriteIntAttribute(writer, "MinVisualRange", Convert.ToInt32(MinVisualRange));
            else if (MinVisualRange is DateTime)
                XmlFormatter.WriteDateTimeAttribute(writer, "MinVisualRange", Convert.ToDateTime(MinVisualRange));
            if (MaxVisualRange is double)
                XmlFormatter.WriteDoubleAttribute(writer, "MaxVisualRange", Convert.ToDouble(MaxVisualRange), 0d);
            else if (MaxVisualRange is int)
                XmlFormatter.WriteIntAttribute(writer, "MaxVisualRange", Convert.ToInt32(MaxVisualRange));
            else if (MaxVisualRange is DateTime)
                XmlFormatter.WriteDateTimeAttribute(writer, "MaxVisualRange", Convert.ToDateTime(MaxVisualRange));

            XmlFormatter.WriteBoolAttribute(writer, "CrossAxis", CrossAxis);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads one axis element named axisName. Attributes that are missing leave the current
        /// property values unchanged.
        /// </summary>
        public bool ReadFromXML(XmlReader reader, string axisName)
        {
            return XmlFormatter.ReadSimpleElement(reader, axisName,
                delegate (XmlReader attr)
                {
                    IsDefault = false;
                    XmlFormatter.ReadBoolAttribute(reader, "PaneName",
                        delegate (string value) { PaneName = value; });

                    XmlFormatter.ReadBoolAttribute(reader, "MajorTicks",
                        delegate (bool value) { MajorTicks = value; });
                    XmlFormatter.ReadBoolAttribute(reader, "MajorLength",
                        delegate (int value) { MajorLength = value; });
                    XmlFormatter.ReadBoolAttribute(reader, "MajorThickness",
                        delegate (int value) { MajorThickness = value; });
                    XmlFormatter.ReadBoolAttribute(reader, "MinorTicks",
                        delegate (bool value) { MinorTicks = value; });
                    XmlFormatter.ReadBoolAttribute(reader, "MinorLength",
                        delegate (int value) { MinorLength = value; });
                    XmlFormatter.ReadBoolAttribute(reader, "MinorThickness",
                        delegate (int value) { MinorThickness = value; });
                    XmlFormatter.ReadBoolAttribute(reader, "Minorcount",
                        delegate (int value) { Minorcount = value; });

                    XmlFormatter.ReadBoolAttribute(reader, "WholeRangeAuto",
                        delegate (bool value) { WholeRangeAuto = value; });
                    // The buffer is cleared before each range attribute, so a value from an
                    // earlier attribute is never parsed into the next bound.
                    string xmlReadIn = string.Empty;
                    XmlFormatter.ReadBoolAttribute(reader, "MinWholeRange",
                        delegate (string value) { xmlReadIn = value; });
                    if (!string.IsNullOrEmpty(xmlReadIn))
                    {
                        // Parsing tries double first, so text written from an int such as "10"
                        // reads back as the double 10.0. Text that parses as no number is then
                        // tried as a DateTime. When nothing parses, the bound keeps its current
                        // value.
                        if (double.TryParse(xmlReadIn, out double useDouble))
                            MinWholeRange = useDouble;
                        else if (int.TryParse(xmlReadIn, out int useInt))
                            MinWholeRange = useInt;
                        else if (DateTime.TryParse(xmlReadIn, out DateTime useDate))
                            MinWholeRange = useDate;
                    }
                    // Cleared again so an absent MaxWholeRange does not reuse the minimum's text.
                    xmlReadIn = string.Empty;
                    XmlFormatter.ReadBoolAttribute(reader, "MaxWholeRange",
                        delegate (string value) { xmlReadIn = value; });
                    if (!string.IsNullOrEmpty(xmlReadIn))
                    {
                        if (double.TryParse(xmlReadIn, out double useDouble))
                            MaxWholeRange = useDouble;
                        else if (int.TryParse(xmlReadIn, out int useInt))
                            MaxWholeRange = useInt;
                        else if (DateTime.TryParse(xmlReadIn, out DateTime useDate))
                            MaxWholeRange = useDate;
                    }

                    XmlFormatter.ReadBoolAttribute(reader, "VisualRangeAuto",
                        delegate (bool value) { VisualRangeAuto = value; });
                    // Cleared so the visual range does not reuse text read for the whole range.
                    xmlReadIn = string.Empty;
                    XmlFormatter.ReadBoolAttribute(reader, "MinVisualRange",
                        delegate (string value) { xmlReadIn = value; });
                    if (!string.IsNullOrEmpty(xmlReadIn))
                    {
                        if (double.TryParse(xmlReadIn, out double useDouble))
                            MinVisualRange = useDouble;
                        else if (int.TryParse(xmlReadIn, out int useInt))
                            MinVisualRange = useInt;
                        else if (DateTime.TryParse(xmlReadIn, out DateTime useDate))
                            MinVisualRange = useDate;
                    }
                    // Cleared so an absent MaxVisualRange does not reuse the minimum's text.
                    xmlReadIn = string.Empty;
                    XmlFormatter.ReadBoolAttribute(reader, "MaxVisualRange",
                        delegate (string value) { xmlReadIn = value; });
                    if (!string.IsNullOrEmpty(xmlReadIn))
                    {
                        if (double.TryParse(xmlReadIn, out double useDouble))
                            MaxVisualRange = useDouble;
                        else if (int.TryParse(xmlReadIn, out int useInt))
                            MaxVisualRange = useInt;
                        else if (DateTime.TryParse(xmlReadIn, out DateTime useDate))
                            MaxVisualRange = useDate;
                    }

                    XmlFormatter.ReadBoolAttribute(reader, "CrossAxis",
                        delegate (bool value) { CrossAxis = value; });
                },
                null);
        }

        #endregion XML API Methods

    }
}
