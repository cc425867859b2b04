using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Calendars;
using ComponentExtensions;
using PropertyGrid2;
using Storage;
using Xml;
using Buffers;

namespace Schedules
{
    /*
       * Provides the list of day patterns of an object definition
       * and the methods for their XML load and save operations
       */
    class DayPatternList : BindingList<DayPattern2>
    {
        #region Fields
        /// <summary>
        /// Definition every pattern added through this list is built for, and the one whose
        /// patterns are the only ones written out.
        /// </summary>
        readonly ObjectDefinition owner;
        #endregion

        #region Methods
        /// <summary>
        /// Patterns are grid objects themselves, so the grid parent is not kept.
        /// </summary>
        internal DayPatternList(ObjectDefinition definition, IGridObject gridParent)
        {
            owner = definition;
            AllowEdit = true;
            AllowNew = true;
            AllowRemove = true;
        }

        /// <summary>
        /// The first pattern whose name matches without regard to case, or null.
        /// </summary>
        internal DayPattern2 Find(string name)
        {
            foreach (DayPattern2 pattern in this)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(pattern.Name, name))
                {
                    return pattern;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the pattern that has exactly the given work periods, adding a new one holding
        /// copies of them when none has.
        /// </summary>
        internal DayPattern2 GetOrCreate(IEnumerable<WorkPeriod> periods)
        {
            List<WorkPeriod> wanted = periods.ToList();
            DayPattern2 existing = this.FirstOrDefault(pattern => pattern.HasSamePeriods(wanted));
            if (existing != null)
            {
                return existing;
            }

            DayPattern2 created = new DayPattern2(owner);
            foreach (WorkPeriod period in wanted)
            {
                WorkPeriod copy = new WorkPeriod(owner, created, period.StartOffset, period.EndOffset);
                period.CopyTo(copy);
                created.WorkPeriods.Add(copy);
            }
            Add(created);
            return created;
        }

        /// <summary>
        /// New rows from a grid are created for the owning definition and go through Add, so
        /// InsertItem also notifies the owner.
        /// </summary>
        protected override object AddNewCore()
        {
            DayPattern2 pattern = new DayPattern2(owner);
            Add(pattern);
            return pattern;
        }

        /// <summary>
        /// The base insert runs first so the item is already at index when the owner is told about
        /// it.
        /// </summary>
        protected override void InsertItem(int index, DayPattern2 item)
        {
            base.InsertItem(index, item);
            owner.InsertScheduleAt(item, index);
        }

        /// <summary>
        /// The row-changed notification is raised while the item is still in the list, so listeners
        /// can still read it at its index.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            DayPattern2 item = this[index];

            OnListChanged(new RowChangedArgs(item, index));

            base.RemoveItem(index);
            owner.NotifyScheduleRemoved(item);
        }

        protected override void ClearItems()
        {
            var items = Items.ToArray();

            base.ClearItems();

            foreach (DayPattern2 pattern in items)
            {
                owner.NotifyScheduleRemoved(pattern);
            }
        }

        public void ReplaceAt(int index, DayPattern2 pattern)
        {
            DayPattern2 current = this[index];

            // Replacing an item with itself does nothing and raises no owner notification.
            if (current != pattern)
            {
                SetItem(index, pattern);
                owner.ReplaceDayPattern(index, current, pattern);
            }
        }

        internal void WriteXml(XmlWriter writer)
        {
            // An empty list writes no DayPatterns element at all.
            if (Count == 0)
            {
                return;
            }

            writer.WriteStartElement("DayPatterns");

            foreach (DayPattern2 pattern in this)
            {
                // Only patterns owned by this definition are written.
                if (pattern.IsOwnedBy(owner))
                {
                    pattern.WriteXml(writer);
                }
            }

            writer.WriteEndElement();
        }

        internal bool ReadXml(XmlReader reader, XmlReadContext context, ObjectDefinition definition)
        {
            return XmlFormatter.ReadSimpleElement(reader, "DayPatterns", null, (element) =>
            {
                // A null result skips adding and tells the reader the element was not handled.
                DayPattern2 pattern = DayPattern2.ReadPattern(element, context, definition);
                if (pattern != null)
                {
                    Add(pattern);
                    return true;
                }
                return false;
            });
        }
        #endregion
    }
}
