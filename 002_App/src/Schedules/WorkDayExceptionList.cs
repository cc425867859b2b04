using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using GalteZa;

namespace Schedules
{
    internal class WorkDayExceptionList : BindingList<Calendars.WorkDayException>, GalteZa.IWorkDayExceptions, ITypedList
    {
        // Field members
        private readonly Storage.ObjectDefinition definition;
        private readonly Experimentation.WorkSchedule schedule;


        // Functions, constructors, and destructors
        internal WorkDayExceptionList(Storage.ObjectDefinition definition, Experimentation.WorkSchedule schedule)
        {
            this.definition = definition;
            this.schedule = schedule;
            this.AllowEdit = true;
            this.AllowNew = true;
            this.AllowRemove = true;
        }

        public WorkDayExceptionList(Storage.ObjectDefinition definition)
            : this(definition, null)
        {
        }


        protected override object AddNewCore()
        {
            var exception = new Calendars.WorkDayException(definition, schedule);
            this.Add(exception);
            return exception;
        }

        protected override void InsertItem(int index, Calendars.WorkDayException item)
        {
            // Every add path, including AddNewCore, ReadExceptions and Create, comes through here,
            // so each new entry is registered with the definition.
            base.InsertItem(index, item);
            definition.OnWorkDayExceptionAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            // Capture the item before removal, since the index no longer refers to it afterwards;
            // the definition is told only after the list has dropped it.
            var item = base[index];
            base.RemoveItem(index);
            definition.OnWorkDayExceptionRemoved(item);
        }

        protected override void ClearItems()
        {
            // Snapshot the items first, because base.ClearItems empties Items and the definition
            // must still be told about each removed entry.
            Calendars.WorkDayException[] items = Items.ToArray();
            base.ClearItems();
            foreach (var item in items)
            {
                definition.OnWorkDayExceptionRemoved(item);
            }
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            base.OnListChanged(e);
            // The schedule is null when the public constructor is used; the list then notifies
            // only its own listeners.
            if (schedule != null)
            {
                schedule.OnWorkDayExceptionsChanged(this);
            }
        }


        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // Bound grids get their columns from the entry type's properties, whatever accessors
            // are passed.
            return TypeDescriptor.GetProperties(typeof(Calendars.WorkDayException));
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return "Monkey Wrench";
        }

        /// <summary>
        /// Write the contents of this class to the XML stream using the specified writer.
        /// </summary>
        /// <param name="writer">The XML writer to use.</param>
        internal void WriteExceptions(XmlWriter writer)
        {
            // An empty list writes no Exceptions element at all.
            if (Count == 0)
            {
                return;
            }

            writer.WriteStartElement("DayExceptions");
            foreach (var exception in this)
            {
                exception.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Fills in the list from the specified XML reader. Returns true if element read;
        /// false otherwise.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        /// <param name="context">The read context.</param>
        /// <param name="definition">The object definition.</param>
        /// <param name="gridObject">The grid object.</param>
        /// <returns>True if could read element; false otherwise.</returns>
        internal bool ReadExceptions(XmlReader reader, Xml.XmlReadContext context, Storage.ObjectDefinition definition, PropertyGrid2.IGridObject gridObject)
        {
            return Xml.XmlFormatter.ReadSimpleElement(reader, "DayExceptions", null, elementReader =>
            {
                var exception = Calendars.WorkDayException.ReadFrom(reader, context, definition, gridObject);
                // An entry that could not be read is skipped and reported as false.
                if (exception != null)
                {
                    Add(exception);
                    return true;
                }
                return false;
            });
        }

        #region Implementation of IDorvetecCollection<IWorkDayException>

        IWorkDayException GalteZa.IDorvetecCollection<GalteZa.IWorkDayException>.this[int index]
        {
            get
            {
                return this[index];
            }
        }

        System.Collections.Generic.IEnumerator<IWorkDayException> System.Collections.Generic.IEnumerable<GalteZa.IWorkDayException>.GetEnumerator()
        {
            // IEnumerator<T> is covariant, so the typed item enumerator serves as an
            // IWorkDayException enumerator.
            return Items.GetEnumerator();
        }

        #endregion Implementation of IDorvetecCollection<IWorkDayException>

        #region Implementation of IMutableDorvetecCollection<IWorkDayException>

        public IWorkDayException Create()
        {
            return AddNew();
        }

        public bool Remove(IWorkDayException item)
        {
            if (item == null)
            {
                throw new ArgumentNullException();
            }
            // Only this library's own exception type can be removed; other implementations are
            // rejected rather than reported as absent.
            var exception = item as Calendars.WorkDayException;
            if (exception == null)
            {
                throw new InvalidOperationException();
            }
            return base.Remove(exception);
        }

        void GalteZa.IMutableDorvetecCollection<GalteZa.IWorkDayException>.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        void GalteZa.IMutableDorvetecCollection<GalteZa.IWorkDayException>.RemoveRange(int index, int count)
        {
            // All arguments are checked before anything is removed, so invalid ones leave the list
            // unchanged.
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            if (index + count > Count)
            {
                throw new ArgumentException("index and count do not denote a valid range within the collection");
            }
            // Later items shift down after each removal, so the same index is removed count times;
            // index 2 with count 3 removes the items at 2, 3 and 4.
            for (var i = 0; i < count; i++)
            {
                RemoveAt(index);
            }
        }

        #endregion Implementation of IMutableDorvetecCollection<IWorkDayException>
    }
}
