/*
 * Keeps a definition's rate tables in a bindable list and passes each insert, removal and
 * replacement on to the owning definition. FindByName matches names exactly, while the string
 * indexer ignores case and rejects null or empty names. XML output covers only tables owned by
 * this definition. Reading hands each child to RateTable.ReadRateTable, which creates the table
 * through the owner's behavior helper before filling it.
 */
namespace Schedules
{
    using Buffers;
    using Calendars;
    using ComponentExtensions;
    using Expressions2;
    using GalteZa;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml;
    using Xml;

    internal class RateTableCollection : BindingList<RateTable>, IRateTables, INamedDorvetecCollection<IRateTable>, IDorvetecCollection<IRateTable>, IEnumerable<IRateTable>, IEnumerable
    {
        public RateTableCollection(Storage.ObjectDefinition owner)
        {
            this.owner = owner;
        }

        private Storage.ObjectDefinition GetOwner()
        {
            return this.owner;
        }

        /// <summary>
        /// Uses == on strings, so names that differ only in case do not match; the string indexer
        /// below ignores case.
        /// </summary>
        public RateTable FindByName(string name)
        {
            using (IEnumerator<RateTable> enumerator = base.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    RateTable current = (RateTable) enumerator.Current;
                    if (current.Name == name)
                    {
                        return current;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// New tables get this collection's owner, from which they take a unique default name.
        /// </summary>
        protected override object AddNewCore()
        {
            RateTable item = new RateTable(this.owner);
            this.Add(item);
            return item;
        }

        /// <summary>
        /// The item is already in the list before the owner is told, so the owner finds it at
        /// index.
        /// </summary>
        protected override void InsertItem(int index, RateTable item)
        {
            base.InsertItem(index, item);
            this.owner.InsertRateTable(item, index);
        }

        /// <summary>
        /// Listeners get a RowChangedArgs event while the row is still in the list; then it is
        /// removed, and the owner is told last.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            RateTable item = base[index];
            this.OnListChanged(new RowChangedArgs(item, index));
            base.RemoveItem(index);
            this.owner.RemoveRateTable(item);
        }

        /// <summary>
        /// Replacing a slot with the same object does nothing. Assigning base[index] goes through
        /// SetItem, not InsertItem, so the owner hears only ReplaceRateTable with the index, the
        /// old table and the new one.
        /// </summary>
        public void ReplaceAt(int index, RateTable table)
        {
            RateTable previous = base[index];
            if (!object.ReferenceEquals(previous, table))
            {
                base[index] = table;
                this.owner.ReplaceRateTable(index, previous, table);
            }
        }

        /// <summary>
        /// Writes nothing when the list is empty. Otherwise the RateTables element is written even
        /// if no table passes the ownership check, which leaves it empty.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (this.Count > 0)
            {
                writer.WriteStartElement(RateTablesElementName);
                using (IEnumerator<RateTable> enumerator = this.Items.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        RateTable current = enumerator.Current;
                        if (current.IsOwnedBy(this.owner))
                        {
                            current.WriteXml(writer);
                        }
                    }
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Each child element goes to ReadRateTable, and the body handler reports whether it was a
        /// RateTable element.
        /// </summary>
        public bool ReadRateTables(XmlReader reader, XmlReadContext context)
        {
            return XmlFormatter.ReadSimpleElement(reader, RateTablesElementName, null, new XmlFormatter.ReadBodyHandler(body => RateTable.ReadRateTable(reader, context, this.owner) != null));
        }

        /// <summary>
        /// Null and empty names throw instead of returning null. Other names match ignoring case;
        /// the first match wins, and null is returned if nothing matches.
        /// </summary>
        public IRateTable this[string y]
        {
            get
            {
                if (y == null)
                {
                    throw new ArgumentNullException("name");
                }
                if (y.Length == 0)
                {
                    throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
                }
                using (IEnumerator<RateTable> enumerator = this.Items.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        RateTable current = enumerator.Current;
                        if (StringExtensions.IsSameIgnoreCaseAlt(current.Name, y))
                        {
                            return current;
                        }
                    }
                }
                return null;
            }
        }

        IRateTable IDorvetecCollection<IRateTable>.this[int index]
        {
            get
            {
                return this.Items[index];
            }
        }

        /// <summary>
        /// Exposes the tables as IRateTable by wrapping the Items list.
        /// </summary>
        IEnumerator<IRateTable> IEnumerable<IRateTable>.GetEnumerator()
        {
            return new CastingEnumerator<RateTable, IRateTable>(this.Items);
        }

        private Storage.ObjectDefinition owner;
        private const string RateTablesElementName = "RateTables";
    }
}
