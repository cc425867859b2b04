/*
 * Presents a ScriptObject's parameter list to the property grid as an editable collection of rows.
 * The constructor takes the owner's own list object rather than a copy, so every grid edit changes
 * the owner's parameters directly. Each change (add, insert, remove or swap) updates that list,
 * calls the owner's NotifyParametersChanged and raises the matching row event for the grid.
 * Enumeration wraps the list's enumerator so callers receive each ScriptParameter as an
 * IGridObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calendars;
using PropertyGrid2;

namespace App.Experiments
{
    internal class ScriptParameterCollection : IGridObjectCollection, IEnumerable<IGridObject>, IEnumerable
    {
        private readonly ScriptObject owner;
        private readonly List<ScriptParameter> parameters;

        public ScriptParameterCollection(ScriptObject owner)
        {
            this.owner = owner;
            // Both fields refer to one List instance, so changes the owner makes elsewhere appear
            // here immediately, and Count and the indexer always reflect the owner's current list.
            this.parameters = this.owner.parameters;
        }

        /// <summary>
        /// Joins each parameter as "key: value", for example two parameters a=1 and b=2 give "a: 1,
        /// b: 2"; an empty list gives an empty string.
        /// </summary>
        public override string ToString() => string.Join(", ", this.parameters.Select<ScriptParameter, string>(parameter => parameter.GetKey() + ": " + parameter.GetValue()));

        public IGridObject AddNew()
        {
            ScriptParameter parameter = new ScriptParameter(this.owner);
            this.parameters.Add(parameter);
            // The new row was appended, so its index is the old count; with three rows already
            // present it is reported at index 3. Here the grid is told before the owner is
            // notified, while Insert and Remove notify the owner first.
            this.RowInserted?.Invoke((object) this, new RowInsertedEventArgs((IGridObject) parameter, this.parameters.Count - 1));
            this.owner.NotifyParametersChanged();
            return parameter;
        }

        public object Insert(int index, IGridObject row, object cancellationContext)
        {
            // Rows that are not ScriptParameter instances are ignored without notifying anyone;
            // every path returns null.
            if (!(row is ScriptParameter parameter))
                return (object) null;
            this.parameters.Insert(index, parameter);
            this.owner.NotifyParametersChanged();
            this.RowInserted?.Invoke((object) this, new RowInsertedEventArgs(row, index));
            return (object) null;
        }

        public object Remove(IGridObject row, object cancellationContext)
        {
            if (!(row is ScriptParameter parameter))
                return (object) null;
            // List.Remove drops only the first matching reference and does nothing if the row is
            // absent, but the owner is notified and RowRemoved is raised in either case.
            this.parameters.Remove(parameter);
            this.owner.NotifyParametersChanged();
            this.RowRemoved?.Invoke((object) this, new RowRemovedEventArgs(row));
            return (object) null;
        }

        public void Swap(int rowIndex1, int rowIndex2)
        {
            (this.parameters[rowIndex2], this.parameters[rowIndex1]) = (this.parameters[rowIndex1], this.parameters[rowIndex2]);
            this.owner.NotifyParametersChanged();
            this.RowsSwapped?.Invoke((object) this, new RowsSwappedEventArgs(rowIndex1, rowIndex2));
        }

        /// <summary>
        /// The grid gets the underlying list itself as the key, so two collections wrapping the
        /// same owner list share a key.
        /// </summary>
        public object KeyObject => (object) this.parameters;

        /// <summary>
        /// The accessors discard every handler, so subscribers to Deleted are never called.
        /// </summary>
        public event EventHandler Deleted
        {
            add
            {
            }
            remove
            {
            }
        }

        public event EventHandler<RowInsertedEventArgs> RowInserted;

        public event EventHandler<RowRemovedEventArgs> RowRemoved;

        public event EventHandler<RowsSwappedEventArgs> RowsSwapped;

        public int Count => this.parameters.Count;

        /// <summary>
        /// The localized collection name is followed by a "{0}" placeholder that the caller fills
        /// in with string.Format.
        /// </summary>
        public string CollectionNameFormat => Localization.ResourceStrings.ParameterListCollectionName() + " {0}";

        public event EventHandler CollectionNameChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        public IGridObject this[int index] => this.parameters[index];

        public void FinishEdits()
        {
        }

        public bool CanAdd => true;

        public bool CanRemove => true;

        public IEnumerator<IGridObject> GetEnumerator() => new ItemEnumerator(this.parameters.GetEnumerator());

        IEnumerator IEnumerable.GetEnumerator() => new ItemEnumerator(this.parameters.GetEnumerator());

        /// <summary>
        /// Adapts the list's typed enumerator so the collection can implement
        /// IEnumerable&lt;IGridObject&gt;; each member forwards straight to the wrapped enumerator.
        /// </summary>
        private class ItemEnumerator : IEnumerator<IGridObject>, IEnumerator, IDisposable
        {
            private IEnumerator<ScriptParameter> inner;

            public ItemEnumerator(IEnumerator<ScriptParameter> inner) => this.inner = inner;

            public IGridObject Current => this.inner.Current;

            public void Dispose() => this.inner.Dispose();

            object IEnumerator.Current => (object) this.inner.Current;

            public bool MoveNext() => this.inner.MoveNext();

            public void Reset() => this.inner.Reset();
        }
    }
}
