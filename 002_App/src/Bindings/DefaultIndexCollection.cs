/*
 * Holds the ordered default index values of one StateReferenceProperty and exposes them both as an
 * editable grid collection and as the state property's index list. Grid edits through AddNew,
 * Insert, Remove and Swap change the list and then raise row events that views can follow. Because
 * each item's Dimension comes from its position, these edits renumber the items that follow. Name
 * and deletion notices are forwarded from the owner. XML save and load write the items inside a
 * DefaultIndices element and rebuild them from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using GalteZa;
using PropertyGrid;
using Definitions;
using Properties2;
using Localization;
using PropertyGrid2;
using Xml;
using Bindings;
namespace Bindings
{
    internal class DefaultIndexCollection : List<DefaultIndex>, IGridObjectCollection, IStatePropertyDefaultIndices
    {

        /// <summary>
        /// The state reference property these values belong to. It may be null, in which case
        /// Deleted subscriptions are ignored and the name format gets no owner name.
        /// </summary>
        private readonly StateReferenceProperty owner;

        private EventHandler collectionNameChanged;
        private EventHandler deleted;
        private EventHandler<RowInsertedEventArgs> rowInserted;
        private EventHandler<RowRemovedEventArgs> rowRemoved;
        private EventHandler<RowsSwappedEventArgs> rowsSwapped;

        // Schema Element constants: 
        private const string ElementName = "DefaultIndices";
        public DefaultIndexCollection(StateReferenceProperty y)
        {
            owner = y;
        }
        private StateReferenceProperty Owner
        {
            get
            {
                return owner;
            }
        }

        //Properties
        IGridObject IGridObjectCollection.this[Int32 y]
        {
            get { return this[y]; }
        }
        IStatePropertyDefaultIndex IDorvetecCollection<IStatePropertyDefaultIndex>.this[Int32 y]
        {
            get { return this[y]; }
        }

        public string CollectionNameFormat
        {
            get
            {
                // Formats the localized collection name with the owner's name, then appends a
                // literal " {0}" placeholder for a later string.Format call. A null owner passes a
                // null argument, which string.Format renders as empty.
                return string.Format(ResourceStrings.DefaultIndexValuesCollectionName(), this.Owner?.Name) + " {0}";
            }
        }
        //Events
        public event EventHandler CollectionNameChanged
        {
            add
            {
                // Each added handler also subscribes OnOwnerPropertyChanged to the owner once
                // more, and each removal unsubscribes one copy, so the two counts stay paired.
                if (Owner != null)
                {
                    Owner.PropertyChanged += this.OnOwnerPropertyChanged;
                }
                collectionNameChanged += value;
            }
            remove
            {
                if (Owner != null)
                {
                    Owner.PropertyChanged -= this.OnOwnerPropertyChanged;
                }
                collectionNameChanged -= value;
            }
        }
        /// <summary>
        /// Only a change to the owner's Name property becomes a CollectionNameChanged notice,
        /// because the collection name is built from that name.
        /// </summary>
        private void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs y)
        {
            if (y.PropertyName == "Name" && collectionNameChanged != null)
            {
                collectionNameChanged(this, EventArgs.Empty);
            }
        }

        public bool CanAdd
        {
            get { return true; }
        }

        public bool CanRemove
        {
            get { return true; }
        }
        /// <summary>
        /// Appends a fresh item bound to this collection and reports it at index Count - 1; for
        /// example, the index is 2 when the list held two items before.
        /// </summary>
        public IGridObject AddNew()
        {
            DefaultIndex aa = new DefaultIndex(this);

            base.Add(aa);

            if (rowInserted != null)
            {
                rowInserted(this, new RowInsertedEventArgs(aa, base.Count - 1));
            }

            return aa;
        }
        public IStatePropertyDefaultIndex Create()
        {
            // New items come from AddNew instead.
            throw new NotSupportedException();
        }


        /// <summary>
        /// There is nothing to commit here, because item values are written straight through their
        /// delegated setters.
        /// </summary>
        public void FinishEdits()
        {
        }

        public object Insert(Int32 y, IGridObject z, Object aa)
        {
            // Inserting at y shifts the Dimension of every later item up by one; RowInserted then
            // reports the same index y.
            base.Insert(y, z as DefaultIndex);

            if (rowInserted != null)
            {
                rowInserted(this, new RowInsertedEventArgs(z, y));
            }

            return null;
        }
        public object Remove(IGridObject y, Object z)
        {
            base.Remove(y as DefaultIndex);

            if (rowRemoved != null)
            {
                rowRemoved(this, new RowRemovedEventArgs(y));
            }

            return null;
        }
        /// <summary>
        /// This is a plain list removal for the state property interface; unlike the grid Remove,
        /// it raises no RowRemoved event.
        /// </summary>
        bool IMutableDorvetecCollection<IStatePropertyDefaultIndex>.Remove(IStatePropertyDefaultIndex y)
        {
            return base.Remove(y as DefaultIndex);
        }
        /// <summary>
        /// Exchanges two positions: Swap(0, 2) on [A, B, C] gives [C, B, A], so A's Dimension
        /// becomes 3 and C's becomes 1. RowsSwapped carries both indices.
        /// </summary>
        public void Swap(Int32 y, Int32 z)
        {
            DefaultIndex aa = base[y];
            base[y] = base[z];
            base[z] = aa;

            if (this.rowsSwapped != null)
            {
                rowsSwapped(this, new RowsSwappedEventArgs(y, z));
            }
        }

        //Properties
        public Object KeyObject
        {
            get { return this; }
        }
        public event EventHandler Deleted
        {
            add
            {
                // Handlers are stored only when there is an owner, and each add registers
                // OnOwnerDeleted with that owner. Removal passes a new delegate for the same
                // method, which still matches because delegates compare by target and method.
                if (Owner != null)
                {
                    Owner.AddRemovedHandler(new EventHandler(this.OnOwnerDeleted));
                    deleted += value;
                }
            }
            remove
            {
                if (Owner != null)
                {
                    Owner.RemoveRemovedHandler(new EventHandler(this.OnOwnerDeleted));
                    deleted -= value;
                }
            }
        }
        /// <summary>
        /// Re-raises the owner's removal as this collection's Deleted event, with the collection as
        /// sender.
        /// </summary>
        private void OnOwnerDeleted(Object y, EventArgs z)
        {
            if (deleted != null)
            {
                deleted(this, EventArgs.Empty);
            }
        }

        public event EventHandler<RowInsertedEventArgs> RowInserted
        {
            add { rowInserted += value; }
            remove { rowInserted -= value; }
        }
        public event EventHandler<RowRemovedEventArgs> RowRemoved
        {
            add { rowRemoved += value; }
            remove { rowRemoved -= value; }
        }
        public event EventHandler<RowsSwappedEventArgs> RowsSwapped
        {
            add { rowsSwapped += value; }
            remove { rowsSwapped -= value; }
        }

        IEnumerator<IGridObject> IEnumerable<IGridObject>.GetEnumerator()
        {
            // The list's own enumerator yields DefaultIndex items, which satisfy both element
            // interfaces.
            return GetEnumerator();
        }
        IEnumerator<IStatePropertyDefaultIndex> IEnumerable<IStatePropertyDefaultIndex>.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region Save/load

        public void WriteXml(XmlWriter y, ItemsDocumentWriter z)
        {
            // An empty list writes nothing, so no DefaultIndices element appears; otherwise each
            // item receives its zero-based position as its Index.
            if (base.Count > 0)
            {
                y.WriteStartElement(DefaultIndexCollection.ElementName);

                int aa = 0;
                foreach (DefaultIndex ab in this)
                {
                    ab.WriteXml(y, z, aa);
                    aa++;
                }

                y.WriteEndElement();
            }
        }
        public Boolean ReadXml(XmlReader y, XmlReadContext z)
        {
            // The body handler reads each child through ReadItem, which appends to whatever the
            // list already holds. Positions and Dimensions therefore follow document order.
            Boolean readsAreAllSuccessful = XmlFormatter.ReadSimpleElement(y, "DefaultIndices", null, new XmlFormatter.ReadBodyHandler(entry => ReadItem(entry, z)));
            return readsAreAllSuccessful;
        }
        private Boolean ReadItem(XmlReader y, XmlReadContext z)
        {
            // The item is added and true returned only when the child was a DefaultIndex element.
            DefaultIndex temp = DefaultIndex.ReadFrom(y, z, this);
            if (temp != null)
            {
                this.Add(temp);
                return true;
            }
            else
                return false;
        }
        #endregion

        void IMutableDorvetecCollection<IStatePropertyDefaultIndex>.RemoveRange(Int32 y, Int32 z)
        {
            // Forwards to List.RemoveRange with start y and count z, without raising any row
            // events.
            RemoveRange(y, z);
        }
        
        }  // End of DefaultIndexCollection class
} // End of namespace
