using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Experimentation
{
	/// <summary>
	/// A binding list whose items are the items of one or more source lists, one after the other.
	/// Adds, inserts, sets and removes made through it are written to the source that holds the
	/// index; changes raised by the sources are raised again by this list at its own indexes.
	/// </summary>
	internal class ItemBindingList<T> : BindingList<T>, IDisposable
		where T : class
	{
		private readonly IBindingList[] sources;

		/// <summary>
		/// Set while this list itself writes to a source, so the source's echo of that change is
		/// not raised a second time (the base class raises its own event for it).
		/// </summary>
		private int ownChangeDepth;

		private bool disposed;

		public ItemBindingList(IBindingList[] sources)
			: this(sources ?? new IBindingList[0], new SourceItems(sources ?? new IBindingList[0]))
		{
		}

		private ItemBindingList(IBindingList[] sources, SourceItems items)
			: base(items)
		{
			this.sources = sources;
			foreach (IBindingList source in sources)
			{
				if (source != null)
				{
					source.ListChanged += OnSourceListChanged;
				}
			}
		}

		/// <summary>
		/// True while this list listens to its sources and raises their changes, i.e. while the
		/// grids bound to it see the (wrapped) property descriptors through its ListChanged events.
		/// </summary>
		public bool HasPropertyDescriptorInterceptor()
		{
			return !disposed && RaiseListChangedEvents && sources.Length > 0;
		}

		protected IList<IBindingList> GetSources()
		{
			return sources;
		}

		protected override void InsertItem(int index, T item)
		{
			ownChangeDepth++;
			try
			{
				base.InsertItem(index, item);
			}
			finally
			{
				ownChangeDepth--;
			}
		}

		protected override void RemoveItem(int index)
		{
			ownChangeDepth++;
			try
			{
				base.RemoveItem(index);
			}
			finally
			{
				ownChangeDepth--;
			}
		}

		protected override void SetItem(int index, T item)
		{
			ownChangeDepth++;
			try
			{
				base.SetItem(index, item);
			}
			finally
			{
				ownChangeDepth--;
			}
		}

		protected override void ClearItems()
		{
			ownChangeDepth++;
			try
			{
				base.ClearItems();
			}
			finally
			{
				ownChangeDepth--;
			}
		}

		private void OnSourceListChanged(object sender, ListChangedEventArgs e)
		{
			if (ownChangeDepth > 0 || disposed)
			{
				return;
			}
			int offset = 0;
			foreach (IBindingList source in sources)
			{
				if (source == sender)
				{
					break;
				}
				if (source != null)
				{
					offset += source.Count;
				}
			}
			switch (e.ListChangedType)
			{
				case ListChangedType.ItemAdded:
				case ListChangedType.ItemDeleted:
				case ListChangedType.ItemChanged:
					OnListChanged(e.PropertyDescriptor != null && e.ListChangedType == ListChangedType.ItemChanged
						? new ListChangedEventArgs(e.ListChangedType, e.NewIndex + offset, e.PropertyDescriptor)
						: new ListChangedEventArgs(e.ListChangedType, e.NewIndex + offset));
					break;
				case ListChangedType.ItemMoved:
					OnListChanged(new ListChangedEventArgs(e.ListChangedType, e.NewIndex + offset, e.OldIndex + offset));
					break;
				case ListChangedType.PropertyDescriptorAdded:
				case ListChangedType.PropertyDescriptorDeleted:
				case ListChangedType.PropertyDescriptorChanged:
					OnListChanged(new ListChangedEventArgs(e.ListChangedType, e.PropertyDescriptor));
					break;
				default:
					OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
					break;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}
			if (disposing)
			{
				foreach (IBindingList source in sources)
				{
					if (source != null)
					{
						source.ListChanged -= OnSourceListChanged;
					}
				}
			}
			disposed = true;
		}

		/// <summary>
		/// The source lists seen as one list of T; writes go to the source that holds the index
		/// (an insert at the very end goes to the last source).
		/// </summary>
		private sealed class SourceItems : IList<T>
		{
			private readonly IBindingList[] sources;

			public SourceItems(IBindingList[] sources)
			{
				this.sources = sources;
			}

			private IList Locate(int index, bool forInsert, out int localIndex)
			{
				if (index < 0)
				{
					throw new ArgumentOutOfRangeException(nameof(index));
				}
				IList last = null;
				int start = 0;
				foreach (IBindingList source in sources)
				{
					if (source == null)
					{
						continue;
					}
					int count = source.Count;
					if (index < start + count)
					{
						localIndex = index - start;
						return source;
					}
					start += count;
					last = source;
				}
				if (forInsert && last != null && index == start)
				{
					localIndex = index - (start - last.Count);
					return last;
				}
				throw new ArgumentOutOfRangeException(nameof(index));
			}

			public T this[int index]
			{
				get
				{
					IList list = Locate(index, false, out int local);
					return list[local] as T;
				}
				set
				{
					IList list = Locate(index, false, out int local);
					list[local] = value;
				}
			}

			public int Count
			{
				get
				{
					int count = 0;
					foreach (IBindingList source in sources)
					{
						if (source != null)
						{
							count += source.Count;
						}
					}
					return count;
				}
			}

			public bool IsReadOnly
			{
				get
				{
					foreach (IBindingList source in sources)
					{
						if (source != null && !source.IsReadOnly)
						{
							return false;
						}
					}
					return true;
				}
			}

			public void Add(T item)
			{
				Insert(Count, item);
			}

			public void Clear()
			{
				foreach (IBindingList source in sources)
				{
					source?.Clear();
				}
			}

			public bool Contains(T item)
			{
				return IndexOf(item) >= 0;
			}

			public void CopyTo(T[] array, int arrayIndex)
			{
				foreach (T item in this)
				{
					array[arrayIndex++] = item;
				}
			}

			public IEnumerator<T> GetEnumerator()
			{
				foreach (IBindingList source in sources)
				{
					if (source == null)
					{
						continue;
					}
					foreach (object item in source)
					{
						yield return item as T;
					}
				}
			}

			public int IndexOf(T item)
			{
				int start = 0;
				foreach (IBindingList source in sources)
				{
					if (source == null)
					{
						continue;
					}
					int local = source.IndexOf(item);
					if (local >= 0)
					{
						return start + local;
					}
					start += source.Count;
				}
				return -1;
			}

			public void Insert(int index, T item)
			{
				IList list = Locate(index, true, out int local);
				list.Insert(local, item);
			}

			public bool Remove(T item)
			{
				foreach (IBindingList source in sources)
				{
					if (source != null && source.Contains(item))
					{
						source.Remove(item);
						return true;
					}
				}
				return false;
			}

			public void RemoveAt(int index)
			{
				IList list = Locate(index, false, out int local);
				list.RemoveAt(local);
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}
	}
}
