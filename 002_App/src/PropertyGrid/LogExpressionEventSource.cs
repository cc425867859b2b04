/*
 * Relays list changes of one definition's log expressions to subscribers, to the definition's
 * dependent models and to its grid. Insertion raises Inserted, inserts the expression into each
 * dependent model's collection, adds it to the grid, calls the notify callback and applies
 * changes. Removal first collects values from Changed handlers and the reference callback, then
 * undoes those steps and returns the values as a nested tuple that InsertItem accepts back to
 * restore them.
 */
using System;
using Properties2;
using Storage;

namespace PropertyGrid
{
    internal class LogExpressionEventSource<TExpression> where TExpression: LogExpressionBase
	{
		private readonly ObjectDefinition definition;
		private readonly LogExpressionCollectionBase<TExpression> collection;
		/// <summary>
		/// Maps each dependent model to its own collection so inserts and removals are mirrored
		/// there.
		/// </summary>
		private readonly Func<ObjectDefinition, LogExpressionCollectionBase<TExpression>> retriever;
		/// <summary>
		/// Called on removal; its result becomes the second item of the returned tuple and is given
		/// to notify when that tuple is inserted again.
		/// </summary>
		private readonly Func<TExpression, object> reference;
		private readonly Action<TExpression, object> notify;
		private EventHandler<ItemEventArgs> inserted;
		private EventHandler<ItemEventArgs> removed;
		private EventHandler<ItemEventArgs> changed;

		public LogExpressionEventSource(ObjectDefinition model, LogExpressionCollectionBase<TExpression> collection, Func<ObjectDefinition, LogExpressionCollectionBase<TExpression>> retriever, Func<TExpression, object> reference, Action<TExpression, object> notify)
		{
			definition = model;
			this.collection = collection;
			this.retriever = retriever;
			this.reference = reference;
			this.notify = notify;
		}

		public void AddInsertedHandler(EventHandler<ItemEventArgs> value)
		{
			inserted += value;
		}

		public void RemoveInsertedHandler(EventHandler<ItemEventArgs> value)
		{
			inserted -= value;
		}

		private void RaiseInserted(TExpression expression, int index, object associatedObject)
		{
			ItemEventArgs args = new ItemEventArgs(expression, index);
			// associatedObject is expected to be a Tuple of two objects, the one RaiseChanged
			// built; its items become the event's first and second values.
			if (associatedObject != null)
			{
				args.SetFirstValue((associatedObject as Tuple<object, object>).Item1);
				args.SetSecondValue((associatedObject as Tuple<object, object>).Item2);
			}
			var e = this.inserted;
			if (e != null)
				e(this, args);
		}

		internal void InsertItem(TExpression expression, int index, object associatedObject)
		{
			// Event, dependent models, grid, notify and ApplyChanges run in this order. For a
			// tuple ((a, b), r) from RemoveAndCollectValue, Inserted carries first value a and
			// second value b, and notify receives r.
			this.RaiseInserted(expression, index, (associatedObject as Tuple<object, object>)?.Item1);
			definition.ForEachDependentModel(target =>
			{
				retriever(target).Insert(index, expression);
			});
			definition.AddGridObject(expression);
			notify?.Invoke(expression, (associatedObject as Tuple<object, object>)?.Item2);
			definition.ApplyChanges(ObjectDefinition.ChangeFlags.LogExpressions);
		}

		public void AddRemovedHandler(EventHandler<ItemEventArgs> value)
		{
			removed += value;
		}

		public void RemoveRemovedHandler(EventHandler<ItemEventArgs> value)
		{
			removed -= value;
		}

		private void RaiseRemoved(TExpression expression)
		{
			var e = this.removed;
			if (e != null)
				e(this, new ItemEventArgs(expression));
		}

		internal void RemoveItem(TExpression expression, int index)
		{
			// Only raises Removed and applies changes; dependent models and the grid are not
			// touched here.
			this.RaiseRemoved(expression);
			definition.ApplyChanges(ObjectDefinition.ChangeFlags.LogExpressions);
		}

		public void AddChangedHandler(EventHandler<ItemEventArgs> value)
		{
			changed += value;
		}

		public void RemoveChangedHandler(EventHandler<ItemEventArgs> value)
		{
			changed -= value;
		}

		/// <summary>
		/// Handlers may fill the first and second values on the args; they are read back into a
		/// tuple, both null when no handler is attached.
		/// </summary>
		private object RaiseChanged(TExpression expression)
		{
			ItemEventArgs args = new ItemEventArgs(expression);
			var e = this.changed;
			if (e != null)
				e(this, args);
			return Tuple.Create<object, object>(args.GetFirstValue(), args.GetSecondValue());
		}

		internal object RemoveAndCollectValue(TExpression expression)
		{
			// Handler values are collected while the expression is still in the grid and the
			// dependent models, before it is removed from them.
			object opaque = this.RaiseChanged(expression);
			definition.RemoveGridObject(expression);
			definition.ForEachDependentModel(target =>
			{
				retriever(target).Remove(expression);
			});
			object otherStuff = reference?.Invoke(expression);
			definition.ApplyChanges(ObjectDefinition.ChangeFlags.LogExpressions);
			// The returned shape, (handler tuple, reference result), is the one InsertItem
			// unpacks.
			return Tuple.Create<object, object>(opaque, otherStuff);
		}

		/// <summary>
		/// The index is set only for insertions; the two values carry data from Changed handlers
		/// out and back into Inserted handlers.
		/// </summary>
		public class ItemEventArgs: EventArgs
		{
			private TExpression expression;
			readonly private int? index;

			public ItemEventArgs(TExpression symbol, int? insertedAt = null)
			{
				expression = symbol;
				index = insertedAt;
			}
			public TExpression GetItem()
			{
				return expression;
			}
			public int? GetIndex()
			{
				return index;
			}
			object firstValue;
			public object GetFirstValue()
			{
				return firstValue;
			}
			public void SetFirstValue(object opaque)
			{
				firstValue = opaque;
			}
			object secondValue;
			public object GetSecondValue()
			{
				return secondValue;
			}
			public void SetSecondValue(object otherStuff)
			{
				secondValue = otherStuff;
			}
		}
	}
}
