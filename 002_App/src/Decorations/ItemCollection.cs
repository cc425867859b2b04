/*
 * Keeps a list of MaterialBase items in which TryAdd admits an item only if no stored item has the
 * same UniqueID. It announces additions and removals through Inserted and Removed, but has no
 * Changed event. TryAdd is the normal way in and silently refuses duplicates. Remove and Restore
 * form an undo pair through IndexedItemRef. The element name comes from the constructor, so one
 * class can store different lists under different XML tags, and Load feeds each reference read
 * through TryAdd, so a repeated id in the data is dropped.
 */
using Constraints;
using System;
using System.Collections.Generic;
using System.Xml;
using App.Tools;
using Xml;
using App.Geometry;
using System.Linq;

namespace Decorations
{
    /// <summary>
    /// List of items, each present at most once by its unique id.
    /// </summary>
    internal sealed class ItemCollection : IObservableList<MaterialBase>, IDisposable
    {
        private List<MaterialBase> items = new List<MaterialBase>();
        /// <summary>
        /// Tag used by both Save and Load, fixed at construction.
        /// </summary>
        private string elementName;

        public ItemCollection(string elementName)
        {
            this.elementName = elementName;
        }

        /// <summary>
        /// Returns true and raises Inserted with index -1 when the UniqueID is new. For an id
        /// already present it returns false, leaves the list untouched and raises nothing.
        /// </summary>
        public bool TryAdd(MaterialBase item)
        {
            bool flag = this.FindExisting(item) == null;

            if (flag)
            {
                items.Add(item);
                OnInserted(-1, item);
            }

            return flag;
        }

        public MaterialBase FindExisting(MaterialBase item)
        {
            // Compares UniqueID only, so a different object carrying a stored id counts as
            // existing. Returns null when none match.
            return items.Find(existing => existing.UniqueID == item.UniqueID);
        }
        public IEnumerable<MaterialBase> AllItems()
        {
            return items;
        }

        /// <summary>
        /// Same lookup as FindExisting, but from a bare id.
        /// </summary>
        public MaterialBase FindById(Guid id)
        {
            return items.Find(item => item.UniqueID == id);
        }

        private EventHandler<IndexValueEventArgs<MaterialBase>> inserted;
        // Summary:
        //     Occurs when an item gets inserted in the list.
        public event EventHandler<IndexValueEventArgs<MaterialBase>> Inserted
        {
            // Lock-free subscription: the combined delegate is stored with CompareExchange only if
            // the field still holds the value read, and otherwise the loop retries with the newer
            // value. Removed uses the same loop.
            add
            {
                EventHandler<IndexValueEventArgs<MaterialBase>> comparand = inserted;

                EventHandler<IndexValueEventArgs<MaterialBase>> comparison;

                do
                {
                    comparison = comparand;
                    EventHandler<IndexValueEventArgs<MaterialBase>> value2 = (EventHandler<IndexValueEventArgs<MaterialBase>>)Delegate.Combine(comparison, value);
                    comparand = System.Threading.Interlocked.CompareExchange(
                      ref inserted,
                      value2,
                      comparison);
                }
                while (comparand != comparison);
            }
            remove
            {
                EventHandler<IndexValueEventArgs<MaterialBase>> comparand = inserted;

                EventHandler<IndexValueEventArgs<MaterialBase>> comparison;

                do
                {
                    comparison = comparand;
                    EventHandler<IndexValueEventArgs<MaterialBase>> value2 = (EventHandler<IndexValueEventArgs<MaterialBase>>)Delegate.Remove(comparison, value);
                    comparand = System.Threading.Interlocked.CompareExchange(
                      ref inserted,
                      value2,
                      comparison);
                }
                while (comparand != comparison);
            }
        }
        private void OnInserted(int index, MaterialBase item)
        {
            // Does nothing when no handler is attached.
            if (inserted != null)
                inserted(this, new IndexValueEventArgs<MaterialBase>(index, item));
        }

        private EventHandler<SingleValueEventArgs<MaterialBase>> removed;
        // Summary:
        //     Occurs when an item was removed from the list. Note that the item no longer exists
        //     in the list and GetAt(int) can no longer be called on it.
        public event EventHandler<SingleValueEventArgs<MaterialBase>> Removed
        {
            add
            {
                EventHandler<SingleValueEventArgs<MaterialBase>> comparand = removed;

                EventHandler<SingleValueEventArgs<MaterialBase>> comparison;

                do
                {
                    comparison = comparand;
                    EventHandler<SingleValueEventArgs<MaterialBase>> value2 = (EventHandler<SingleValueEventArgs<MaterialBase>>)Delegate.Combine(comparison, value);
                    comparand = System.Threading.Interlocked.CompareExchange(
                      ref removed,
                      value2,
                      comparison);
                }
                while (comparand != comparison);
            }
            remove
            {
                EventHandler<SingleValueEventArgs<MaterialBase>> comparand = removed;

                EventHandler<SingleValueEventArgs<MaterialBase>> comparison;

                do
                {
                    comparison = comparand;
                    EventHandler<SingleValueEventArgs<MaterialBase>> value2 = (EventHandler<SingleValueEventArgs<MaterialBase>>)Delegate.Remove(comparison, value);
                    comparand = System.Threading.Interlocked.CompareExchange(
                      ref removed,
                      value2,
                      comparison);
                }
                while (comparand != comparison);
            }
        }

        /// <summary>
        /// Raised only after the item has left the list, so handlers cannot reach it through GetAt.
        /// </summary>
        private void OnRemoved(MaterialBase item)
        {
            if (removed != null)
                removed(this, new SingleValueEventArgs<MaterialBase>(item));
        }

        // Summary:
        //     Number of items in the list.
        public int Number
        {
            get
            {
                return items.Count;
            }
        }

        // Summary:
        //     Gets the item at the given index.
        // Parameters:
        //   index:
        //     Zero-based index of item in the list.
        //
        // Returns:
        //     The item at given index.
        public MaterialBase GetAt(int index)
        {
            return items[index];
        }

        public void Move(MaterialBase item, int index)
        {
            // Reordering is rejected, so positions change only through TryAdd, Remove and Restore.
            throw new NotSupportedException();
        }

        public event EventHandler<ValueIndexEventArgs<MaterialBase>> Moved
        {
            add
            {

            }
            remove
            {

            }
        }

        public IndexedItemRef<MaterialBase> Remove(MaterialBase item)
        {
            // The index is read before removal so that Restore can put the item back at its former
            // position.
            int index = items.IndexOf(item);

            // An item not in the list throws InvalidOperationException before any event is raised.
            if (!items.Remove(item))
                throw new InvalidOperationException(); ;

            OnRemoved(item);
            return new IndexedItemRef<MaterialBase>(this, item, index);
        }

        public void Restore(IndexedItemRef<MaterialBase> itemRef)
        {
            // A reference created by another collection throws ArgumentException, and an item that
            // is already contained throws InvalidOperationException.
            if (itemRef.GetOwner() != this)
                throw new ArgumentException();

            if (items.Contains(itemRef.GetItem()))
                throw new InvalidOperationException();

            // The item goes back at its recorded index, and Inserted reports that index rather
            // than -1. An index larger than the current count throws ArgumentOutOfRangeException.
            items.Insert(itemRef.GetIndex(), itemRef.GetItem());
            OnInserted(itemRef.GetIndex(), itemRef.GetItem());
        }

        public void Dispose()
        {
            // Disposes each item in order, while the list keeps its entries.
            items.ForEach(item => item.Dispose());
        }

        internal void Save(XmlWriter writer, SymbolExportWriter context)
        {
            // An empty collection writes no element at all.
            if (items != null && items.Count > 0)
            {
                writer.WriteStartElement(elementName);
                items.ForEach(item => item.WriteReference(writer, context));
                writer.WriteEndElement();
            }
        }

        internal bool Load(XmlReader reader, XmlReadContext context)
        {
            // Each reference read goes through TryAdd, so duplicates by UniqueID are skipped
            // without error.
            return XmlFormatter.ReadSimpleElement(reader, elementName, null, itemReader => MaterialBase.ReadReference(itemReader, context, item => TryAdd(item)));
        }
    }
}
