namespace Storage
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Xml;
    using Schedules;

    /// <summary>
    /// The sizes a placed object can take in a run: its definition's CurrentSizeIndex property
    /// names a state whose value picks one of them (truncated and clamped into the list). Each
    /// entry is a size (width, height, depth) with the orientation that goes with it.
    /// </summary>
    internal partial class IExportContext2
    {
        private const string SizeListAttribute = "SizeList";

        private readonly List<PlacedValue> sizeList = new List<PlacedValue>();

        /// <summary>
        /// The object's size list, in index order; the live list, so changes made through it
        /// change the object.
        /// </summary>
        public List<PlacedValue> GetSizeList() => this.sizeList;

        /// <summary>
        /// The object's value of its definition's CurrentSizeIndex property (a state reference);
        /// null when the definition has none.
        /// </summary>
        public ModelElements.ConnectionArgument GetCurrentSizeIndexProperty()
        {
            return this.propertyGroup?.FindProperty("CurrentSizeIndex", true) as ModelElements.ConnectionArgument;
        }

        /// <summary>
        /// The initial dimensions of the object's size state changed: the placed object takes
        /// them as its size, so what is drawn matches the size the object starts a run with.
        /// originalDims are the dimensions before the change (Zero when not known); an object
        /// whose size had been set apart from them keeps its own size.
        /// </summary>
        public void OnSizeDimensionsChanged(Definitions.BoxDimensions dimensions, ResizeInfo originalDims)
        {
            if (dimensions == null)
                return;
            if (originalDims != ResizeInfo.Zero && this.Size != originalDims)
                return;
            SetSize(dimensions.GetExtent(), true);
        }

        /// <summary>
        /// Writes the size list as "width height depth value" entries separated by ';'; nothing
        /// when it is empty.
        /// </summary>
        private void WriteSizeListAttribute(XmlWriter writer)
        {
            if (this.sizeList.Count == 0)
                return;
            StringBuilder text = new StringBuilder();
            foreach (PlacedValue entry in this.sizeList)
            {
                if (text.Length > 0)
                    text.Append(';');
                text.Append(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", entry.X, entry.Y, entry.Z, entry.Value));
            }
            writer.WriteAttributeString(SizeListAttribute, text.ToString());
        }

        /// <summary>
        /// Replaces the size list with the entries of the SizeList attribute; entries that do not
        /// parse are skipped.
        /// </summary>
        private void ReadSizeListAttribute(XmlReader reader)
        {
            string text = reader.GetAttribute(SizeListAttribute);
            if (string.IsNullOrEmpty(text))
                return;
            this.sizeList.Clear();
            foreach (string entry in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                double width, height, depth, value;
                if (parts.Length == 4
                    && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out width)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out height)
                    && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out depth)
                    && double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    this.sizeList.Add(new PlacedValue(new ResizeInfo(width, height, depth), value));
                }
            }
        }
    }
}
