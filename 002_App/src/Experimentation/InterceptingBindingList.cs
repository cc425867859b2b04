/*
 * Wraps a source IBindingList and routes adds, inserts, removals and new-item commits either
 * straight to the innermost list with overridable hooks, or through the base class inside a scope
 * that marks list-changed firing; HasPropertyDescriptorInterceptor chooses the path. Item property
 * descriptors from the source are wrapped so that extra attributes can be added. A property whose
 * value is itself an IBindingList comes back as a cached child wrapper built by the abstract
 * CreateList. Queries used by editors are forwarded to the source when it implements the matching
 * interface and otherwise return null. newItemIndex tracks the item from AddNew until EndNew or
 * CancelNew settles it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Scheduling;
using Buffers;
using ComponentExtensions;

namespace Experimentation
{
    internal abstract class InterceptingBindingList<T> : ItemBindingList<T>, ITypedList, IBindingSource, IFileDialogSettings, ICollectionProvider, IAdditionalStrings, IBindingListSource
        where T : class
    {
        /// <summary>
        /// The list passed to the constructor; every forwarding interface method casts this field,
        /// not the unwrapped inner list.
        /// </summary>
        private IBindingList sourceList;
        /// <summary>
        /// -1 means no pending new item. AddNewCore sets it, and EndNew or CancelNew clears it when
        /// called with the same index.
        /// </summary>
        private int newItemIndex = -1;
        /// <summary>
        /// Cache keyed by nested list instance, so repeated GetValue calls for the same nested list
        /// return the same wrapper; Dispose empties it.
        /// </summary>
        private Dictionary<IBindingList, InterceptingBindingList<T>> childLists = new Dictionary<IBindingList, InterceptingBindingList<T>>();
        /// <summary>
        /// True only while an InsertScope is open; during that time Reset notifications are dropped
        /// and EndNew skips the commit hook.
        /// </summary>
        private bool isFiringListChanged;
        /// <summary>
        /// True only for the duration of base.CancelNew, so derived code can tell a removal caused
        /// by cancelling a new item from an ordinary one.
        /// </summary>
        private bool isCancellingNew;

        /// <summary>
        /// The three Allow flags are copied from the source once, here; later changes on the source
        /// are not read again.
        /// </summary>
        public InterceptingBindingList(IBindingList y)
            : base(new IBindingList[] { y })
        {
            this.sourceList = y;
            AllowEdit = sourceList.AllowEdit;
            AllowNew = sourceList.AllowNew;
            AllowRemove = sourceList.AllowRemove;
        }

        #region 基类

        /// <summary>
        /// Disposes each cached child wrapper, and its key list too when that list is disposable,
        /// then clears the cache so a repeated call finds nothing to dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var item in childLists)
                {
                    if (item.Key is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                    item.Value.Dispose();
                }
                childLists.Clear();
            }

            base.Dispose(disposing);
        }

        protected virtual void OnAddingNew()
        {
        }

        protected virtual void OnNewItemAdded(IBindingList list, T item, int index)
        {
        }

        /// <summary>
        /// Calls AddNew on the innermost list directly and takes the new item to be the last one;
        /// with 3 items already present, newItemIndex becomes 3. The result is null if the added
        /// object is not a T.
        /// </summary>
        protected override object? AddNewCore()
        {
            OnAddingNew();
            T item = this.GetInnerList().AddNew() as T;
            this.newItemIndex = this.GetInnerList().Count - 1;
            OnNewItemAdded(this.GetInnerList(), item, this.newItemIndex);
            return item;
        }

        protected virtual void OnNewItemCommitted()
        {
        }

        /// <summary>
        /// Forwards to the inner ICancelAddNew only on the non-interceptor path, and always calls
        /// base.EndNew.
        /// </summary>
        public override void EndNew(int index)
        {
            if (!this.HasPropertyDescriptorInterceptor())
            {
                if (this.GetInnerList() is ICancelAddNew cancelAddNew)
                {
                    cancelAddNew.EndNew(index);
                }
            }
            // After AddNew has set index 3, EndNew(3) raises OnNewItemCommitted and resets the
            // index to -1, while EndNew(2) leaves the item pending.
            if (!this.IsFiringListChanged() && this.newItemIndex == index && this.newItemIndex != -1)
            {
                OnNewItemCommitted();
                this.newItemIndex = -1;
            }
            base.EndNew(index);
        }

        protected bool IsCancellingNew()
        {
            return this.isCancellingNew;
        }

        /// <summary>
        /// The cancel hook runs before base.CancelNew, and only when y matches the pending index;
        /// isCancellingNew is raised just around the base call.
        /// </summary>
        public override void CancelNew(int y)
        {
            if (this.newItemIndex == y && this.newItemIndex != -1)
            {
                OnNewItemCanceled();
                this.newItemIndex = -1;
            }
            this.isCancellingNew = true;
            base.CancelNew(y);
            this.isCancellingNew = false;
        }

        protected virtual void OnNewItemCanceled()
        {
        }        

        private bool IsFiringListChanged()
        {
            return this.isFiringListChanged;
        }

        #endregion
        #region 新增项和删除项时,处理数据
        #region 原生集合的属性值预处理功能

        /// <summary>
        /// The returned object raises isFiringListChanged until it is disposed; use it in a using
        /// block, as InsertItem and RemoveItem do.
        /// </summary>
        protected IDisposable BeginInsertScope()
        {
            return new InsertScope(this);
        }

        protected virtual void OnItemInserted(IBindingList list, T item, int index)
        {
        }

        /// <summary>
        /// Runs while the item is still in the inner list. Its return value reaches OnItemRemoved
        /// as oldObj, so derived classes can carry data across the removal.
        /// </summary>
        protected virtual object CaptureRemovedState(IBindingList list, T value, int index)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// On the non-interceptor path the inner list is changed directly and the hook runs
        /// afterwards; otherwise the base class does the insert inside an insert scope.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            if (!this.HasPropertyDescriptorInterceptor())
            {
                this.GetInnerList().Insert(index, item);
                this.OnItemInserted(this.GetInnerList(), item, index);
            }
            else
            {
                using (BeginInsertScope())
                {
                    // AllowNew is forced to true around the base call and then put back to its
                    // earlier value.
                    var allowNew = AllowNew;
                    AllowNew = true;
                    base.InsertItem(index, item);
                    AllowNew = allowNew;
                }
            }
        }

        protected virtual void OnItemRemoved(IBindingList list, T value, int index, object oldObj)
        {
        }

        /// <summary>
        /// On the direct path, an index at or past the inner count returns without doing anything.
        /// Otherwise the state is captured, the item removed, and the hook called with the original
        /// index.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if (!this.HasPropertyDescriptorInterceptor())
            {
                if (index >= this.GetInnerList().Count)
                {
                    return;
                }
                var removed = this.GetInnerList()[index] as T;
                object oldObj = CaptureRemovedState(this.GetInnerList(), removed, index);
                this.GetInnerList().RemoveAt(index);
                this.OnItemRemoved(this.GetInnerList(), removed, index, oldObj);
            }
            else
            {
                using (BeginInsertScope())
                {
                    // AllowRemove is forced to true around the base removal and then put back to
                    // its earlier value.
                    var allowRemove = AllowRemove;
                    AllowRemove = true;
                    base.RemoveItem(index);
                    AllowRemove = allowRemove;
                }
            }
        }

        #endregion
        #region 监听属性变更

        /// <summary>
        /// ownerComponent is used only when the wrapper is first created; later calls return the
        /// cached wrapper whatever owner they pass.
        /// </summary>
        private InterceptingBindingList<T> GetOrCreateChildList(IBindingList y, object ownerComponent)
        {
            if (!childLists.TryGetValue(y, out InterceptingBindingList<T> child))
            {
                child = this.CreateList(y, ownerComponent);
                childLists[y] = child;
            }
            return child;
        }

        /// <summary>
        /// Without an interceptor no notification is passed on. Reset is dropped while a scope is
        /// open, descriptor events carry a wrapped descriptor or are dropped when wrapping yields
        /// null, and all other change types pass through unchanged.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (!this.HasPropertyDescriptorInterceptor())
            {
                return;
            }

            switch (e.ListChangedType)
            {
                case ListChangedType.Reset:
                    if (this.IsFiringListChanged())
                    {
                        return;
                    }
                    break;
                case ListChangedType.PropertyDescriptorChanged:
                case ListChangedType.PropertyDescriptorAdded:
                case ListChangedType.PropertyDescriptorDeleted:
                    if (e.PropertyDescriptor != null)
                    {
                        var wrapped = WrapDescriptor(e.PropertyDescriptor, DescriptorReason.Default);
                        if (wrapped == null)
                        {
                            return;
                        }
                        e = new ListChangedEventArgs(e.ListChangedType, e.NewIndex, wrapped);
                    }

                    break;
            }

            base.OnListChanged(e);
        }

        #endregion

        #region 属性扩展

        /// <summary>
        /// Attributes returned here are appended to each wrapped descriptor's own attributes; null
        /// adds none.
        /// </summary>
        protected virtual Attribute[] GetExtraAttributes(PropertyDescriptor descriptor)
        {
            return null;
        }

        /// <summary>
        /// Descriptors for which WrapDescriptor returns null are left out, and AdjustDescriptors
        /// can then edit or reorder the list before the collection is built.
        /// </summary>
        private PropertyDescriptorCollection WrapDescriptors(PropertyDescriptorCollection descriptors, DescriptorReason reason)
        {
            List<PropertyDescriptor> list = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor descriptor in descriptors)
            {
                var wrapped = this.WrapDescriptor(descriptor, reason);
                if (wrapped != null)
                {
                    list.Add(wrapped);
                }
            }

            this.AdjustDescriptors(list);
            return new PropertyDescriptorCollection(list.ToArray());
        }

        /// <summary>
        /// By default every descriptor is wrapped; an override can return null to hide a property
        /// from both GetItemProperties and list-changed events.
        /// </summary>
        protected virtual PropertyDescriptor WrapDescriptor(PropertyDescriptor descriptor, DescriptorReason reason)
        {
            return new WrappedDescriptor(descriptor, this);
        }

        /// <summary>
        /// Called on the list of wrapped descriptors just before GetItemProperties returns it.
        /// </summary>
        protected virtual void AdjustDescriptors(List<PropertyDescriptor> list)
        {
        }

        #endregion

        #region ITypedList 的转辙

        /// <summary>
        /// Prefers the source's own ITypedList. Otherwise the element type comes from the first
        /// item, or, for an empty list, from the first generic argument of the nearest generic type
        /// in its base chain; a BindingList of Order gives Order. Only browsable properties are
        /// included.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            ITypedList? typedList = this.sourceList as ITypedList;
            if (typedList != null)
            {
                return this.WrapDescriptors(typedList.GetItemProperties(listAccessors), DescriptorReason.ListProperties);
            }

            var type = typeof(object);
            if (sourceList.Count > 0)
            {
                // A null first item yields a null type, which falls back to object below.
                type = sourceList[0]?.GetType();
            }
            else
            {
                var listType = sourceList.GetType();
                while (listType != null)
                {
                    if (listType.IsGenericType)
                    {
                        var args = listType.GetGenericArguments();
                        if (args.Length == 0)
                        {
                            break;
                        }
                        type = args[0];
                        break;
                    }
                    listType = listType.BaseType;
                }
            }

            return this.WrapDescriptors(TypeDescriptor.GetProperties(
                    componentType: type ?? typeof(object),
                    attributes: new Attribute[] { new BrowsableAttribute(true) }),
                DescriptorReason.ListProperties);
        }

        /// <summary>
        /// Gives an empty string when the source does not implement ITypedList.
        /// </summary>
        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            ITypedList? typedList = this.sourceList as ITypedList;
            if (typedList != null)
            {
                return typedList.GetListName(listAccessors);
            }
            return string.Empty;
        }

        #endregion

        #region 区域特性

        #region UITypeEditor

        /// <summary>
        /// Forwards to the source when it implements IBindingSource and returns null otherwise; the
        /// editor query methods below follow the same pattern with their own interfaces.
        /// </summary>
        public virtual IList GetValuesFor(string propertyId, object item)
        {
            IBindingSource? bindingSource = this.sourceList as IBindingSource;
            if (bindingSource != null)
            {
                return bindingSource.GetValuesFor(propertyId, item);
            }
            return null;
        }

        #endregion
        #region FileDialogGetFileUITypeEditor

        public string GetPreferredDirectoryToBrowseFor(string propertyId, object item)
        {
            IFileDialogSettings? settings = this.sourceList as IFileDialogSettings;
            if (settings != null)
            {
                return settings.GetPreferredDirectoryToBrowseFor(propertyId, item);
            }
            return null;
        }

        public string GetFileFilterFor(string propertyId, object item)
        {
            IFileDialogSettings? settings = this.sourceList as IFileDialogSettings;
            if (settings != null)
            {
                return settings.GetFileFilterFor(propertyId, item);
            }
            return null;
        }

        #endregion
        #region StringListUITypeEditor

        public object GetCollectionOf(string propertyId, object item)
        {
            ICollectionProvider? provider = this.sourceList as ICollectionProvider;
            if (provider != null)
            {
                return provider.GetCollectionOf(propertyId, item);
            }
            return null;
        }

        public string[] GetAdditionalStringOf(string propertyId, object item)
        {
            IAdditionalStrings? additional = this.sourceList as IAdditionalStrings;
            if (additional != null)
            {
                return additional.GetAdditionalStringOf(propertyId, item);
            }
            return null;
        }
        #endregion

        #endregion
        #region 内部辅助类

        /// <summary>
        /// Constructing the scope sets the owner's isFiringListChanged flag, and Dispose clears it.
        /// </summary>
        private class InsertScope : IDisposable
        {
            private InterceptingBindingList<T> owner;

            public InsertScope(InterceptingBindingList<T> owner)
            {
                this.owner = owner;
                this.owner.isFiringListChanged = true;
            }

            public void Dispose()
            {
                this.owner.isFiringListChanged = false;
            }
        }

        /// <summary>
        /// Default marks descriptors that come from list-changed events; ListProperties marks those
        /// built by GetItemProperties.
        /// </summary>
        protected enum DescriptorReason
        {
            Default,
            ListProperties
        }

        #endregion
        /// <summary>
        /// Factory for the child wrappers that GetOrCreateChildList caches for nested lists.
        /// </summary>
        protected abstract InterceptingBindingList<T> CreateList(IBindingList innerList, object ownerComponent);
        /// <summary>
        /// Exposes the inner list to an outer wrapper. Because GetInnerList reads this property
        /// from a source that is itself a wrapper, a chain of wrappers resolves to the innermost
        /// plain list.
        /// </summary>
        public IBindingList PropertyDescriptorInterceptorBindingList_CoreList => this.GetInnerList();

        /// <summary>
        /// Every direct add, insert and remove path goes through this list and not through
        /// sourceList.
        /// </summary>
        protected IBindingList GetInnerList()
        {
            IBindingListSource? source = this.sourceList as IBindingListSource;
            if (source != null)
            {
                return source.PropertyDescriptorInterceptorBindingList_CoreList;
            }
            return this.sourceList;
        }

        #region 属性描述
        /// <summary>
        /// Passes each member through to the wrapped descriptor except its attribute set and the
        /// values of nested lists.
        /// </summary>
        protected class WrappedDescriptor : PropertyDescriptor, IExtendedValueSetter
        {
            private PropertyDescriptor inner;
            private InterceptingBindingList<T> owner;

            public WrappedDescriptor(PropertyDescriptor descriptor, InterceptingBindingList<T> owner)
                : base(descriptor.Name, BuildAttributes(descriptor, owner))
            {
                this.inner = descriptor;
                this.owner = owner;
            }

            protected PropertyDescriptor GetInner()
            {
                return this.inner;
            }

            /// <summary>
            /// Static because it runs in the base constructor call before the fields are set; it
            /// still calls the owner's virtual GetExtraAttributes.
            /// </summary>
            private static Attribute[] BuildAttributes(PropertyDescriptor descriptor, InterceptingBindingList<T> owner)
            {
                List<Attribute> attributes = new List<Attribute>(descriptor.Attributes.Cast<Attribute>());
                var additional = owner.GetExtraAttributes(descriptor);
                if (additional != null)
                {
                    attributes.AddRange(additional);
                }
                return attributes.ToArray();
            }

            public override string DisplayName => GetInner().DisplayName;

            public override bool CanResetValue(object component)
            {
                return this.inner.CanResetValue(component);
            }

            public override Type ComponentType => inner.ComponentType;

            /// <summary>
            /// A nested IBindingList value is swapped for its cached child wrapper, so bindings on
            /// nested lists get the same interception; any other value is returned as is.
            /// </summary>
            public override object GetValue(object component)
            {
                object value = this.inner.GetValue(component);
                if (value is IBindingList innerList)
                {
                    return this.owner.GetOrCreateChildList(innerList, component);
                }
                return value;
            }

            public override bool IsReadOnly => this.inner.IsReadOnly;

            public override Type PropertyType => inner.PropertyType;

            public override void ResetValue(object component)
            {
                this.inner.ResetValue(component);
            }

            /// <summary>
            /// Routes through the three-argument overload with a null backup and discards its
            /// result.
            /// </summary>
            public override void SetValue(object component, object value)
            {
                SetValue(component, value, null);
            }

            /// <summary>
            /// Delegates to the inner descriptor's own extended setter when it has one, which lets
            /// nested WrappedDescriptors chain; otherwise it sets the value directly and returns
            /// null.
            /// </summary>
            public virtual object? SetValue(object component, object value, object backup)
            {
                if (this.inner is IExtendedValueSetter setter)
                {
                    return setter.SetValue(component, value, backup);
                }
                this.inner.SetValue(component, value);
                return null;
            }

            public override bool ShouldSerializeValue(object component)
            {
                return inner.ShouldSerializeValue(component);
            }

            public override TypeConverter Converter => this.inner.Converter;
        }

        #endregion
    }
}
