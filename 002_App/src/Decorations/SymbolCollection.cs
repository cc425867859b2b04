/*
 * Maintains the ordered list of Symbol objects, with one entry per UniqueID on adding, and
 * publishes Changed, Inserted, Removed, Moved and Placed events. AddSymbol is the path used by
 * both CreateSymbol and Load. On success it subscribes to the symbol's model, so any entity change
 * inside a symbol also raises Changed on the collection. Unlike the decorator and item lists, Move
 * is supported and reports the new position. Remove returns an IndexedItemRef that Restore uses to
 * reinsert the symbol where it was, raising Changed, Inserted and Placed again. Save writes
 * references under a Symbols element.
 */
using Constraints;
using App.Tools;
using Xml;
using App.Geometry;
using Experimentation;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace Decorations
{
    /// <summary>
    /// This class represents a managed collection of Symbol, and provides methods 
    /// to manipulate the collection. 
    /// </summary>
    internal sealed class SymbolCollection : IObservableList<Symbol>, IDisposable
    {
        /// <summary>
        /// Inserted handlers receive -1 for an appended symbol and the real position for a restored
        /// one.
        /// </summary>
        private EventHandler<IndexValueEventArgs<Symbol>> inserted;

        private EventHandler<ValueIndexEventArgs<Symbol>> moved;

        private const string ElementName = "Symbols";

        /// <summary>
        /// Carries the symbol and the placement value that AddSymbol was given, or Append when the
        /// symbol is restored.
        /// </summary>
        private EventHandler<SymbolCollection.SymbolPlacedArgs> placed;

        private EventHandler<SingleValueEventArgs<Symbol>> removed;

        /// <summary>
        /// Raised on every add, remove, move and restore, and whenever a contained symbol's model
        /// reports an entity change.
        /// </summary>
        private EventHandler changed;

        //
        // Summary:
        //     Number of items in the list.
        public int Number
        {
            get
            {
                // Reads the list count directly, so GetAt accepts indexes 0 to Number - 1.
                return symbols.Count;
            }
        }

        /// <summary>
        /// Order matters here because Move and Restore place symbols at explicit indexes.
        /// </summary>
        private List<Symbol> symbols = new List<Symbol>();

        private readonly ServiceContainer services;

        public SymbolCollection(ServiceContainer services)
        {
            this.services = services;
        }


        public event EventHandler Changed
        {
            // The accessors swap the delegate with CompareExchange and retry if another thread
            // changed the field between the read and the store, so no lock is needed. Every event
            // in the class uses this loop.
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
            // Nothing happens when no handler is attached.
            if (changed != null)
                changed(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Creates a new Symbol with a unique name, adds it to the collection and returns it.
        /// </summary>
        /// <returns>A new Symbol instance added to the symbol collection.</returns>
        public Symbol CreateSymbol()
        {
            // The symbol is created before its name is chosen, and the name is set before it
            // enters the list.
            Symbol ofSymbol = new Symbol(services);

            // Make sure that the name of the symbol is unique.
            int symbolIndex = symbols.Count + 1;
            // Counting starts at Count + 1 and moves past names in use. With Symbol1, Symbol2 and
            // Symbol4 present, symbolIndex starts at 4, finds it taken and the new symbol becomes
            // Symbol5.
            while (symbols.Find(delegate( Symbol item ) { return (item.Name == ("Symbol" + symbolIndex)); }) != null)
                ++symbolIndex;

            ofSymbol.Name = "Symbol" + symbolIndex;
            // Going through AddSymbol gives the new symbol the model hook and fires Changed,
            // Placed and Inserted, all with Append.
            AddSymbol(ofSymbol, SymbolCollection.SymbolPlacement.Append);

            return ofSymbol;
        }

        /// <summary>
        /// Returns a IEnumerable&lt;Symbol&gt; that can be used to enumerate the 
        /// collection.
        /// </summary>
        /// <returns>
        /// A IEnumerable&lt;Symbol&gt; that can be used to enumerate the collection.
        /// </returns>
        public IEnumerable<Symbol> AllSymbols()
        {
            return symbols;
        }


        /// <summary>
        /// Adds the given symbol to the collection unless a symbol with the same unique id is already in it.
        /// </summary>
        /// <param name="ofSourceSymbol">The symbol to add to the collection.</param>
        /// <param name="ofRequestedBy">Indicates how the symbol is placed.</param>
        /// <returns>The symbol if it has been added, null otherwise.</returns>
        public Symbol AddSymbol(Symbol ofSourceSymbol, SymbolCollection.SymbolPlacement ofRequestedBy)
        {
            // A symbol whose UniqueID is already stored is refused. Null is returned, and no event
            // or subscription happens.
            Symbol ofRequestedBy1 = FindExisting(ofSourceSymbol);

            if (ofRequestedBy1 == null)
            {
                // The symbol is appended to the end whatever placement was requested. Its model is
                // cast to ChangeTracker, so a model of another type throws InvalidCastException
                // before any event fires.
                symbols.Add(ofSourceSymbol);
                ((ChangeTracker)ofSourceSymbol.GetModel()).AddModelEntityChangedHandler(new EventHandler<ChangeTracker.ModelEntityChangedArgs>(OnModelChanged));
                // Events fire in this order: Changed, then Placed, then Inserted with index -1.
                OnChanged();

                if (placed != null)
                    placed(this, new SymbolCollection.SymbolPlacedArgs(ofSourceSymbol, ofRequestedBy));

                if (inserted != null)
                    inserted(this, new IndexValueEventArgs<Symbol>(-1, ofSourceSymbol));

                return ofSourceSymbol;
            }
            return null;
        }

        /// <summary>
        /// Every entity change reported by a contained symbol's model is passed on as a plain
        /// Changed with no detail.
        /// </summary>
        private void OnModelChanged(object sender, ChangeTracker.ModelEntityChangedArgs e)
        {
            OnChanged();
        }

        public Symbol FindExisting(Symbol node)
        {
            // Matches by UniqueID, not by reference, and returns null when none match.
            return symbols.Find(item => item.UniqueID == node.UniqueID);
        }

        //
        // Summary:
        //     Occurs when an item gets inserted in the list.
        public event EventHandler<IndexValueEventArgs<Symbol>> Inserted
        {
            add
            {
                EventHandler<IndexValueEventArgs<Symbol>> current = inserted;
                EventHandler<IndexValueEventArgs<Symbol>> previous;

                do
                {
                    previous = current;
                    EventHandler<IndexValueEventArgs<Symbol>> updated = (EventHandler<IndexValueEventArgs<Symbol>>)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref inserted, updated, previous);
                } while (current != previous);
            }
            remove
            {
                EventHandler<IndexValueEventArgs<Symbol>> current = inserted;
                EventHandler<IndexValueEventArgs<Symbol>> previous;

                do
                {
                    previous = current;
                    EventHandler<IndexValueEventArgs<Symbol>> updated = (EventHandler<IndexValueEventArgs<Symbol>>)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref inserted, updated, previous);
                } while (current != previous);
            }
        }

        public event EventHandler<SymbolCollection.SymbolPlacedArgs> Placed
        {
            add
            {
                EventHandler<SymbolCollection.SymbolPlacedArgs> current = placed;
                EventHandler<SymbolCollection.SymbolPlacedArgs> previous;

                do
                {
                    previous = current;
                    EventHandler<SymbolCollection.SymbolPlacedArgs> updated = (EventHandler<SymbolCollection.SymbolPlacedArgs>)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref placed, updated, previous);
                } while (current != previous);
            }
            remove
            {
                EventHandler<SymbolCollection.SymbolPlacedArgs> current = placed;
                EventHandler<SymbolCollection.SymbolPlacedArgs> previous;

                do
                {
                    previous = current;
                    EventHandler<SymbolCollection.SymbolPlacedArgs> updated = (EventHandler<SymbolCollection.SymbolPlacedArgs>)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref placed, updated, previous);
                } while (current != previous);
            }
        }


        public Symbol GetAt(int index)
        {
            // An index outside 0 to Number - 1 makes List throw ArgumentOutOfRangeException.
            return symbols[index];
        }

        /// <summary>
        /// The index applies to the list after the symbol is taken out. For [A, B, C], Move(A, 2)
        /// first gives [B, C], then inserts at 2, giving [B, C, A]. Valid indexes run from 0 to
        /// Count - 1.
        /// </summary>
        public void Move(Symbol symbol, int nIndex)
        {
            // A symbol not in the list throws InvalidOperationException before anything changes.
            if (!symbols.Remove(symbol))
                throw new InvalidOperationException();

            symbols.Insert(nIndex, symbol);
            // Changed fires first, then Moved with the symbol and its new index.
            OnChanged();

            if (moved != null)
                moved(this, new ValueIndexEventArgs<Symbol>(symbol, nIndex));
        }

        // Summary:
        //     Occurs when an item's position in the list changes.
        public event EventHandler<ValueIndexEventArgs<Symbol>> Moved
        {
            add
            {
                EventHandler<ValueIndexEventArgs<Symbol>> comparand = moved;

                EventHandler<ValueIndexEventArgs<Symbol>> comparison;

                do
                {
                    comparison = comparand;
                    EventHandler<ValueIndexEventArgs<Symbol>> value2 = (EventHandler<ValueIndexEventArgs<Symbol>>)System.Delegate.Combine(comparison, value);
                    comparand = System.Threading.Interlocked.CompareExchange(
                      ref moved,
                      value2,
                      comparison);
                }
                while (comparand != comparison);
            }
            remove
            {
                EventHandler<ValueIndexEventArgs<Symbol>> comparand = moved;

                EventHandler<ValueIndexEventArgs<Symbol>> comparison;

                do
                {
                    comparison = comparand;
                    EventHandler<ValueIndexEventArgs<Symbol>> value2 = (EventHandler<ValueIndexEventArgs<Symbol>>)System.Delegate.Remove(comparison, value);
                    comparand = System.Threading.Interlocked.CompareExchange(
                      ref moved,
                      value2,
                      comparison);
                }
                while (comparand != comparison);
            }
        }


        public IndexedItemRef<Symbol> Remove(Symbol node)
        {
            // The position is read before removal so that the returned reference can restore the
            // symbol to the same slot.
            int nIndex = symbols.IndexOf(node);

            // Removing a symbol that is not present throws InvalidOperationException, and no event
            // is raised.
            if (!symbols.Remove(node))
                throw new InvalidOperationException();

            // Changed is raised before Removed.
            OnChanged();

            if (removed != null)
                removed(this, new SingleValueEventArgs<Symbol>(node));

            return new IndexedItemRef<Symbol>(this, node, nIndex);
        }

        public void Restore(IndexedItemRef<Symbol> node)
        {
            // Only references owned by this collection are accepted. Another owner throws
            // ArgumentException, and a symbol already contained throws InvalidOperationException.
            if (node.GetOwner() != this)
                throw new ArgumentException();

            if (symbols.Contains(node.GetItem()))
                throw new InvalidOperationException();

            // The symbol is reinserted at its saved index. If the list has since shrunk below that
            // index, List.Insert throws ArgumentOutOfRangeException.
            symbols.Insert(node.GetIndex(), node.GetItem());
            OnChanged();

            if (inserted != null)
                inserted(this, new IndexValueEventArgs<Symbol>(node.GetIndex(), node.GetItem()));

            // Placed is reported with Append here, whatever placement the symbol was first added
            // with.
            if (placed != null)
                placed(this, new SymbolCollection.SymbolPlacedArgs(node.GetItem(), SymbolCollection.SymbolPlacement.Append));
        }

        // Summary:
        //     Occurs when an item was removed from the list. Note that the item no longer exists
        //     in the list and GetAt(int) can no longer be called on it.
        public event EventHandler<SingleValueEventArgs<Symbol>> Removed
        {
            add
            {
                EventHandler<SingleValueEventArgs<Symbol>> comparand = removed;

                EventHandler<SingleValueEventArgs<Symbol>> comparison;

                do
                {
                    comparison = comparand;
                    EventHandler<SingleValueEventArgs<Symbol>> value2 = (EventHandler<SingleValueEventArgs<Symbol>>)System.Delegate.Combine(comparison, value);
                    comparand = System.Threading.Interlocked.CompareExchange(
                      ref removed,
                      value2,
                      comparison);
                }
                while (comparand != comparison);
            }
            remove
            {
                EventHandler<SingleValueEventArgs<Symbol>> comparand = removed;

                EventHandler<SingleValueEventArgs<Symbol>> comparison;

                do
                {
                    comparison = comparand;
                    EventHandler<SingleValueEventArgs<Symbol>> value2 = (EventHandler<SingleValueEventArgs<Symbol>>)System.Delegate.Remove(comparison, value);
                    comparand = System.Threading.Interlocked.CompareExchange(
                      ref removed,
                      value2,
                      comparison);
                }
                while (comparand != comparison);
            }
        }

        public void Dispose()
        {
            // Disposes each symbol in order, while the list keeps its entries.
            symbols.ForEach(item => item.Dispose());
        }

        internal void Save(XmlWriter writer, SymbolExportWriter context)
        {
            // An empty collection writes no element at all.
            if (symbols != null && symbols.Count > 0)
            {
                writer.WriteStartElement(ElementName);
                symbols.ForEach(symbol => symbol.WriteReference(writer, context));
                writer.WriteEndElement();
            }
        }

        internal bool Load(XmlReader reader, XmlReadContext context)
        {
            // Each reference read is added through AddSymbol with Append, so a symbol whose
            // UniqueID is already present is skipped, and loaded symbols get the model hook and
            // raise the usual events.
            return XmlFormatter.ReadSimpleElement(reader, ElementName, null, node => Symbol.ReadSymbolReference(node, context, null, item => AddSymbol(item, SymbolCollection.SymbolPlacement.Append)));
        }
        /// <summary>
        /// Pairs a symbol with the placement it was added with, and is handed to Placed handlers.
        /// Both values are set once in the constructor and read through GetSymbol and GetPlacement.
        /// </summary>
        public class SymbolPlacedArgs : System.EventArgs
        {
            private Symbol symbol;
            private SymbolCollection.SymbolPlacement placement;
            public SymbolPlacedArgs(Symbol symbol, SymbolCollection.SymbolPlacement insReason)
            {
                this.symbol = symbol;
                placement = insReason;
            }

            public Symbol GetSymbol()
            {
                return symbol;
            }
            public SymbolCollection.SymbolPlacement GetPlacement()
            {
                return placement;
            }
        }

        /// <summary>
        /// Within this class the value only travels to Placed handlers, because AddSymbol always
        /// appends to the end of the list.
        /// </summary>
        public enum SymbolPlacement
        {
            Append,
            Prepend,
            Replace
        }
    }
}
