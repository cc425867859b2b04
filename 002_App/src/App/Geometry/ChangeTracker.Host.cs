namespace App.Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using App.Tools;
    using Behaviors;
    using DorvetecTypes;

    /// <summary>
    /// The part of a drawing that a view showing it uses: the display made for each item while
    /// the drawing is shown, keys that identify items across removal and return, and scopes that
    /// hold back notices, redraws and selection changes while many things change at once.
    /// </summary>
    internal partial class ChangeTracker
    {
        #region Nested types

        /// <summary>
        /// Follows the clock of a run and moves the animation time of the drawing with it; the
        /// step is the simulated time between two updates.
        /// </summary>
        public sealed class AnimationClock
        {
            private readonly ChangeTracker owner;
            private DateTime? lastTime;

            public AnimationClock(ChangeTracker owner)
            {
                this.owner = owner;
            }

            public DateTime? LastTime => lastTime;

            public void Update(Constraints.Calendar clock)
            {
                if (clock == null)
                {
                    return;
                }
                DateTime now = clock.CurrentTime();
                double stepSeconds = lastTime.HasValue ? Math.Max(0.0, (now - lastTime.Value).TotalSeconds) : 0.0;
                lastTime = now;
                owner.SetAnimationTime(now, stepSeconds);
            }

            /// <summary>
            /// Forgets the last time, so the next update starts with a step of zero.
            /// </summary>
            public void Reset()
            {
                lastTime = null;
            }
        }

        #endregion

        #region Fields

        private readonly Dictionary<IDisplayContainer, DisplayInstance> displays = new Dictionary<IDisplayContainer, DisplayInstance>();
        private readonly Dictionary<object, string> objectKeys = new Dictionary<object, string>();
        private readonly HashSet<IDisplayContainer> pendingRedraws = new HashSet<IDisplayContainer>();
        private int updateSuspensions;
        private int redrawSuspensions;
        private int selectionSuspensions;
        private bool updatesHeldBack;
        private AnimationClock animationClock;

        #endregion

        #region Displays

        /// <summary>
        /// The displays made for the items while the drawing is shown.
        /// </summary>
        public IEnumerable<DisplayInstance> Displays()
        {
            return displays.Values.ToList();
        }

        /// <summary>
        /// The display made for the item, or null while it has none.
        /// </summary>
        public DisplayInstance GetDisplay(IDisplayContainer item)
        {
            DisplayInstance display;
            return item != null && displays.TryGetValue(item, out display) ? display : null;
        }

        /// <summary>
        /// Number of vertices the item's display was made with: those of the item's handles.
        /// </summary>
        public int GetVertexCount(IDisplayContainer item)
        {
            return GetDisplay(item) == null ? 0 : item.Handles?.Count ?? 0;
        }

        /// <summary>
        /// Makes the item's display again from the item, when the drawing is shown; while redraws
        /// are held back the item waits for the end of the scope.
        /// </summary>
        public void Refresh(IDisplayContainer item)
        {
            if (item == null)
            {
                return;
            }
            if (redrawSuspensions > 0)
            {
                pendingRedraws.Add(item);
                return;
            }
            RemoveDisplay(item);
            if (Display != null && ExistingObjects.Contains(item))
            {
                displays[item] = item.CreateDisplayInstance(Display, this, CreateReasonFor(item), Vector3.ZERO);
            }
        }

        /// <summary>
        /// The item must be drawn again; its change is recorded for the listeners.
        /// </summary>
        public void Invalidate(IPositionable item)
        {
            IDisplayContainer container = item as IDisplayContainer;
            if (container == null)
            {
                return;
            }
            NotifyChanged(container, ChangeKind.Redraw, true);
            Refresh(container);
        }

        /// <summary>
        /// Draws the item again in full (its display is remade), as after its vertices changed.
        /// </summary>
        public void RedrawObject(IDisplayContainer item, object reason)
        {
            Refresh(item);
            NotifyChanged(item, ChangeKind.Graphics, true);
        }

        /// <summary>
        /// Applies an edit to the item and records it as a change of the item's graphics.
        /// </summary>
        public void NotifyChanged(IDisplayContainer item, Action<IDisplayContainer> edit)
        {
            if (edit != null)
            {
                edit(item);
            }
            NotifyChanged(item, ChangeKind.Graphics, true);
        }

        /// <summary>
        /// Takes the item's display away; the item stays in the drawing.
        /// </summary>
        public void RemoveDisplay(IDisplayContainer item)
        {
            DisplayInstance display;
            if (item != null && displays.TryGetValue(item, out display))
            {
                displays.Remove(item);
                display.DestroyGraphics(null);
            }
            pendingRedraws.Remove(item);
        }

        /// <summary>
        /// Brings the displays in line with the items: items without a display get one, displays
        /// whose item left are taken away, the changed items (or, with rebuild, all items) are
        /// made again, and with redrawChanged the changes are told to the listeners.
        /// </summary>
        public void SynchronizeObjects(IEnumerable<ChangedItem> changedItems, bool? selectChanged, bool rebuild, bool redrawChanged)
        {
            List<IDisplayContainer> existing = ExistingObjects.ToList();
            foreach (IDisplayContainer item in displays.Keys.Except(existing).ToList())
            {
                RemoveDisplay(item);
            }
            List<IDisplayContainer> changed = changedItems == null ? new List<IDisplayContainer>() : changedItems.Select(change => change.Object).Where(item => item != null).Distinct().ToList();
            foreach (IDisplayContainer item in existing)
            {
                if (rebuild || !displays.ContainsKey(item) || changed.Contains(item))
                {
                    Refresh(item);
                }
            }
            if (selectChanged == true && changed.Count > 0)
            {
                Select(changed);
            }
            if (redrawChanged && changed.Count > 0)
            {
                foreach (IDisplayContainer item in changed)
                {
                    NotifyChanged(item, ChangeKind.Redraw, false);
                }
                NotifyChanged(null, ChangeKind.Redraw, true);
            }
        }

        /// <summary>
        /// Whether the items' surface decorations are drawn: only while the drawing is shown.
        /// </summary>
        public bool ShowDecorations()
        {
            return Display != null;
        }

        #endregion

        #region Removal

        /// <summary>
        /// Takes the item out of the drawing; false when it was not in it.
        /// </summary>
        public bool DeleteObject(IDisplayContainer item, bool notifyListeners)
        {
            bool removed = NotifyDeleted(item, DeleteKind.Removed);
            if (removed && !notifyListeners)
            {
                pendingChanges.Clear();
            }
            return removed;
        }

        /// <summary>
        /// Takes the item out with the item it is attached to and keeps what it takes to put it
        /// back under the same key.
        /// </summary>
        public Textures.RemovalRecord DetachObject(IDisplayContainer item, DeleteKind kind)
        {
            string key = GetAssignedObjectKey(item);
            objectKeys.Remove(item);
            if (item != null && items.Contains(item))
            {
                OnObjectRemoving(item, kind);
                items.Remove(item);
                selection.Remove(item);
                pendingChanges.RemoveAll(change => change.Object == item);
                RemoveDisplay(item);
                OnObjectRemoved(item, kind);
            }
            return new Textures.ObjectRemovalRecord(item, key, null);
        }

        /// <summary>
        /// Runs after the item left the drawing and its display was taken away.
        /// </summary>
        protected virtual void OnObjectRemoved(IDisplayContainer item, DeleteKind kind)
        {
            InvalidateSymbol();
        }

        #endregion

        #region Keys

        /// <summary>
        /// Gives the item the key it had before it was removed; a null key forgets it.
        /// </summary>
        public void SetObjectKey(object item, string key)
        {
            if (item == null)
            {
                return;
            }
            if (key == null)
            {
                objectKeys.Remove(item);
            }
            else
            {
                objectKeys[item] = key;
            }
        }

        /// <summary>
        /// The key given with SetObjectKey, or null.
        /// </summary>
        public string GetAssignedObjectKey(object item)
        {
            string key;
            return item != null && objectKeys.TryGetValue(item, out key) ? key : null;
        }

        #endregion

        #region Scopes

        public bool AreUpdatesSuspended()
        {
            return updateSuspensions > 0;
        }

        /// <summary>
        /// Change notices are kept until the scope ends and then told at once.
        /// </summary>
        public IDisposable SuspendUpdates()
        {
            BeginBatch();
            return Support.NestingCounter.RunScoped(() => { }, EndBatch);
        }

        /// <summary>
        /// Displays asked to be made again are made once, when the scope ends.
        /// </summary>
        public IDisposable SuspendRedraw()
        {
            redrawSuspensions++;
            return Support.NestingCounter.RunScoped(() => { }, ResumeRedraw);
        }

        private void ResumeRedraw()
        {
            if (redrawSuspensions == 0)
            {
                return;
            }
            redrawSuspensions--;
            if (redrawSuspensions == 0)
            {
                foreach (IDisplayContainer item in pendingRedraws.ToList())
                {
                    pendingRedraws.Remove(item);
                    Refresh(item);
                }
            }
        }

        public void BeginBatch()
        {
            updateSuspensions++;
        }

        /// <summary>
        /// Ends a batch; the last one tells the listeners of the changes held back.
        /// </summary>
        public void EndBatch()
        {
            if (updateSuspensions == 0)
            {
                return;
            }
            updateSuspensions--;
            if (updateSuspensions == 0 && (pendingChanges.Count > 0 || updatesHeldBack))
            {
                updatesHeldBack = false;
                RaiseModelEntityChanged(pendingChanges.ToList());
            }
        }

        /// <summary>
        /// While suspended, the selection keeps items that leave the drawing; ResumeSelection drops
        /// them.
        /// </summary>
        public void SuspendSelection()
        {
            selectionSuspensions++;
        }

        public void ResumeSelection()
        {
            if (selectionSuspensions == 0)
            {
                return;
            }
            selectionSuspensions--;
            if (selectionSuspensions == 0)
            {
                selection.RemoveAll(item => !items.Contains(item));
            }
        }

        /// <summary>
        /// Marks the drawing changed so that the change is told when the current batch ends, as
        /// an undo point.
        /// </summary>
        public void RecordForUndo()
        {
            if (updateSuspensions > 0)
            {
                updatesHeldBack = true;
            }
            else
            {
                RaiseModelEntityChanged(null);
            }
        }

        #endregion

        #region Selection and animation

        /// <summary>
        /// The selected items, in selection order, as an item set.
        /// </summary>
        public Decorations.ItemSet Selection()
        {
            Decorations.ItemSet set = new Decorations.ItemSet(this);
            foreach (IDisplayContainer item in selection)
            {
                set.Items().Add(item);
            }
            return set;
        }

        /// <summary>
        /// Items are shown highlighted while they are selected.
        /// </summary>
        public bool GetHighlight(IDisplayContainer item)
        {
            return item != null && selection.Contains(item);
        }

        public AnimationClock AnimationTimeline()
        {
            if (animationClock == null)
            {
                animationClock = new AnimationClock(this);
            }
            return animationClock;
        }

        #endregion
    }
}
