using System.ComponentModel;
using System.Xml;
using Calendars;
using ComponentExtensions;
using Localization;
using Storage;
using Xml;

namespace Schedules
{
    /// <summary>
    /// A day pattern named by a work schedule day or a work day exception. The name is kept as
    /// typed; the pattern is looked up among the definition's day patterns whenever the name is set.
    /// </summary>
    internal class DayPatternReference : INotifyPropertyChanged
    {
        /// <summary>The name shown and stored for a day with no pattern.</summary>
        internal const string NoneName = "(None)";

        private readonly ObjectDefinition definition;
        private string dayPatternName;
        private DayPattern2 dayPattern;

        public DayPatternReference(ObjectDefinition definition, DayPattern2 pattern)
        {
            this.definition = definition;
            dayPattern = pattern;
            dayPatternName = pattern?.Name ?? NoneName;
        }

        /// <summary>The definition whose day patterns the name is looked up in.</summary>
        public ObjectDefinition GetDefinition()
        {
            return definition;
        }

        public string DayPatternName
        {
            get
            {
                return dayPatternName;
            }
            set
            {
                SetDayPatternName(value);
            }
        }

        /// <summary>
        /// Stores the name and resolves it again; returns whether the name or the pattern changed,
        /// in which case a property change is raised.
        /// </summary>
        public bool SetDayPatternName(string name)
        {
            DayPattern2 resolved = Resolve(name);
            bool changed = dayPatternName != name || dayPattern != resolved;
            dayPatternName = name;
            dayPattern = resolved;
            if (changed)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DayPatternName"));
            }
            return changed;
        }

        public DayPattern2 DayPattern
        {
            get
            {
                return dayPattern;
            }
            set
            {
                dayPattern = value;
                dayPatternName = value?.Name ?? NoneName;
            }
        }

        private DayPattern2 Resolve(string name)
        {
            if (definition == null || string.IsNullOrWhiteSpace(name) || StringExtensions.IsSameIgnoreCase(name, NoneName))
            {
                return null;
            }
            return definition.getExperimentSetup().GetDays().Find(name);
        }

        /// <summary>
        /// Empty when the day has no pattern or its pattern was found; otherwise says which name
        /// could not be resolved.
        /// </summary>
        public string GetErrorText()
        {
            if (dayPattern != null || string.IsNullOrWhiteSpace(dayPatternName) || StringExtensions.IsSameIgnoreCase(dayPatternName, NoneName))
            {
                return string.Empty;
            }
            return string.Format(ResourceStrings.ErrorObjectCannotGetReferenceToDayPatternForScheduleException(), dayPatternName);
        }

        /// <summary>Copies name and pattern without raising a change.</summary>
        internal void CopyTo(DayPatternReference target)
        {
            target.dayPatternName = dayPatternName;
            target.dayPattern = dayPattern;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Day");
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "DayPattern", dayPatternName);
            writer.WriteEndElement();
        }

        internal static DayPatternReference ReadReference(XmlReader reader, ObjectDefinition definition)
        {
            if (reader.Name != "Day")
            {
                return null;
            }
            var reference = new DayPatternReference(definition, null);
            XmlFormatter.ReadSimpleElement(reader, "Day", attributeReader =>
                XmlFormatter.ReadBoolAttribute(attributeReader, "DayPattern", (string value) => reference.SetDayPatternName(value)), null);
            return reference;
        }
    }
}
