/*
 * Keeps a bindable list of work period exceptions that tells its object definition about each item
 * added or removed, and tells the optional work schedule after every list change. New items from
 * AddNewCore share the list's definition and schedule. Inserts, removals and clears notify the
 * definition only after the base list has changed. The items are written to and read from an
 * "Exceptions" XML element, and are also exposed through the GalteZa collection interfaces, whose
 * create and remove calls go through the same overrides so the notifications still fire.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using GalteZa;

namespace Schedules
{
    internal class WorkPeriodExceptionList : BindingList<Calendars.WorkPeriodException>, GalteZa.IWorkPeriodExceptions, ITypedList
    {
        // Field members
        private readonly Storage.ObjectDefinition definition;
        private readonly Experimentation.WorkSchedule schedule;


        // Functions, constructors, and destructors
        internal WorkPeriodExceptionList(Storage.ObjectDefinition definition, Experimentation.WorkSchedule schedule)
        {
            // Every insert and removal calls into definition, so it must be non-null before any
            // item is added.
            this.definition = definition;
            // May be null, as the public constructor passes; then changes reach only ordinary
            // ListChanged listeners.
            this.schedule = schedule;
            this.AllowEdit = true;
            this.AllowNew = true;
            this.AllowRemove = true;
        }

        public WorkPeriodExceptionList(Storage.ObjectDefinition definition)
            : this(definition, null)
        {
        }


        protected override object AddNewCore()
        {
            // The new exception gets the list's definition and schedule. Adding it through Add
            // routes through InsertItem, so the definition is notified.
            var exception = new Calendars.WorkPeriodException(definition, schedule, false, true);
            this.Add(exception);
            return exception;
        }

        protected override void InsertItem(int index, Calendars.WorkPeriodException item)
        {
            // The base insert runs first, so the item is already in the list when the definition
            // hears of it.
            base.InsertItem(index, item);
            definition.OnWorkPeriodExceptionAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            // The item is captured before removal because afterwards the index no longer refers to
            // it.
            var item = base[index];
            base.RemoveItem(index);
            definition.OnWorkPeriodExceptionRemoved(item);
        }

        protected override void ClearItems()
        {
            // A copy is taken because base.ClearItems empties Items. Each former item is then
            // reported as removed, one at a time. An empty list reports nothing.
            Calendars.WorkPeriodException[] items = Items.ToArray();
            base.ClearItems();
            foreach (var item in items)
            {
                definition.OnWorkPeriodExceptionRemoved(item);
            }
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            // The schedule is told after each ListChanged event the base raises, including the
            // Reset that follows a clear.
            base.OnListChanged(e);
            if (schedule != null)
            {
                schedule.OnWorkPeriodExceptionsChanged(this);
            }
        }


        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // listAccessors is ignored, so bound columns always come from WorkPeriodException's
            // own properties.
            return TypeDescriptor.GetProperties(typeof(Calendars.WorkPeriodException));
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
            // An empty list writes no Exceptions element at all, rather than an empty one.
            if (Count == 0)
            {
                return;
            }

            writer.WriteStartElement("Exceptions");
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
            return Xml.XmlFormatter.ReadSimpleElement(reader, "Exceptions", null, elementReader =>
            {
                // Each exception read is appended with Add, so it raises the same notifications as
                // a user addition.
                var exception = Calendars.WorkPeriodException.ReadXml(reader, context, definition, gridObject);
                if (exception != null)
                {
                    Add(exception);
                    return true;
                }
                return false;
            });
        }

        #region Implementation of IDorvetecCollection<IWorkPeriodException>

        IWorkPeriodException GalteZa.IDorvetecCollection<GalteZa.IWorkPeriodException>.this[int index]
        {
            get
            {
                return this[index];
            }
        }

        System.Collections.Generic.IEnumerator<IWorkPeriodException> System.Collections.Generic.IEnumerable<GalteZa.IWorkPeriodException>.GetEnumerator()
        {
            // Returns the underlying Items enumerator directly. Covariance of IEnumerator<T> lets
            // it serve as an enumerator of the interface type.
            return Items.GetEnumerator();
        }

        #endregion Implementation of IDorvetecCollection<IWorkPeriodException>

        #region Implementation of IMutableDorvetecCollection<IWorkPeriodException>

        public IWorkPeriodException Create()
        {
            // AddNew goes through AddNewCore, so the returned exception is already in the list.
            return AddNew();
        }

        public bool Remove(IWorkPeriodException item)
        {
            if (item == null)
            {
                throw new ArgumentNullException();
            }
            var exception = item as Calendars.WorkPeriodException;
            if (exception == null)
            {
                // Only the concrete WorkPeriodException type can be held here, so any other
                // implementation of the interface is rejected.
                throw new InvalidOperationException();
            }
            return base.Remove(exception);
        }

        void GalteZa.IMutableDorvetecCollection<GalteZa.IWorkPeriodException>.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        void GalteZa.IMutableDorvetecCollection<GalteZa.IWorkPeriodException>.RemoveRange(int index, int count)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            // With Count 5 and index 3, a count of 2 passes, while a count of 3 throws.
            if (index + count > Count)
            {
                throw new ArgumentException("index and count do not denote a valid range within the collection");
            }
            for (var i = 0; i < count; i++)
            {
                // Removes at the same index each time because later items shift down. On
                // [a,b,c,d], index 1 and count 2 removes b, then c, with a notification for each.
                RemoveAt(index);
            }
        }

        #endregion Implementation of IMutableDorvetecCollection<IWorkPeriodException>
    }
}
