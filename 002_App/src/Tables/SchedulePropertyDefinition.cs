using System.Collections.Generic;
using AllocationModel;
using Bindings;
using Calendars;
using ComponentExtensions;
using Expressions2;
using Localization;
using Properties2;
using Storage;
using Xml;

using Dorvetec;

namespace Tables
{
    [Dorvetec.Containers.PropertyDefinitionName("ScheduleProperty")]
    class SchedulePropertyDefinition : PropertyDefinition, GalteZa.IScheduleReferencePropertyDefinition, GalteZa.IPropertyDefinition
    {
        /// <summary>
        /// The one-argument constructor sets this to CapacitySchedule.
        /// </summary>
        private ScheduleType ScheduleTypeValueHolder;

        /// <summary>
        /// Creates a capacity schedule property with the given name.
        /// </summary>
        public SchedulePropertyDefinition(string name)
            : this(name, ScheduleType.CapacitySchedule)
        {
        }

        /// <summary>
        /// Creates a schedule property with the given name and schedule type.
        /// </summary>
        public SchedulePropertyDefinition(string name, ScheduleType sceduleType) : base(name)
        {
            DataFormat = DataFormat.List;
            DefaultString = NullString;
            ScheduleTypeValueHolder = sceduleType;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public ScheduleType TypeOfSchedule
        {
            get
            {
                return ScheduleTypeValueHolder;
            }
            set
            {
                ScheduleTypeValueHolder = value;
                // Every set, including one from reading XML through SetScheduleType, updates
                // property groups and raises a change named "TypeOfSchedule".
                Group?.NotifyChanged();
                this.Changed("TypeOfSchedule", null);
            }
        }

        /// <summary>
        /// Gets the class name shown in the property grid.
        /// </summary>
        public override string GetGridObjectClassName()
        {
            return ResourceStrings.SchedulePropertyClassName();
        }

        /// <summary>
        /// Creates a property instance for this definition.
        /// </summary>
        /// <param name="context">the row that holds the instance</param>
        /// <returns>Property Instance.</returns>
        public override PropertyInstance CreateInstance(TableRow context)
        {
            return new TableElement(this, context);
        }

        /// <summary>
        /// Gets the provider of the values that can be chosen for this property.
        /// </summary>
        internal override IValueLookup ValueProvider
        {
            get
            {
                return new ScheduleValueListProvider(this);
            }
        }

        /// <summary>
        /// Gets the description associated with this property.
        /// </summary>
        public override string GetGridObjectDescription()
        {
            return ResourceStrings.SchedulePropertyLongDescription();
        }

        /// <summary>
        /// Writes the attributes of this property, including the schedule type when it is not the default.
        /// </summary>
        /// <param name="y">the XML writer</param>
        protected override void WriteXmlAttributes(System.Xml.XmlWriter y, ItemsDocumentWriter z, ContextFlags aa)
        {
            base.WriteXmlAttributes(y, z, aa);

            // The default type is not written. When the attribute is absent on read, the value set
            // by the constructor is kept.
            if (this.TypeOfSchedule != default(ScheduleType))
                XmlFormatter.WriteAttribute(y, "ScheduleType", this.TypeOfSchedule.ToString());
        }

        /// <summary>
        /// Reads the attributes of this property, including the schedule type.
        /// </summary>
        /// <param name="y">the XML reader</param>
        protected override void ReadXmlAttributes(System.Xml.XmlReader y, XmlReadContext z, ContextFlags aa)
        {
            base.ReadXmlAttributes(y, z, aa);

            //
            //  Read Custom Attributes
            //
            XmlFormatter.ReadBoolAttribute<ScheduleType>(y, "ScheduleType", this.SetScheduleType);
        }

        /// <summary>
        /// Overrides the default auto complete action to add custom items to the list.
        /// </summary>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="aa"></param>
        public override void GetAutoCompleteChoices(
            List<AutoCompleteChoice> y, AutoCompleteOptions z, Storage.ObjectDefinition aa)
        {
            // The date-time keyword is offered only when tables are not requested. It is added
            // before the base choices, so it comes first and is marked.
            if (!z.HasFlag(AutoCompleteOptions.IncludeTables))
            {
                AutoCompleteChoice choice = new AutoCompleteChoice(
                    DateTimeCompletion.Instance.Keyword,
                    AutoCompleteChoiceType.Keyword,
                    helpText: DateTimeCompletion.Instance.Description,
                    insertText: null);
                choice.SetMarked(true);
                y.Add(choice);
            }

            base.GetAutoCompleteChoices(y, z, aa);
        }

        public override IAutoCompleteProvider GetAutoCompleteObject(
            string y, AutoCompleteOptions z, Storage.ObjectDefinition aa)
        {
            // The keyword is matched case-insensitively. Any other text returns null, and the base
            // class is not consulted.
            if (StringExtensions.IsSameIgnoreCase(DateTimeCompletion.Instance.Keyword, y))
                return DateTimeCompletion.Instance;

            return null;
        }

        /// <summary>
        /// Changes the schedule type.
        /// </summary>
        /// <param name="y">schedule type</param>
        private void SetScheduleType(ScheduleType y)
        {
            TypeOfSchedule = y;
        }
    }
}
