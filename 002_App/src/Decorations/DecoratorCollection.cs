/*
 * Holds an ordered list of path decorators and reports changes through events. Adding goes through
 * AddDecorator, which also subscribes to each decorator's extrusion and repeat-part lists, so an
 * edit inside a decorator raises the same Changed event as an edit to the list itself. Remove
 * returns an IndexedItemRef holding the decorator and its former index, and Restore uses that to
 * put it back in place. Save writes every decorator as a reference inside one PathDecorators
 * element, and Load sends each reference it reads back through AddDecorator.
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
    /// List of path decorators.
    /// </summary>
    internal sealed class DecoratorCollection : IObservableList<App.Tools.PathDecorator>, IDisposable
    {
        /// <summary>
        /// Tag written by Save and expected by Load, so both depend on this single value.
        /// </summary>
        private const string ElementName = "PathDecorators";

        private readonly ServiceContainer services;
        private List<App.Tools.PathDecorator> decorators = new List<App.Tools.PathDecorator>();
        /// <summary>
        /// One handler instance is shared by all decorators, so list changes from any of them
        /// arrive in OnListChanged and become a Changed event.
        /// </summary>
        private System.ComponentModel.ListChangedEventHandler listChangedHandler;
        private EventHandler changed;

        public DecoratorCollection(ServiceContainer services)
        {
            this.services = services;
            listChangedHandler = new System.ComponentModel.ListChangedEventHandler(this.OnListChanged);
        }

        private void OnListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            OnChanged();
        }

        /// <summary>
        /// The accessors update the delegate field without a lock. Each pass combines the handler
        /// with the value last read, and CompareExchange stores the result only if the field still
        /// holds that value. If another thread changed the field in between, the loop retries with
        /// the newer delegate. Inserted and Removed follow the same pattern.
        /// </summary>
        public event EventHandler Changed
        {
            add
            {
                EventHandler current = changed;
                EventHandler previous;

                do
                {
                    previous = current;
                    EventHandler updated = (EventHandler)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref changed, updated, previous);
                } while (current != previous);
            }
            remove
            {
                EventHandler current = changed;
                EventHandler previous;

                do
                {
                    previous = current;
                    EventHandler updated = (EventHandler)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref changed, updated, previous);
                } while (current != previous);
            }
        }

        private void OnChanged()
        {
            // Raised with EventArgs.Empty, and nothing happens when no handler is attached.
            if( changed != null )
                changed(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Creates and adds a new instance of PathDecorator. The name of the decorator is unique.
        /// </summary>
        /// <returns>New decorator</returns>
        public App.Tools.PathDecorator CreateDecorator()
        {
            // Numbering starts at Count + 1 and counts up past names in use. With PathDecorator1
            // and PathDecorator3 present, i starts at 3, finds it taken and settles on
            // PathDecorator4.
            int i = decorators.Count + 1;
            App.Tools.PathDecorator decorator = new App.Tools.PathDecorator(services);

            while (decorators.Find(item => item.Name == "PathDecorator" + i) != null)
                ++i;

            decorator.Name = "PathDecorator" + i;
            AddDecorator(decorator);
            return decorator;
        }

        /// <summary>
        /// No UniqueID check is made here. The decorator is appended to the end and its two inner
        /// lists are hooked to the shared handler.
        /// </summary>
        public void AddDecorator(App.Tools.PathDecorator decorator)
        {
            decorators.Add(decorator);
            decorator.GetExtrusions().ListChanged += listChangedHandler;
            decorator.GetRepeatParts().ListChanged += listChangedHandler;
            OnChanged();

            // Changed fires before Inserted. Inserted reports index -1 for an appended decorator,
            // while Restore reports the real position.
            if (inserted != null)
                inserted(this, new IndexValueEventArgs<App.Tools.PathDecorator>(-1, decorator));
        }

        public IEnumerable<App.Tools.PathDecorator> AllDecorators()
        {
            return decorators;
        }

        /// <summary>
        /// Matches by UniqueID rather than by reference, so a different object with the same id
        /// finds the stored decorator. Returns null when none match.
        /// </summary>
        public App.Tools.PathDecorator FindExisting(App.Tools.PathDecorator decorator)
        {
            return decorators.Find(item => item.UniqueID == decorator.UniqueID);
        }

        private EventHandler<IndexValueEventArgs<App.Tools.PathDecorator>> inserted;
        // Summary:
        //     Occurs when an item gets inserted in the list.
        public event EventHandler<IndexValueEventArgs<App.Tools.PathDecorator>> Inserted
        {
            add
            {
                EventHandler<IndexValueEventArgs<App.Tools.PathDecorator>> current = inserted;
                EventHandler<IndexValueEventArgs<App.Tools.PathDecorator>> previous;

                do
                {
                    previous = current;
                    EventHandler<IndexValueEventArgs<App.Tools.PathDecorator>> updated = (EventHandler<IndexValueEventArgs<App.Tools.PathDecorator>>)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref inserted, updated, previous);
                } while (current != previous);
            }
            remove
            {
                EventHandler<IndexValueEventArgs<App.Tools.PathDecorator>> current = inserted;
                EventHandler<IndexValueEventArgs<App.Tools.PathDecorator>> previous;

                do
                {
                    previous = current;
                    EventHandler<IndexValueEventArgs<App.Tools.PathDecorator>> updated = (EventHandler<IndexValueEventArgs<App.Tools.PathDecorator>>)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref inserted, updated, previous);
                } while (current != previous);
            }
        }

        private EventHandler<SingleValueEventArgs<App.Tools.PathDecorator>> removed;
        // Summary:
        //     Occurs when an item was removed from the list. Note that the item no longer exists
        //     in the list and GetAt(int) can no longer be called on it.
        public event EventHandler<SingleValueEventArgs<App.Tools.PathDecorator>> Removed
        {
            add
            {
                EventHandler<SingleValueEventArgs<App.Tools.PathDecorator>> current = removed;
                EventHandler<SingleValueEventArgs<App.Tools.PathDecorator>> previous;

                do
                {
                    previous = current;
                    EventHandler<SingleValueEventArgs<App.Tools.PathDecorator>> updated = (EventHandler<SingleValueEventArgs<App.Tools.PathDecorator>>)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref removed, updated, previous);
                } while (current != previous);
            }
            remove
            {
                EventHandler<SingleValueEventArgs<App.Tools.PathDecorator>> current = removed;
                EventHandler<SingleValueEventArgs<App.Tools.PathDecorator>> previous;

                do
                {
                    previous = current;
                    EventHandler<SingleValueEventArgs<App.Tools.PathDecorator>> updated = (EventHandler<SingleValueEventArgs<App.Tools.PathDecorator>>)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref removed, updated, previous);
                } while (current != previous);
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
        public App.Tools.PathDecorator GetAt(int index)
        {
            // An index outside 0 to Number - 1 makes List throw ArgumentOutOfRangeException.
            return decorators[index];
        }

        public void Move(App.Tools.PathDecorator decorator, int index)
        {
            // Reordering is rejected with NotSupportedException, so positions change only through
            // adding, Remove and Restore.
            throw new NotSupportedException();
        }

        public event EventHandler<ValueIndexEventArgs<App.Tools.PathDecorator>> Moved
        {
            add
            {

            }
            remove
            {

            }
        }

        // Summary:
        //     Number of items in the list.
        public int Number
        {
            get
            {
                return decorators.Count;
            }
        }

        public IndexedItemRef<App.Tools.PathDecorator> Remove(App.Tools.PathDecorator decorator)
        {
            // The index is read before removal so that the returned reference can later reinsert
            // the decorator at the same position.
            int num = decorators.IndexOf(decorator);

            // A decorator not in the list throws InvalidOperationException, and no event is
            // raised.
            if (!decorators.Remove(decorator))
                throw new InvalidOperationException(); ;


            // Changed is raised before Removed.
            OnChanged();

            if (removed != null)
                removed(this, new SingleValueEventArgs<App.Tools.PathDecorator>(decorator));

            return new IndexedItemRef<App.Tools.PathDecorator>(this, decorator, num);
        }

        public void Restore(IndexedItemRef<App.Tools.PathDecorator> itemRef)
        {
            // Only references whose owner is this collection are accepted. A reference from
            // another collection throws ArgumentException.
            if (itemRef.GetOwner() != this)
                throw new ArgumentException();

            if (decorators.Contains(itemRef.GetItem()))
                throw new InvalidOperationException();

            // List.Insert throws ArgumentOutOfRangeException if the saved index exceeds the
            // current count. For example, if the decorator at index 2 of three is removed and then
            // another one is removed, Count is 1, so restoring to index 2 fails.
            decorators.Insert(itemRef.GetIndex(), itemRef.GetItem());
            OnChanged();

            // Unlike AddDecorator, Inserted here reports the actual index the decorator went back
            // to.
            if (inserted != null)
                inserted(this, new IndexValueEventArgs<App.Tools.PathDecorator>(itemRef.GetIndex(), itemRef.GetItem()));
        }

        public void Dispose()
        {
            // Disposes each decorator in list order, while the list itself keeps its entries.
            decorators.ForEach(item => item.Dispose());
        }

        internal void Save(XmlWriter writer, SymbolExportWriter context)
        {
            // An empty collection writes no element at all.
            if (decorators != null && decorators.Count > 0)
            {
                writer.WriteStartElement(ElementName);
                decorators.ForEach(item => item.WriteReference(writer, context));
                writer.WriteEndElement();
            }
        }

        internal bool Load(XmlReader reader, XmlReadContext context)
        {
            // Each reference read is passed to AddDecorator, so loaded decorators get the list
            // hooks and raise Changed and Inserted like new ones. The return value is whatever
            // ReadSimpleElement reports.
            return XmlFormatter.ReadSimpleElement(reader, ElementName, null, itemReader => App.Tools.PathDecorator.ReadReference(itemReader, context, item => AddDecorator(item)));
        }
    }
}
