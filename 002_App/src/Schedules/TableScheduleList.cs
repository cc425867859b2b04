/*
 * Keeps the TableSchedules of one ObjectDefinition in a BindingList and mirrors each structural
 * change into that definition. Inserts call InsertShift, removals and clears call RemoveShift, and
 * ReplaceAt calls ReplaceShift. AddNew creates a schedule for the owner and adds it, so it takes
 * the same insert path as any other item. Saving writes a TableSchedules element holding only the
 * schedules owned by the owner. Loading adds each schedule parsed from that element.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;

using Storage;

using Experimentation;

using Xml;

using Buffers;

namespace Schedules
{
    /*
       * Provides the list of table schedules of an object definition
       * and the methods for their XML load and save operations
       */
    class TableScheduleList : BindingList<TableSchedule>
    {
        #region Fields
        readonly ObjectDefinition owner;
        #endregion

        #region Methods
        internal TableScheduleList(ObjectDefinition definition)
        {
            owner = definition;
            AllowEdit = true;
            AllowNew = true;
            AllowRemove = true;
        }

        internal TableSchedule Find(Predicate<TableSchedule> match)
        {
            foreach (TableSchedule schedule in this)
            {
                if (match(schedule))
                {
                    return schedule;
                }
            }
            return null;
        }

        protected override object AddNewCore()
        {
            // Add goes through InsertItem, so InsertShift runs here without a separate call.
            TableSchedule schedule = new(owner);
            Add(schedule);
            return schedule;
        }

        protected override void InsertItem(int index, TableSchedule item)
        {
            base.InsertItem(index, item);
            owner.InsertShift(item, index);
        }

        protected override void RemoveItem(int index)
        {
            TableSchedule item = this[index];

            // Raised before removal so listeners still see the item at its index.
            OnListChanged(new RowChangedArgs(item, index));

            base.RemoveItem(index);
            owner.RemoveShift(item);
        }

        protected override void ClearItems()
        {
            // A snapshot is needed because base.ClearItems empties Items before the owner is told.
            var items = Items.ToArray();

            base.ClearItems();

            foreach (TableSchedule schedule in items)
            {
                owner.RemoveShift(schedule);
            }
        }

        public void ReplaceAt(int index, TableSchedule schedule)
        {
            TableSchedule current = this[index];

            // Replacing an item with the same instance raises no events and makes no owner call.
            if (current != schedule)
            {
                SetItem(index, schedule);
                owner.ReplaceShift(index, current, schedule);
            }
        }

        internal void WriteXml(XmlWriter writer)
        {
            // An empty list writes no element at all. A list that is not empty but has no owned
            // schedules still writes an empty element.
            if (Count == 0)
            {
                return;
            }

            writer.WriteStartElement("TableSchedules");

            foreach (TableSchedule schedule in this)
            {
                if (schedule.IsOwnedBy(owner))
                {
                    schedule.WriteXml(writer);
                }
            }

            writer.WriteEndElement();
        }

        internal bool ReadXml(XmlReader reader, XmlReadContext context, ObjectDefinition definition)
        {
            return XmlFormatter.ReadSimpleElement(reader, "TableSchedules", null, (element) =>
            {
                // Add runs InsertItem, so every loaded schedule is also registered with the owner
                // through InsertShift. A null result adds nothing and returns false.
                TableSchedule schedule = TableSchedule.CreateFromXml(reader, context, definition, this);
                if (schedule != null)
                {
                    Add(schedule);
                    return true;
                }
                return false;
            });
        }
        #endregion
    }
}
