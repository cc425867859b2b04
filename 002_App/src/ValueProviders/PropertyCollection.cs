/*
 * Holds the rows of one name-value pairs add-in property while it is edited in a property grid.
 * The constructor parses the stored string into PropertyItem rows in order. AddNew, Insert and
 * Remove, and each row edit made through PropertyItem, call Save, which turns the rows back into a
 * string and passes it to the changed callback. Row events let the grid follow these changes, and
 * Deleted relays the parent store's change notification.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using GalteZa.Extensions;
using Localization;
using ModelHelpers;
using PropertyGrid2;

namespace ValueProviders
{
	/// <summary>
	/// A <see cref="IGridObjectCollection"/> of <see cref="PropertyItem"/> objects
	/// where each member has a key and a value.
	/// </summary>
	internal class PropertyCollection : IGridObjectCollection, IEnumerable<IGridObject>, System.Collections.IEnumerable
	{
		readonly PropertyValueStore pparent;
		readonly NameValuePairsAddInProperty pnvi;
		readonly Action<string> pchangedCallback;

		event EventHandler deleted;

		public event EventHandler<RowInsertedEventArgs> RowInserted;
		public event EventHandler<RowRemovedEventArgs> RowRemoved;
		public event EventHandler<RowsSwappedEventArgs> RowsSwapped;

		readonly List<PropertyItem> plist = new List<PropertyItem>();

		public PropertyCollection(PropertyValueStore parent, NameValuePairsAddInProperty definition, string value, Action<string> changedCallback)
		{
			pparent = parent;
			pnvi = definition;
			pchangedCallback = changedCallback;
			foreach (KeyValuePair<string, string> kvp in AddInPropertyValueHelper.NameValuePairsFromString(value))
			{
				List<PropertyItem> list = this.plist;
				PropertyItem item = new PropertyItem(this);
				item.SetName(kvp.Key);
				item.SetValue(kvp.Value);
				list.Add(item);
			}
		}

		PropertyValueStore parent
		{
			get
			{
				return this.pparent;
			}
		}

		public NameValuePairsAddInProperty Definition
		{
			get
			{
				return this.pnvi;
			}
		}

		Action<string> changedCallback
		{
			get
			{
				return this.pchangedCallback;
			}
		}

		List<PropertyItem> list
		{
			get
			{
				return this.plist;
			}
		}

		/// <summary>
		/// Rows with null or empty names are dropped before serializing, so a freshly added blank
		/// row leaves the saved text unchanged. Two rows with the same name make ToDictionary throw
		/// an ArgumentException, and the callback is then not called.
		/// </summary>
		public void Save()
		{
			List<PropertyItem> LIST = Enumerable.ToList<PropertyItem>(Enumerable.Where<PropertyItem>((IEnumerable<PropertyItem>)this.list, (Func<PropertyItem, bool>)((PropertyItem item) => !string.IsNullOrEmpty(item.ReadName()))));
			Dictionary<string, string> Dictionary = Enumerable.ToDictionary<PropertyItem, string, string>((IEnumerable<PropertyItem>)LIST, (Func<PropertyItem, string>)((PropertyItem item) => item.ReadName()), (Func<PropertyItem, string>)((PropertyItem item) => item.ReadValue()));
			string text = AddInPropertyValueHelper.NameValuePairsToString(Dictionary);
			changedCallback?.Invoke(text);
		}

		public IGridObject this[int index] => this.list[index];

		public int Count => this.list.Count;

		public string CollectionNameFormat
		{
			get
			{
				// The resource text is formatted with the definition name, then " {0}" is
				// appended, so the result still holds a placeholder for the caller to fill.
				return string.Format(ResourceStrings.UserDefinedNameValuesCollectionName(), (object)this.Definition.Name) + " {0}";
			}
		}

		/// <summary>
		/// Handlers are neither stored nor raised.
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

		public bool CanAdd
		{
			get
			{
				return true;
			}
		}

		public bool CanRemove
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// The new row is empty and always last, so RowInserted reports index Count - 1.
		/// </summary>
		public IGridObject AddNew()
		{
			PropertyItem item = new PropertyItem(this);
			this.list.Add(item);
			this.Save();
			this.RowInserted?.Invoke((object)this, new RowInsertedEventArgs((IGridObject)item, this.list.Count - 1));
			return (IGridObject)item;
		}

		public void FinishEdits()
		{
		}

		public IEnumerator<IGridObject> GetEnumerator()
		{
			return (IEnumerator<IGridObject>)this.list.GetEnumerator();
		}

		/// <summary>
		/// item must be a PropertyItem, or the cast throws before anything changes. The return
		/// value is always null.
		/// </summary>
		public object Insert(int index, IGridObject item, object context)
		{
			this.list.Insert(index, (PropertyItem)item);
			this.Save();
			this.RowInserted?.Invoke((object)this, new RowInsertedEventArgs(item, index));
			return null;
		}

		/// <summary>
		/// List.Remove ignores an item that is not in the list, yet Save and RowRemoved still run.
		/// </summary>
		public object Remove(IGridObject item, object context)
		{
			this.list.Remove((PropertyItem)item);
			this.Save();
			this.RowRemoved?.Invoke((object)this, new RowRemovedEventArgs(item));
			return null;
		}

		/// <summary>
		/// Indexes out of range throw before any row moves.
		/// </summary>
		public void Swap(int first, int second)
		{
			PropertyItem item = this.list[first];
			this.list[first] = this.list[second];
			this.list[second] = item;
			this.RowsSwapped?.Invoke((object)this, new RowsSwappedEventArgs(first, second));
		}

		public object KeyObject => this.Definition;

		/// <summary>
		/// Each subscription also hooks OnParentChanged on the parent store, and each removal
		/// unhooks one such handler. With no parent the subscription is dropped, so Deleted is
		/// never raised.
		/// </summary>
		public event EventHandler Deleted
		{
			add
			{
				if (this.parent == null)
				{
					return;
				}
				this.parent.AddChangedHandler(new EventHandler(this.OnParentChanged));
				this.deleted += value;
			}
			remove
			{
				if (this.parent == null)
				{
					return;
				}
				this.parent.RemoveChangedHandler(new EventHandler(this.OnParentChanged));
				this.deleted -= value;
			}
		}

		void OnParentChanged(object sender, EventArgs e)
		{
			this.deleted?.Invoke((object)this, EventArgs.Empty);
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
