/*
 * Holds the log expressions of one owning definition in a BindingList and turns every insert,
 * removal and item change into a call to an abstract hook, so subclasses can mirror the change
 * elsewhere. Subclasses also supply how a new expression is made, the XML element name and how one
 * expression is parsed. The same list is exposed through the ILogExpression collection interfaces,
 * whose create and remove calls run through the same hooks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Properties2;
using GalteZa;
using Storage;
using Xml;

namespace PropertyGrid
{
    internal abstract class LogExpressionCollectionBase<TExpression>: BindingList<TExpression>, ILogExpressions where TExpression: LogExpressionBase
	{
		/// <summary>
		/// Passed to CreateLogExpression for new items and used by WriteXml to keep only the
		/// expressions this owner owns.
		/// </summary>
		private readonly ObjectDefinition context;

		protected abstract TExpression CreateLogExpression(ObjectDefinition owner);

		protected abstract void NotifyLogExpressionInserted(TExpression expression, int index, object notifierHandle);

		protected abstract object NotifyLogExpressionRemoved(TExpression expression);

		protected abstract void NotifyLogExpressionChanged(TExpression expression, int index);

		protected abstract string LogExpressionsXmlElement { get; }

		protected abstract TExpression CreateFromXml(XmlReader reader, XmlReadContext readContext);

		public LogExpressionCollectionBase(ObjectDefinition owner)
		{
			context = owner;
		}

		protected ObjectDefinition GetContext()
		{
			return context;
		}

		/// <summary>
		/// BindingList.AddNew calls this; Add goes through the InsertItem override, so the inserted
		/// hook fires with a null handle.
		/// </summary>
		protected override object AddNewCore()
		{
			TExpression newExpression = CreateLogExpression(context);
			Add(newExpression);
			return newExpression;
		}

		/// <summary>
		/// Linear search that returns the first match, or null when nothing matches or the list is
		/// empty.
		/// </summary>
		public TExpression Find(Predicate<TExpression> match)
		{
			foreach (TExpression item in this)
			{
				if (match(item))
					return item;
			}
			return null;
		}

		protected override void InsertItem(int index, TExpression item)
		{
			// The base insert runs first so the index handed to the hook already holds the item.
			base.InsertItem(index, item);
			NotifyLogExpressionInserted(item, index, null);
		}

		protected override void RemoveItem(int index)
		{
			// The item is captured before removal because the index no longer refers to it
			// afterwards.
			var item = base[index];
			base.RemoveItem(index);
			NotifyLogExpressionRemoved(item);
		}

		/// <summary>
		/// Calls base.RemoveItem directly, skipping the override, so the removed hook runs once and
		/// its return value reaches the caller; an expression not in the list gives null and
		/// nothing is notified.
		/// </summary>
		public object RemoveLogExpression(TExpression expression)
		{
			int index = IndexOf(expression);
			if (index != -1)
			{
				base.RemoveItem(index);
				return NotifyLogExpressionRemoved(expression);
			}
			else
				return null;
		}

		/// <summary>
		/// Skips the InsertItem override so the hook runs once with the caller's handle instead of
		/// null.
		/// </summary>
		public void InsertLogExpression(int index, TExpression expression, object notifierHandle)
		{
			base.InsertItem(index, expression);
			NotifyLogExpressionInserted(expression, index, notifierHandle);
		}

		protected override void OnListChanged(System.ComponentModel.ListChangedEventArgs e)
		{
			base.OnListChanged(e);
			if (e.ListChangedType == ListChangedType.ItemChanged)
			{
				// BindingList reports ItemChanged when an item's property changes or an item is
				// reset; the hook runs after ListChanged subscribers have been told.
				NotifyLogExpressionChanged(this.Items[e.NewIndex], e.NewIndex);
			}
		}

		protected virtual void WriteXmlAttributes(XmlWriter writer)
		{ }

		/// <summary>
		/// An empty list writes nothing; otherwise the element is always written, but expressions
		/// not owned by the context are left out, so the element can be empty.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			if (this.Count > 0)
			{
				writer.WriteStartElement(LogExpressionsXmlElement);
				WriteXmlAttributes(writer);
				foreach (TExpression item in this)
				{
					if (item.IsOwnedBy(context))
						item.WriteXml(writer);
				}
				writer.WriteEndElement();
			}
		}

		protected virtual object ReadXmlAttributes(XmlReader reader)
		{
			return null;
		}

		protected virtual void AfterReadXml(object attributesData)
		{ }

		public bool ReadXml(XmlReader reader, XmlReadContext readContext)
		{
			object attributesData = null;
			// The attribute result is captured in a local by the first callback and handed to
			// AfterReadXml once reading ends; the method returns the formatter's result.
			return XmlFormatter.ReadElementWithoutEmptyBody(reader, LogExpressionsXmlElement, (r) => attributesData = ReadXmlAttributes(r)
				, null, (r) => CreateFromXml(reader, readContext) != null, (r) => AfterReadXml(attributesData));
		}

		ILogExpression IDorvetecCollection<ILogExpression>.this[int index] => this.Items[index];

		ILogExpression IMutableDorvetecCollection<ILogExpression>.Create()
		{
			return (ILogExpression)AddNew();
		}

		bool IMutableDorvetecCollection<ILogExpression>.Remove(ILogExpression expressionExpression)
		{
			// Null throws ArgumentNullException and an expression of another type throws
			// InvalidOperationException; otherwise removal goes through RemoveItem, so the removed
			// hook fires.
			if (expressionExpression == null) throw new ArgumentNullException();
			var item = expressionExpression as TExpression;
			if (item == null) throw new InvalidOperationException();
			return Remove(item);
		}

		void IMutableDorvetecCollection<ILogExpression>.RemoveRange(int index, int count)
		{
			if (index < 0) throw new ArgumentOutOfRangeException("index");
			if (count < 0) throw new ArgumentOutOfRangeException("count");
			// A count of zero at index Count passes this check and removes nothing.
			if (index + count > Count)
				throw new ArgumentException("index and count do not denote a valid range within the collection");

			for (int i = 0; i < count; i++)
			{
				// Later items shift down after each removal, so the same index is removed count
				// times: index 2, count 3 on six items removes the original items 2, 3 and 4.
				RemoveAt(index);
			}
		}

		IEnumerator<ILogExpression> IEnumerable<ILogExpression>.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
