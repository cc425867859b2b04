using System;
using System.Globalization;
using System.Xml;

using GalteZa;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;

namespace Storage
{
    /// <summary>
    /// A property that describes a DateTime defined in a property
    /// </summary>
    [Dorvetec.Containers.PropertyDefinitionName("DateTimeProperty")]
    
    internal class DateTimePropertyDefinition : ModelElements.NumericProperty, IDateTimePropertyDefinition
    {
        /// <summary>
        /// The default date text.
        /// </summary>
        public static readonly string DefaultDateText = new DateTime(2008, 1, 1).ToShortDateString();
        private DateTime defaultValue;
        private string dateTimeFormat;
        private bool showTime;

        /// <summary>
        /// Creates a new Datetime property definition
        /// </summary>
        /// <param name="defaultName">The default name of the property</param>
        public DateTimePropertyDefinition(string defaultName)
            : base(defaultName, NumericDataType.None)
        {
            // The default display text is built from a fixed date in the current culture, so the
            // saved text differs from one culture to another.
            this.DefaultString = DefaultDateText;
            this.DataFormat = Dorvetec.DataFormat.DateTime;
            // DateTime.MinValue is the default until SetDefaultValue is called.
            this.defaultValue = DateTime.MinValue;
            // The unit type is Time so the property keeps the numeric time handling inherited from
            // NumericProperty.
            this.SetUnitType(ModelElements.NumericProperty.NumericPropertyUnitType.Time);
            this.showTime = true;
        }

        /// <summary>
        /// Gets the default value for the property
        /// </summary>
        public DateTime IsInfinityAllowed()
        {
            return this.defaultValue;
        }

        /// <summary>
        /// Sets the default value for the property
        /// </summary>
        public void SetDefaultValue(DateTime value)
        {
            this.defaultValue = value;
        }

        /// <summary>
        /// Defines the DateTimeFormat string
        /// </summary>
        public string DateTimeFormat
        {
            get => this.dateTimeFormat;
            set => this.dateTimeFormat = value;
        }

        /// <summary>
        /// Says whether to show the time parameter too
        /// </summary>
        public bool GetShowTime()
        {
            return this.showTime;
        }

        /// <summary>
        /// Sets whether to show the time parameter too
        /// </summary>
        public void SetShowTime(bool value)
        {
            this.showTime = value;
        }

        /// <summary>
        /// Creates an instance of this definition
        /// </summary>
        /// <param name="owner">The owner of the instance</param>
        /// <returns>The created property instance</returns>
        public override Properties2.PropertyInstance CreateInstance(Bindings.TableRow owner)
        {
            // Instances are real expressions, so the stored value is handled as a number with time
            // units.
            return new RealExpression(this, owner);
        }

        /// <summary>
        /// Gets the grid property item list
        /// </summary>
        /// <param name="itemsToAddTo">The item list</param>
        /// <param name="context">The context</param>
        /// <returns>The item list</returns>
        public override PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList itemsToAddTo, Bindings.ObjectDefinition context)
        {
            PropertyGrid.TreeItemList gridPropertyItemList = BuildGridPropertyItemList(itemsToAddTo, context);
            PropertyGrid.TreeItem parent = itemsToAddTo.FindOrAdd(Localization.ResourceStrings.CategoryName_AdvancedOptions);
            // The import format row is placed under a shared category found or added by name, so
            // other properties can appear under the same heading.
            gridPropertyItemList.Add(new PropertyGrid.TreeItem(Localization.ResourceStrings.DateTimeFormatName(), parent, this.DateTimeFormat, string.Empty, Dorvetec.PropertyGridFeel.none, Localization.ResourceStrings.DateTimeFormatDescription(), new Properties2.DelegatedProperty<string>(
                () => this.DateTimeFormat,
                value => { this.DateTimeFormat = value; },
                null, null, null, null, null, null, null)));
            return gridPropertyItemList;
        }

        /// <summary>
        /// Determines whether to format the display name
        /// </summary>
        public override bool FormatDisplayNameWithUnits
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the grid object class name
        /// </summary>
        /// <returns>The object name</returns>
        public override string GetGridObjectClassName()
        {
            return Localization.ResourceStrings.DateTimePropertyClassName();
        }

        /// <summary>
        /// Gets the grid object description
        /// </summary>
        /// <returns>The object description</returns>
        public override string GetGridObjectDescription()
        {
            return Localization.ResourceStrings.DateTimePropertyLongDescription();
        }

        /// <summary>
        /// Gets the native object type
        /// </summary>
        public override Type NativeObjectType
        {
            get
            {
                // Nullable so that a cell with no date can be told apart from DateTime.MinValue.
                return typeof(DateTime?);
            }
        }

        /// <summary>
        /// Determines whether a property can be referenced as a switch property
        /// </summary>
        public override bool CanBeReferencedAsSwitchProperty
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Invariant culture keeps key values the same on every machine. Without time, "d" gives
        /// the invariant short date, for example 01/15/2024.
        /// </summary>
        internal string FormatDateTime(DateTime dt)
        {
            if (this.GetShowTime())
                return dt.ToString(CultureInfo.InvariantCulture);
            return dt.ToString(@"d", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Uses the current culture and is meant for display only; its output should not be used as
        /// a key.
        /// </summary>
        internal string FormatDateTimeSimple(DateTime dt)
        {
            if (this.GetShowTime())
                return dt.ToString();
            return dt.ToString(@"d");
        }

        /// <summary>
        /// Only strings that RealExpression.TryParseDateTime accepts as dates are normalized; any other string, or
        /// null, goes to the base class unchanged.
        /// </summary>
        internal override string ToKeyValue(string dateString)
        {
            DateTime result;
            if ((dateString != null) && RealExpression.TryParseDateTime(dateString, out result))
                return this.FormatDateTime(result);
            return base.ToKeyValue(dateString);
        }

        /// <summary>
        /// Transform the default value string for save.
        /// </summary>
        /// <param name="defaultValue">The default value string.</param>
        /// <returns>The transformed default value string.</returns>
        public override string TransformDefaultValueForSave(string defaultValue)
        {
            DateTime dt;
            // If the current-culture parse differs from the invariant one, or the invariant parse
            // fails, the value is rewritten in invariant form so that files load the same in every
            // culture. For example, "3/4/2008" in a day-first culture is April 3 there but March 4
            // in invariant form.
            if (DateTime.TryParse(defaultValue, out dt))
            {
                DateTime other;
                if (!DateTime.TryParse(defaultValue, CultureInfo.InvariantCulture.DateTimeFormat, System.Globalization.DateTimeStyles.None, out other) || (dt != other))
                    return dt.ToString(CultureInfo.InvariantCulture);
            }
            return defaultValue;
        }

        /// <summary>
        /// Transform the default value read from the model (.spfx) file.
        /// </summary>
        /// <param name="loaded">The default value string.</param>
        /// <param name="readContext">The read context so version can be checked.</param>
        /// <returns>The transformed default value string.</returns>
        public override string TransformLoadedDefaultValue(string loaded, Xml.XmlReadContext readContext)
        {
            // Only files at stored version 230 or later are treated as holding invariant text. For
            // those files, a value that reads differently in the local culture is converted back
            // to local text.
            if (readContext.GetFileVersion() >= 230)
            {
                DateTime dt;
                if (DateTime.TryParse(loaded, CultureInfo.InvariantCulture.DateTimeFormat, System.Globalization.DateTimeStyles.None, out dt))
                {
                    DateTime other;
                    if (!DateTime.TryParse(loaded, out other) || (other != dt))
                        return dt.ToString();
                }
            }
            return base.TransformLoadedDefaultValue(loaded, readContext);
        }

        /// <summary>
        /// Write out the xml attributes here
        /// </summary>
        /// <param name="writer">The xml writer</param>
        /// <param name="context">The write context</param>
        /// <param name="defaults">The defaults object, so things don't have to be written if they have a default value</param>
        protected override void WriteXmlAttributes(XmlWriter writer, Xml.ItemsDocumentWriter context, Bindings.ContextFlags defaults)
        {
            base.WriteXmlAttributes(writer, context, defaults);
            // The attribute is left out when the format is empty.
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "ImportDateTimeFormat", this.DateTimeFormat);
        }

        /// <summary>
        /// Read in the XML attributes we need here.
        /// </summary>
        /// <param name="reader">The reader for the XML file.</param>
        /// <param name="context">The context</param>
        /// <param name="defaults">The defaults</param>
        protected override void ReadXmlAttributes(XmlReader reader, Xml.XmlReadContext context, Bindings.ContextFlags defaults)
        {
            base.ReadXmlAttributes(reader, context, defaults);
            // The format is read back through ReadBoolAttribute with a string setter; this is the
            // counterpart of the attribute written above.
            Xml.XmlFormatter.ReadBoolAttribute(reader, "ImportDateTimeFormat", dateTimeFormat => this.DateTimeFormat = dateTimeFormat);
        }
    }

}
