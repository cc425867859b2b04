/*
 * Presents a data-source link's list of row expressions as a grid object collection, so the
 * property grid can add, insert, remove, swap and enumerate rows. Each change edits the list
 * obtained from the link, reports a modification of the owning container to the change tracker,
 * and then raises the matching row event. A nested enumerator exposes the rows as grid objects.
 * The Deleted event forwards the tracker's deletion notice only when the deleted container is the
 * link's owner.
 */
using App.Geometry;
using App.Tools;
using Buffers;
using PropertyGrid2;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Experimentation
{
    internal class RowCollection : IGridObjectCollection, IEnumerable<IGridObject>, IEnumerable
    {
        public RowCollection(DataSourceLink link, ChangeTracker tracker)
        {
            dataSource = link;
            // The list is fetched once and kept, so every later edit here acts on that list
            // instance.
            expressions = dataSource.Expressions;
            changeTracker = tracker;
        }

        public IGridObject AddNew()
        {
            var expression = new DataSourceExpressions(dataSource.GetOwner());
            // The default argument text is a quoted name numbered by the count before adding; e.g.
            // with two rows the new row reads "Argument2" and sits at index 2.
            expression.GetArgumentExpression().SetExpressionText($"\"Argument{expressions.Count}\"");
            expressions.Add(expression);
            // Listeners are told after the list changes, so the index in the event matches the new
            // row's position.
            changeTracker.NotifyChanged(dataSource.GetOwner() as IDisplayContainer, ChangeTracker.ChangeKind.Modified, true);
            EventHandler<RowInsertedEventArgs>? eventHandler = RowInserted;
            eventHandler?.Invoke(this, new RowInsertedEventArgs(expression, expressions.Count - 1));
            return expression;
        }

        public object Insert(int index, IGridObject item, object context)
        {
            // Items of any other type are ignored: no change, no notification and no event; the
            // return value is null in both cases.
            if (item is DataSourceExpressions expression)
            {
                expressions.Insert(index, expression);
                changeTracker.NotifyChanged(dataSource.GetOwner() as IDisplayContainer, ChangeTracker.ChangeKind.Modified, true);
                EventHandler<RowInsertedEventArgs>? eventHandler = RowInserted;
                eventHandler?.Invoke(this, new RowInsertedEventArgs(item, index));
                return null;
            }
            return null;
        }

        public object Remove(IGridObject item, object context)
        {
            if (item is DataSourceExpressions expression)
            {
                // Removing an item that is not in the list still notifies the tracker and raises
                // RowRemoved.
                expressions.Remove(expression);
                changeTracker.NotifyChanged(dataSource.GetOwner() as IDisplayContainer, ChangeTracker.ChangeKind.Modified, true);
                EventHandler<RowRemovedEventArgs>? eventHandler = RowRemoved;
                eventHandler?.Invoke(this, new RowRemovedEventArgs(item));
                return null;
            }
            return null;
        }

        /// <summary>
        /// Indices are not checked here; an out-of-range value makes the list indexer throw before
        /// any notification.
        /// </summary>
        public void Swap(int first, int second)
        {
            DataSourceExpressions temp = expressions[first];
            expressions[first] = expressions[second];
            expressions[second] = temp;
            changeTracker.NotifyChanged(dataSource.GetOwner() as IDisplayContainer, ChangeTracker.ChangeKind.Modified, true);
            EventHandler<RowsSwappedEventArgs>? eventHandler = RowsSwapped;
            eventHandler?.Invoke(this, new RowsSwappedEventArgs(first, second));
        }

        public object KeyObject => expressions;

        public event EventHandler Deleted
        {
            // Each subscription registers OnContainerDeleted with the tracker again, and each
            // removal unregisters it once, keeping the two in step.
            add
            {
                changeTracker.AddDeletedHandler(OnContainerDeleted);
                deleted += value;
            }
            remove
            {
                changeTracker.RemoveDeletedHandler(OnContainerDeleted);
                deleted -= value;
            }
        }

        private void OnContainerDeleted(object sender, IDisplayContainer container)
        {
            // Compares by reference, so only deletion of this link's own owner raises Deleted.
            if ((object)container == (object)(dataSource.GetOwner() as IDisplayContainer))
            {
                deleted?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler<RowInsertedEventArgs> RowInserted;

        public event EventHandler<RowRemovedEventArgs> RowRemoved;

        public event EventHandler<RowsSwappedEventArgs> RowsSwapped;

        public int Count => expressions.Count;

        /// <summary>
        /// Subscriptions are accepted and dropped, so handlers on this event are never called.
        /// </summary>
        public event EventHandler CollectionNameChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// The {0} placeholder is left for the caller to fill with a row number or name.
        /// </summary>
        public string CollectionNameFormat => Localization.ResourceStrings.ArgumentLabel() + " {0}";

        public IGridObject this[int index] => expressions[index];

        public void FinishEdits()
        {
        }

        public bool CanAdd => true;

        public bool CanRemove => true;

        public IEnumerator<IGridObject> GetEnumerator()
        {
            return new RowEnumerator(expressions.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new RowEnumerator(expressions.GetEnumerator());
        }

        private readonly DataSourceLink dataSource;
        private readonly List<DataSourceExpressions> expressions;
        private readonly ChangeTracker changeTracker;
        private event EventHandler deleted;
        /// <summary>
        /// Wraps the list's enumerator so rows are yielded as IGridObject while walking the list
        /// directly.
        /// </summary>
        private class RowEnumerator : IEnumerator<IGridObject>, IEnumerator, IDisposable
        {
            public RowEnumerator(IEnumerator<DataSourceExpressions> source)
            {
                inner = source;
            }

            public IGridObject Current => inner.Current;

            public void Dispose()
            {
                inner.Dispose();
            }

            object IEnumerator.Current => inner.Current;

            public bool MoveNext()
            {
                return inner.MoveNext();
            }

            public void Reset()
            {
                inner.Reset();
            }

            private IEnumerator<DataSourceExpressions> inner;
        }
    }
}
