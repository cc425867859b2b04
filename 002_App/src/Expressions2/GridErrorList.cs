using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Expressions2
{
    /// <summary>
    /// Collection of errors
    /// </summary>
    /// <seealso cref="GalteZa.IErrors" />
    internal class GridErrorList : GalteZa.IErrors
    {
        private readonly App.Experiments.ModelSession session;

        private int changeCount;

        private readonly Support.NestingCounter changeSuspension;

        private readonly Support.NestingCounter resetSuspension;

        private bool resetPending;

        private readonly System.ComponentModel.BindingList<GridError> errors = new System.ComponentModel.BindingList<GridError>();

        private bool lookupDirty = true;

        private readonly System.Collections.Generic.Dictionary<PropertyGrid2.IGridObject, System.Collections.Generic.List<GridError>> errorsByObject = new System.Collections.Generic.Dictionary<PropertyGrid2.IGridObject, System.Collections.Generic.List<GridError>>();

        private readonly System.Collections.Generic.Dictionary<PropertyGrid2.IGridObject, System.Collections.Generic.List<GridError>> errorsByResolvedObject = new System.Collections.Generic.Dictionary<PropertyGrid2.IGridObject, System.Collections.Generic.List<GridError>>();

        private readonly System.Collections.Generic.HashSet<PropertyGrid2.IGridObject> pendingObjects = new System.Collections.Generic.HashSet<PropertyGrid2.IGridObject>();

        private readonly System.Collections.Generic.HashSet<ObjectPropertyKey> pendingItems = new System.Collections.Generic.HashSet<ObjectPropertyKey>();

        private readonly System.Collections.Generic.HashSet<PropertyGrid2.IGridObject> pendingRemovals = new System.Collections.Generic.HashSet<PropertyGrid2.IGridObject>();

        /// <summary>
        /// Initializes a new instance of the <see cref="GridErrorList"/> class.
        /// </summary>
        /// <param name="session">The session used for resolving shadow objects.</param>
        public GridErrorList(App.Experiments.ModelSession session)
        {
            // The session is kept so every lookup can swap an object for its session counterpart
            // via A(obj) before matching.
            this.session = session;
            // The list is shown read-only, so bound views cannot edit errors in place.
            this.errors.AllowEdit = false;

            // Nested SuspendChanges scopes share one counter, and pending work runs once, when the
            // outermost scope ends.
            this.changeSuspension = new Support.NestingCounter(this.OnChangeSuspensionEnded);
            // Nested SuspendResets scopes share one counter, so a deferred reset is applied only
            // when the outermost scope ends.
            this.resetSuspension = new Support.NestingCounter(this.OnResetSuspensionEnded);
        }

        /// <summary>
        /// Gets the binding list of errors.
        /// </summary>
        /// <returns>The <see cref="BindingList{T}"/>, will be non-<see langword="null"/>.</returns>
        public BindingList<GridError> GetItems()
        {
            return this.errors;
        }

        /// <summary>
        /// Adds an error to the collection.
        /// </summary>
        /// <param name="error">The error.</param>
        private void AddError(GridError error)
        {
            this.errors.Add(error);
            // changeCount is compared before and after a batch in ProcessPendingChanges to decide
            // whether a rebind is needed.
            this.changeCount++;

            System.Collections.Generic.List<GridError> objectErrors = null;
            if (!this.errorsByObject.TryGetValue(error.GetObject(), out objectErrors))
            {
                objectErrors = new System.Collections.Generic.List<GridError>();
                this.errorsByObject[error.GetObject()] = objectErrors;
            }
            objectErrors.Add(error);

            // The error is added to the flat list and the per-object map first, then to the
            // resolved map if its counterpart can be found now.
            this.AddToResolvedLookup(error);
        }

        /// <summary>
        /// Removes an error from the collection.
        /// </summary>
        /// <param name="error">The error.</param>
        private void RemoveError(GridError error)
        {
            // The lookups are cleared before the list removal, while the error is still in hand;
            // the order does not affect the result.
            this.RemoveFromLookups(error);
            this.errors.Remove(error);

            ++this.changeCount;
        }

        /// <summary>
        /// Removes an error from the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the error to remove.</param>
        private void RemoveErrorAt(int index)
        {
            // The error is read before RemoveAt so its lookup entries can still be found.
            GridError error = this.errors[index];
            this.RemoveFromLookups(error);
            this.errors.RemoveAt(index);

            ++this.changeCount;
        }

        /// <summary>
        /// Removes an error from the dictionaries.
        /// </summary>
        /// <param name="error">The error.</param>
        private void RemoveFromLookups(GridError error)
        {
            System.Collections.Generic.List<GridError> objectErrors = null;
            if (this.errorsByObject.TryGetValue(error.GetObject(), out objectErrors))
            {
                objectErrors.Remove(error);
                // Empty lists are dropped so a key exists only while that object has errors.
                if (objectErrors.Count == 0)
                {
                    this.errorsByObject.Remove(error.GetObject());
                }
            }

            // Errors without a resolved object were never put in the resolved map.
            if (error.ResolvedObject != null && this.errorsByResolvedObject.TryGetValue(error.ResolvedObject, out objectErrors))
            {
                objectErrors.Remove(error);
                if (objectErrors.Count == 0)
                {
                    this.errorsByResolvedObject.Remove(error.ResolvedObject);
                }
            }
        }

        /// <summary>
        /// Adds an error to the dictionary of object to subordinate errors, if applicable.
        /// </summary>
        /// <param name="error">The error.</param>
        private void AddToResolvedLookup(GridError error)
        {
            // This records whether the error was already resolved before this call, so it is never
            // added to the resolved map twice.
            PropertyGrid2.IGridObject previouslyResolved = error.ResolvedObject;

            // TryResolveObject returns true only when no counterpart exists yet. The lookup stays
            // dirty so a later UpdateSubordinateLookup tries again.
            if (error.TryResolveObject(this.session))
            {
                this.lookupDirty = true;
            }
            else if (previouslyResolved == null)
            {
                System.Collections.Generic.List<GridError> resolvedErrors = null;
                if (!this.errorsByResolvedObject.TryGetValue(error.ResolvedObject, out resolvedErrors))
                {
                    resolvedErrors = new System.Collections.Generic.List<GridError>();
                    this.errorsByResolvedObject[error.ResolvedObject] = resolvedErrors;
                }
                resolvedErrors.Add(error);
            }
        }

        /// <summary>
        /// Called to update subordinate object mapping.
        /// </summary>
        private void UpdateSubordinateLookup()
        {
            if (this.lookupDirty)
            {
                // The flag is cleared before the loop because AddToResolvedLookup sets it again
                // for any error that still cannot be resolved. The next call then retries only
                // those errors; resolved ones are skipped by the previouslyResolved check.
                this.lookupDirty = false;

                foreach (GridError error in this.errors)
                {
                    this.AddToResolvedLookup(error);
                }
            }
        }

        /// <summary>
        /// Gets an <see cref="System.Collections.Generic.IEnumerable{T}"/> for the errors associated
        /// with the specified object, subordinate or otherwise.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns><see cref="System.Collections.Generic.IEnumerable{T}"/> for the matching errors, will be non-<see langword="null"/>.</returns>
        private IEnumerable<GridError> GetErrors(PropertyGrid2.IGridObject obj)
        {
            // Resolution runs first so errors whose counterpart has just appeared are returned for
            // that counterpart.
            this.UpdateSubordinateLookup();

            System.Collections.Generic.List<GridError> matches = null;
            // An error can match as its own object or as the resolved counterpart of another
            // object, so both maps are searched. This is a lazy iterator, so callers must not
            // remove errors while still enumerating it.
            if (this.errorsByObject.TryGetValue(obj, out matches))
            {
                foreach (GridError error in matches)
                {
                    yield return error;
                }
            }

            if (this.errorsByResolvedObject.TryGetValue(obj, out matches))
            {
                foreach (GridError error in matches)
                {
                    yield return error;
                }
            }
        }

        /// <summary>
        /// Resets the internal collection, removing all errors and ignoring any involving already processed objects.
        /// </summary>
        public void ClearItems()
        {
            // Remove all of the existing errors
            this.errors.Clear();

            // Reset all of the dictionaries.
            this.errorsByObject.Clear();
            // Resolved links are kept on each GridError, not only in this map; only errors created
            // after the clear start unresolved.
            this.errorsByResolvedObject.Clear();

            // Ensure that no shadows resolved.
            this.lookupDirty = true;
        }

        /// <summary>
        /// Indicates that an object has been processed.
        /// </summary>
        /// <param name="obj">The object.</param>
        public void RemoveObjectErrors(PropertyGrid2.IGridObject obj)
        {
            // Remove any key for the object and any matching values on the asynchronous lists.
            this.pendingObjects.Remove(obj);
            // A deferred validation queued for this object would otherwise add its errors back
            // when suspension ends.
            this.pendingItems.RemoveWhere(item => ReferenceEquals(item.GetObject(), obj));

            // Remove any errors for this object and any subordinate properties.
            this.RemoveErrorsFor(this.session.ResolveForView(obj) ?? obj);
        }

        /// <summary>
        /// Removes any errors related to this object, or any object it contains, if it is a container.
        /// </summary>
        /// <param name="obj">The specified grid property object.</param>
        private void RemoveErrorsFor(PropertyGrid2.IGridObject obj)
        {
            // Remove any errors from any subordinate objects.
            PropertyGrid.TreeItemList gridItems = new PropertyGrid.TreeItemList();
            // Children are walked first, so nested objects and substitute objects lose their
            // errors along with the container.
            obj.GetGridPropertyItemList(gridItems, null);

            // Iterate over all of the child items, processing any that are gridizable.
            foreach (PropertyGrid.TreeItem propertyItem in gridItems)
            {
                // Only items with a validator can hold nested objects; other items are leaf
                // properties.
                if (propertyItem.Validator() != null)
                {
                    PropertyGrid2.IGridObjectCollection children = propertyItem.Validator().GetChildren();
                    if (children != null)
                    {
                        foreach (PropertyGrid2.IGridObject child in children)
                        {
                            this.RemoveErrorsFor(child);
                        }
                    }

                    // Substitute objects are separate from GetChildren, so both sources are
                    // walked.
                    if (propertyItem.Validator() is PropertyGrid2.ISubordinateGridObjects subordinates &&
                        subordinates.SubordinatePropertyGridObjects != null)
                    {
                        foreach (PropertyGrid2.IGridObject child in subordinates.SubordinatePropertyGridObjects)
                        {
                            this.RemoveErrorsFor(child);
                        }
                    }
                }
            }

            // While changes are suspended, every object in the tree is queued.
            // ProcessPendingChanges removes their errors in one batch later.
            if (this.changeSuspension.IsActive)
            {
                this.pendingRemovals.Add(obj);
                return;
            }

            // Ensure that any changed/added initialization errors are applied.
            this.UpdateSubordinateLookup();

            // The loop runs backward so RemoveErrorAt does not shift indexes that have not been
            // visited yet.
            for (int index = this.errors.Count - 1; index >= 0; --index)
            {
                if (this.errors[index].MatchesObject(obj, this.session))
                {
                    this.RemoveErrorAt(index);
                }
            }
        }

        /// <summary>
        /// Suspends processing of error changes until the returned scope is disposed.
        /// </summary>
        /// <returns>An <c>IDisposable</c> which will process the pending changes if <c>Dispose</c> is called,
        /// will be non-<see langword="null"/>.</returns>
        public System.IDisposable SuspendChanges()
        {
            // Validation calls made while the scope is open are queued and replayed by
            // ProcessPendingChanges.
            return this.changeSuspension.CreateScope();
        }

        /// <summary>
        /// Called when [processing suspended].
        /// </summary>
        private void ProcessPendingChanges()
        {
            // changeCount is saved so adds and removals during the batch can be detected even when
            // no ProcessObject call reports a change.
            int previousCount = this.changeCount;
            // Per-item notifications are muted during the batch; one ResetBindings at the end
            // replaces them.
            this.errors.RaiseListChangedEvents = false;

            // Remove any errors that have cleared.
            this.RemoveResolvedItems();

            // Ensure that any changed/added initialization errors are applied.
            this.UpdateSubordinateLookup();

            // Now iterate over all of the items in reverse order, using RemoveAt
            // to adjust the index within the list.
            for (int index = this.errors.Count - 1; index >= 0; --index)
            {
                if (this.errors[index].MatchesAnyObject(this.pendingRemovals, this.session))
                {
                    this.RemoveErrorAt(index);
                }
            }
            this.pendingRemovals.Clear();

            // Process any asynchronous additions/changes to the error list.
            bool errorsChanged = false;
            foreach (PropertyGrid2.IGridObject obj in this.pendingObjects)
            {
                // Queued objects are mapped to their session counterpart here, not when they are
                // queued, so the mapping current at the end of the batch is used.
                if (this.ProcessObject(this.session.ResolveForView(obj) ?? obj, notifyChanges: false))
                {
                    errorsChanged = true;
                }
            }
            this.pendingObjects.Clear();

            // Process any async for gridized properties.
            foreach (ObjectPropertyKey key in this.pendingItems)
            {
                if (this.ProcessItem(this.session.ResolveForView(key.GetObject()) ?? key.GetObject(), key.GetItemProperties(), notifyChanges: false))
                {
                    errorsChanged = true;
                }
            }
            this.pendingItems.Clear();

            // ResetBindings would send nothing while events are muted, so they are turned back on
            // first.
            this.errors.RaiseListChangedEvents = true;
            if (errorsChanged || this.changeCount != previousCount)
            {
                // Rebinding
                this.errors.ResetBindings();
            }
        }

        /// <summary>
        /// Suspends item change notifications until the returned scope is disposed.
        /// </summary>
        /// <returns>An <see cref="IDisposable"/> which will reset the bindings if needed when <see cref="IDisposable.Dispose"/>
        /// is called, will be non-<see langword="null"/>.</returns>
        public System.IDisposable SuspendResets()
        {
            return this.resetSuspension.CreateScope();
        }

        /// <summary>
        /// Called when [errors collection suspension ends].
        /// </summary>
        private void ApplyPendingReset()
        {
            // The reset runs only if at least one item change was deferred; the flag is cleared
            // either way.
            if (this.resetPending)
            {
                this.errors.ResetBindings();
            }
            this.resetPending = false;
        }

        /// <summary>
        /// Called when [collection changed].
        /// </summary>
        /// <param name="error">The error.</param>
        private void OnErrorChanged(GridError error)
        {
            // While resets are suspended, per-item events are merged into one ResetBindings when
            // the scope ends.
            if (this.resetSuspension.IsActive)
            {
                this.resetPending = true;
                return;
            }

            // ResetItem needs the current index, since removals shift positions.
            this.errors.ResetItem(this.errors.IndexOf(error));
        }

        /// <summary>
        /// Sets an error for specified object, removing or adding as necessary.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="removeClearedErrors">if set to <see langword="true" />, first removes errors whose text has cleared.</param>
        /// <param name="notifyChanges">if set to <see langword="true" />, raises change notifications for updated errors.</param>
        /// <returns><see langword="true" /> if errors changed and requested a list reset, otherwise <see langword="false" />.</returns>
        public bool ValidateObject(PropertyGrid2.IGridObject obj, bool removeClearedErrors = true, bool notifyChanges = true)
        {
            // A null object is ignored and reports no change.
            if (obj == null)
            {
                return false;
            }

            if (this.changeSuspension.IsActive)
            {
                // An object queued again for validation overrides an earlier queued removal of the
                // same object.
                this.pendingObjects.Add(obj);
                this.pendingRemovals.Remove(obj);
                return false;
            }

            // ValidateAll passes false because it has already removed the cleared errors itself.
            if (removeClearedErrors)
            {
                this.RemoveResolvedItems();
            }

            return this.ProcessObject(this.session.ResolveForView(obj) ?? obj, notifyChanges);
        }

        /// <summary>
        /// Sets an error for specified object, removing or adding as necessary.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="notifyChanges">if set to <see langword="true" />, raises change notifications for updated errors.</param>
        /// <returns><see langword="true" /> if errors changed and requested a list reset, otherwise <see langword="false" />.</returns>
        private bool ProcessObject(PropertyGrid2.IGridObject obj, bool notifyChanges = true)
        {
            // This becomes true when any existing error for this object or a nested one is
            // updated. Newly added errors do not set it; they are counted in changeCount.
            bool requestBindingRefresh = false;

            PropertyGrid.TreeItemList gridItems = new PropertyGrid.TreeItemList();
            if (obj != null)
            {
                // With a null object, the item list stays empty, so nothing is validated or added.
                obj.GetGridPropertyItemList(gridItems, null);
            }

            // Iterate over all of the child items, processing any that are gridizable.
            foreach (PropertyGrid.TreeItem propertyItem in gridItems)
            {
                if (propertyItem.Validator() != null)
                {
                    PropertyGrid2.IGridObjectCollection children = propertyItem.Validator().GetChildren();
                    if (children != null)
                    {
                        foreach (PropertyGrid2.IGridObject child in children)
                        {
                            // Nested objects are processed first, so their errors are up to date
                            // before this object is merged.
                            if (this.ProcessObject(child, notifyChanges))
                            {
                                requestBindingRefresh = true;
                            }
                        }
                    }

                    if (propertyItem.Validator() is PropertyGrid2.ISubordinateGridObjects subordinates &&
                        subordinates.SubordinatePropertyGridObjects != null)
                    {
                        foreach (PropertyGrid2.IGridObject child in subordinates.SubordinatePropertyGridObjects)
                        {
                            if (this.ProcessObject(child, notifyChanges))
                            {
                                requestBindingRefresh = true;
                            }
                        }
                    }
                }
            }

            // Remove all of the child items not gridizable, needed to avoid
            // recursively calling GetChildren for each, as that can cause the
            // whole model to rebuild and can be insanely bad for perf.
            _ = gridItems.RemoveAll(static item => item.ErrorText() == null || !item.IsActive());

            // Ensure that any changed/added initialization errors are applied.
            this.UpdateSubordinateLookup();

            // Now that all of the subordinates have been vetted, process this object.
            foreach (GridError error in this.GetErrors(obj))
            {
                // Update the list and add the item to update the table.
                error.MergeItemProperties(gridItems);

                // Request a rebind.
                requestBindingRefresh = true;

                if (notifyChanges)
                {
                    // raise the collection changed event
                    this.OnErrorChanged(error);
                }
            }

            // Anything left in the controls list is a new error
            gridItems.ForEach(item => this.AddError(new GridError(obj, item)));
            // Items still in gridItems are new errors and are attached to this object, not to a
            // nested one.
            return requestBindingRefresh;
        }

        /// <summary>
        /// Reevaluates the errors in the collection.
        /// </summary>
        public void ValidateAll()
        {
            // Remove all of the cleared errors.
            this.RemoveResolvedItems();

            // Get a copy of the error.
            GridError[] snapshot = this.errors.ToArray();

            bool requestRebind = false;
            foreach (GridError error in snapshot)
            {
                // Errors whose object is already queued for removal are skipped, so validating
                // them does not cancel that queued removal.
                if (this.changeSuspension.IsActive && error.MatchesAnyObject(this.pendingRemovals, this.session))
                {
                    continue;
                }
                // Notifications are off here; a single ResetBindings below covers the whole pass.
                if (this.ValidateObject(error.GetObject(), false, false))
                {
                    requestRebind = true;
                }
            }

            // If we had shadow errors, refresh.
            if (requestRebind)
            {
                this.errors.ResetBindings();
            }
        }

        /// <summary>
        /// Determines whether the specified object has errors.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns><see langword="true" /> if the specified object has errors, otherwise <see langword="false" />.</returns>
        public bool HasErrors(PropertyGrid2.IGridObject obj)
        {
            PropertyGrid2.IGridObject resolved = this.session.ResolveForView(obj) ?? obj;
            this.UpdateSubordinateLookup();
            // GetErrors also returns errors stored under this object as a resolved counterpart, so
            // those count too.
            return this.GetErrors(resolved).Any();
        }

        /// <summary>
        /// Sets an error for the specified object and viewer control.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="gridItemProperties">The control information.</param>
        /// <returns>Returns <see langword="true" /> if errors changed and requested a list reset,
        /// otherwise <see langword="false" />.</returns>
        public bool ValidateItem(PropertyGrid2.IGridObject obj, PropertyGrid.TreeItem gridItemProperties)
        {
            if (this.changeSuspension.IsActive)
            {
                // The key compares object and item by reference, so queuing the same pair twice
                // stores it once.
                this.pendingItems.Add(new ObjectPropertyKey(obj, gridItemProperties));
                this.pendingRemovals.Remove(obj);
                return false;
            }

            // Objects are mapped to their session counterpart only when the call is not deferred;
            // deferred ones are mapped during ProcessPendingChanges.
            obj = this.session.ResolveForView(obj) ?? obj;
            return this.ProcessItem(obj, gridItemProperties, true);
        }

        /// <summary>
        /// Sets an error for the specified object and viewer control.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="gridItemProperties">The control information.</param>
        /// <param name="notifyChanges">if set to <see langword="true" />, raises change notifications for updated errors.</param>
        /// <returns>Returns <see langword="true" /> if errors changed and requested a list reset,
        /// otherwise <see langword="false" />.</returns>
        private bool ProcessItem(PropertyGrid2.IGridObject obj, PropertyGrid.TreeItem gridItemProperties, bool notifyChanges = true)
        {
            // Only the first matching error is handled. The method returns right after a removal,
            // so the lazy GetErrors enumeration never continues over a changed list.
            foreach (GridError error in this.GetErrors(obj))
            {
                if (error.MatchesObjectAndItem(obj, gridItemProperties, this.session))
                {
                    bool shouldRequestListReset = false;
                    // A matched error whose text has cleared is removed. Its removal is counted in
                    // changeCount but reported here as false.
                    if (error.ErrorText == null)
                    {
                        this.RemoveError(error);
                    }
                    else
                    {
                        if (notifyChanges)
                        {
                            // raise the collection changed event
                            this.OnErrorChanged(error);
                        }
                        shouldRequestListReset = true;
                    }
                    return shouldRequestListReset;
                }
            }

            // Inactive items and items with no error text never create an error.
            if (gridItemProperties != null && gridItemProperties.ErrorText() != null && gridItemProperties.IsActive())
            {
                // Add a new error.
                this.AddError(new GridError(obj, gridItemProperties));
            }

            return false;
        }

        /// <summary>
        /// Removes all errors whose error text has cleared from the collection.
        /// </summary>
        public void RemoveResolvedItems()
        {
            // The loop runs backward so removals do not skip the next item.
            for (int index = this.errors.Count - 1; index >= 0; index--)
            {
                if (this.errors[index].ErrorText == null)
                {
                    this.RemoveErrorAt(index);
                }
            }
        }

        /// <summary>
        /// Gets table index of the error item for the property item.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="properties">The control information.</param>
        /// <returns>Index of the item, or -1.</returns>
        public int IndexOfItem(PropertyGrid2.IGridObject obj, PropertyGrid.TreeItem properties)
        {
            PropertyGrid2.IGridObject resolved = this.session.ResolveForView(obj) ?? obj;
            this.UpdateSubordinateLookup();
            // This is a linear scan; the index is taken from the shared list so it matches the
            // rows shown in the grid.
            foreach (GridError item in this.errors)
            {
                if (item.MatchesObjectAndItem(resolved, properties, this.session))
                {
                    return this.errors.IndexOf(item);
                }
            }

            return -1;
        }

        /// <summary>
        /// The IErrors indexer and enumerators expose the same list as GetItems.
        /// </summary>
        GalteZa.IError GalteZa.IDorvetecCollection<GalteZa.IError>.this[int index] => this.errors[index];

        System.Collections.Generic.IEnumerator<GalteZa.IError> System.Collections.Generic.IEnumerable<GalteZa.IError>.GetEnumerator()
        {
            return new CastingEnumerator<GridError, GalteZa.IError>(this.errors);
        }

        /// <summary>
        /// Gets the total number of errors.
        /// </summary>
        public int Count => this.errors.Count;

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.errors.GetEnumerator();
        }

        private void OnChangeSuspensionEnded()
        {
            this.ProcessPendingChanges();
        }

        private void OnResetSuspensionEnded()
        {
            this.ApplyPendingReset();
        }

        /// <summary>
        /// Represents a pair of objects for initialization errors.
        /// </summary>
        private readonly struct ObjectPropertyKey : System.IEquatable<ObjectPropertyKey>
        {
            /// <summary>
            /// The object.
            /// </summary>
            private readonly PropertyGrid2.IGridObject targetObject;

            /// <summary>
            /// The grid control item.
            /// </summary>
            private readonly PropertyGrid.TreeItem itemProperties;

            /// <summary>
            /// Initializes a new instance of the <see cref="ObjectPropertyKey"/> struct.
            /// </summary>
            /// <param name="obj">The object.</param>
            /// <param name="gridItemProperties">The grid item properties.</param>
            public ObjectPropertyKey(PropertyGrid2.IGridObject obj, PropertyGrid.TreeItem gridItemProperties)
            {
                this.targetObject = obj;
                this.itemProperties = gridItemProperties;
            }

            /// <summary>
            /// Gets the target object.
            /// </summary>
            /// <returns>The target object.</returns>
            public readonly PropertyGrid2.IGridObject GetObject()
            {
                return this.targetObject;
            }

            /// <summary>
            /// Gets the properties.
            /// </summary>
            /// <returns>The <see cref="PropertyGrid.TreeItem"/>.</returns>
            public readonly PropertyGrid.TreeItem GetItemProperties()
            {
                return this.itemProperties;
            }

            /// <summary>
            /// Equalses the specified other.
            /// </summary>
            /// <param name="other">The other.</param>
            /// <returns><see langword="true" /> if equal, <see langword="false" /> if not.</returns>
            public bool Equals(ObjectPropertyKey other)
            {
                // Keys are equal only for the very same object and item instances.
                return ReferenceEquals(this.GetObject(), other.GetObject()) &&
                    ReferenceEquals(this.GetItemProperties(), other.GetItemProperties());
            }

            /// <summary>
            /// Gets the hash code.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                // Example: with object hash 5 and item hash 7, the result is (17*31+5)*31+7 =
                // 16499. A null part is left out of the sum.
                int hash = 17;
                if (this.GetObject() != null)
                {
                    hash = hash * 31 + this.GetObject().GetHashCode();
                }
                if (this.GetItemProperties() != null)
                {
                    hash = hash * 31 + this.GetItemProperties().GetHashCode();
                }
                return hash;
            }

            /// <summary>
            /// Equalses the specified other.
            /// </summary>
            /// <param name="other">The other.</param>
            /// <returns><see langword="true" /> if equal, <see langword="false" /> if not.</returns>
            public override bool Equals(object other)
            {
                return this.Equals((ObjectPropertyKey)other);
            }
        }
    }
}
