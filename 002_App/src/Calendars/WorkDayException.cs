/*
 * Holds one calendar exception day: a date with no time part, an optional description and a day
 * pattern name kept in a DayPatternReference tied to an object definition. Each setter raises
 * PropertyChanged and then asks that definition to revalidate. The DayPatternName setter also
 * records or clears a property error, based on what the IDataErrorInfo indexer returns. Grid class
 * and instance names come from the owner grid object when one is given. ReadFrom builds an
 * instance only when the reader is on a DayException element, and ReadXml fills it through the
 * public setters, the same ones that WriteXml's attributes mirror.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml;

using Xml;

using AllocationModel;

using ComponentExtensions;

using PropertyGrid;

using PropertyGrid2;

using Properties2;

using GalteZa;

using Dorvetec.Containers;

namespace Calendars
{
    class WorkDayException : IWorkDayException, INotifyPropertyChanged, IGridObject, IOwnedByBag, IDataErrorInfo
    {
        #region Fields
        /// <summary>
        /// Always stored without a time part, because the Date setter keeps only value.Date.
        /// </summary>
        private DateTime date;
        private string description;
        /// <summary>
        /// Created once in the constructor from the definition. Its GetDefinition result is what
        /// validation, error marking and IsOwnedBy all use.
        /// </summary>
        private readonly Schedules.DayPatternReference dayPatternReference;
        /// <summary>
        /// May be null; the grid naming methods then fall back to their own defaults.
        /// </summary>
        private readonly IGridObject owner;
        #endregion

        #region Constructors
        public WorkDayException(Storage.ObjectDefinition definition, IGridObject gridOwner)
        {
            dayPatternReference = new Schedules.DayPatternReference(definition, null);
            owner = gridOwner;

            // Goes through the setter, so construction already triggers a validation pass on the
            // definition when there is one. SpecifyKind turns the Local kind of Today into
            // Unspecified.
            Date = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);
        }
        #endregion
        #region Properties
        [Obfuscation(Exclude = true)]
        [SpecialEditor(FactoryCode.Code1)]
        public DateTime Date
        {
            get
            {
                return date;
            }
            set
            {
                // A value at 14:30 is stored as midnight of the same day.
                date = value.Date;
                OnPropertyChanged("Date");
            }
        }

        [Obfuscation(Exclude = true)]
        [SpecialEditor(FactoryCode.Code0)]
        public string DayPatternName
        {
            get
            {
                return dayPatternReference.DayPatternName;
            }
            set
            {
                // Notification and error marking happen only when SetDayPatternName returns true;
                // otherwise the setter does nothing further.
                if (dayPatternReference.SetDayPatternName(value))
                {
                    OnPropertyChanged("DayPatternName", true);
                }
            }
        }

        [Browsable(false)]
        public DayPattern2 DayPattern
        {
            get
            {
                return dayPatternReference.DayPattern;
            }
            // Assigns through the reference directly, so no PropertyChanged event and no
            // validation happen here.
            internal set
            {
                dayPatternReference.DayPattern = value;
            }
        }

        [Obfuscation(Exclude = true)]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                OnPropertyChanged("Description");
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Copies from this instance into target by writing fields directly, so target raises no
        /// PropertyChanged and triggers no validation.
        /// </summary>
        internal void CopyFrom(WorkDayException target)
        {
            target.date = date;
            target.description = description;
            dayPatternReference.CopyTo(target.dayPatternReference);
        }

        /// <summary>
        /// Grid row selectable object
        /// IGridObject interface implementation.
        /// </summary>
        string IGridObject.GetGridObjectClassName()
        {
            // A grid row shows its owner's class name, so the exception appears under its owning
            // object.
            if (owner != null)
            {
                return owner.GetGridObjectClassName();
            }
            return "[WorkDayException]";
        }
        string IGridObject.GetGridObjectDescription()
        {
            return null;
        }
        string IGridObject.GetGridObjectInstanceName()
        {
            if (owner != null)
            {
                return owner.GetGridObjectInstanceName();
            }
            return null;
        }
        /// <summary>
        /// Adds a single DayPatternName row. The delegates read the name and the error text each
        /// time they are called, not once when the row is built.
        /// </summary>
        TreeItemList IGridObject.GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition definition)
        {
            items.Add(new TreeItem(nameof(DayPatternName), string.Empty, DayPatternName, null, Dorvetec.PropertyGridFeel.none, nameof(DayPatternName), null,
                new DelegatedProperty<string>(GetDayPatternNameValue, null, null, null, GetDayPatternError, null, null, null, null)));
            return items;
        }

        /// <summary>
        /// Reference comparison against the definition captured by the day pattern reference.
        /// </summary>
        public bool IsOwnedBy(Bindings.ObjectDefinition definition)
        {
            return definition == dayPatternReference.GetDefinition();
        }

        /// <summary>
        /// Steps run in this order: notify listeners, request a Validation pass on the definition,
        /// then, only when validate is true, sync the error mark. Only the DayPatternName setter
        /// passes true.
        /// </summary>
        private void OnPropertyChanged(string propertyName, bool validate = false)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            if (dayPatternReference.GetDefinition() != null)
            {
                dayPatternReference.GetDefinition().ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Validation);
            }

            if (validate && dayPatternReference.GetDefinition() != null)
            {
                // Text that is null, empty or only whitespace counts as no error, so the mark is
                // cleared.
                if (string.IsNullOrWhiteSpace(((IDataErrorInfo)this)[propertyName]))
                {
                    dayPatternReference.GetDefinition().ClearPropertyError(this, propertyName);
                }
                else
                {
                    dayPatternReference.GetDefinition().SetPropertyError(this, propertyName);
                }
            }
        }

        #region INotifyPropertyChanged Member(s)

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region IDataErrorInfo Implementation

        [Browsable(false)]
        public string Error
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The column name is matched ignoring case, and only DayPatternName can report an error;
        /// every other column, and Error, yields null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (StringExtensions.IsSameIgnoreCase(columnName, nameof(DayPatternName)))
                {
                    return dayPatternReference.GetErrorText();
                }
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Writes the date part only. DayPattern and Description are left out when empty, so a
        /// reader may find them missing.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("DayException");

            XmlFormatter.WriteDateTimeAttribute(writer, "Date", Date.Date);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "DayPattern", DayPatternName);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Description", Description);

            writer.WriteEndElement();
        }
        internal void ReadXml(XmlReader reader, XmlReadContext context)
        {
            // Values are assigned through the public setters, so loading raises PropertyChanged
            // and validates DayPatternName just like an edit in the grid.
            XmlFormatter.ReadSimpleElement(reader, "DayException", (element) =>
            {
                XmlFormatter.ReadBoolAttribute(reader, "Date", value => Date = value.Date);
                XmlFormatter.ReadBoolAttribute(reader, "DayPattern", value => DayPatternName = value);
                XmlFormatter.ReadBoolAttribute(reader, "Description", value => Description = value);
            }, null);
        }

        /// <summary>
        /// Returns null when the reader is not positioned on a DayException element, so callers
        /// must check. A new instance starts with today's date from the constructor before ReadXml
        /// runs.
        /// </summary>
        internal static WorkDayException ReadFrom(XmlReader reader, XmlReadContext context, Storage.ObjectDefinition definition, IGridObject gridOwner)
        {

            if (reader.Name == "DayException")
            {
                WorkDayException exceptionToReturn = new WorkDayException(definition, gridOwner);
                exceptionToReturn.ReadXml(reader, context);

                return exceptionToReturn;
            }

            return null;
        }
        #endregion

        #region Explicit Implementation
        IDayPattern IWorkDayException.DayPattern
        {
            get
            {
                return DayPattern;
            }
            set
            {
                // The as cast turns any pattern that is not a DayPattern2 into null.
                DayPattern = value as DayPattern2;
            }
        }
        /// <summary>
        /// Used as the value getter of the grid row built in GetGridPropertyItemList.
        /// </summary>
        private string GetDayPatternNameValue()
        {
            return DayPatternName;
        }
        private string GetDayPatternError()
        {
            return dayPatternReference.GetErrorText();
        }
        #endregion
    }
}
