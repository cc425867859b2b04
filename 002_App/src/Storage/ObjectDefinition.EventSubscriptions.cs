/*
 * Subscribes, unsubscribes and raises the handler lists that an ObjectDefinition keeps in its
 * delegate fields. Each Add or Remove method swaps its field with a compare-and-swap loop, so a
 * subscription made on another thread at the same moment is not lost. Each Raise method passes its
 * arguments to whatever list is stored at that moment. RaiseArrived first rescales and moves every
 * attached object around its parent, then notifies. RaiseItemAdded and RaiseItemRemoved also pass
 * the step to dependent models through a scope object, and RaiseItemAdded can be suppressed
 * entirely.
 */
using App.Inventory;
using Definitions;
using ModelElements;
using Nodes;
using Properties2;
using PropertyGrid;
using Schedules;
using GalteZa;
using System;
using System.Threading;
using Tables;
using Textures;

namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// Takes handler off the LinkRemoved list, which is the field this method edits whatever
        /// its name says. The loop reads the field, builds a new list without handler, and
        /// publishes it only if the field still holds the list it read. Otherwise it retries with
        /// the newer list.
        /// </summary>
        public void RemoveElementMoved(EventHandler<ResetArgs> handler)
        {
            // Snapshot of the current list. It may be null when nothing is subscribed, and
            // Delegate.Remove accepts that.
            EventHandler<ResetArgs> current = this.LinkRemoved;
            EventHandler<ResetArgs> eventHandler;
            do
            {
                eventHandler = current;
                // Delegate.Remove removes only the last occurrence of handler. It returns the
                // source unchanged when handler is absent and null when the list becomes empty.
                // For example, [A, H, H] minus H gives [A, H], and [H] minus H gives null.
                EventHandler<ResetArgs> value = (EventHandler<ResetArgs>)Delegate.Remove(value: handler, source: eventHandler);
                // CompareExchange writes value only if LinkRemoved still equals the snapshot, and
                // it always returns what the field held before the call.
                current = Interlocked.CompareExchange(ref this.LinkRemoved, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Appends handler to LinkReplaced, the same field RemoveElementRenamed edits, so the two
        /// methods form a pair. For example, if the field holds A but another thread stores B
        /// before the swap, CompareExchange returns B, the loop runs again, and the result is [B,
        /// H].
        /// </summary>
        public void AddElementRenamed(EventHandler<ResetArgs> handler)
        {
            EventHandler<ResetArgs> current = this.LinkReplaced;
            EventHandler<ResetArgs> eventHandler;
            do
            {
                eventHandler = current;
                // Combining null with handler yields handler itself. New handlers go at the end,
                // so they run in subscription order, and subscribing the same handler twice makes
                // it run twice.
                EventHandler<ResetArgs> value = (EventHandler<ResetArgs>)Delegate.Combine(eventHandler, handler);
                current = Interlocked.CompareExchange(ref this.LinkReplaced, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Reverses AddElementRenamed on LinkReplaced. Removing a handler that was never added
        /// writes back the same list and ends after one pass.
        /// </summary>
        public void RemoveElementRenamed(EventHandler<ResetArgs> handler)
        {
            EventHandler<ResetArgs> current = this.LinkReplaced;
            EventHandler<ResetArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<ResetArgs> value = (EventHandler<ResetArgs>)Delegate.Remove(value: handler, source: eventHandler);
                current = Interlocked.CompareExchange(ref this.LinkReplaced, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// One of several AddArrived overloads that differ only in the delegate type of handler.
        /// This one feeds transferredHandlers, which RaiseTransferred invokes. Passing a method
        /// group may need a cast or a typed variable so that the compiler can choose an overload.
        /// </summary>
        public void AddArrived(EventHandler<TransferArgs> handler)
        {
            EventHandler<TransferArgs> current = this.transferredHandlers;
            EventHandler<TransferArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<TransferArgs> value = (EventHandler<TransferArgs>)Delegate.Combine(eventHandler, handler);
                current = Interlocked.CompareExchange(ref this.transferredHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Removes handler from transferredHandlers, the same list the matching AddArrived overload
        /// fills.
        /// </summary>
        public void RemoveArrived(EventHandler<TransferArgs> handler)
        {
            EventHandler<TransferArgs> current = this.transferredHandlers;
            EventHandler<TransferArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<TransferArgs> value = (EventHandler<TransferArgs>)Delegate.Remove(value: handler, source: eventHandler);
                current = Interlocked.CompareExchange(ref this.transferredHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Raises the transfer notification with this object as sender. A new TransferArgs holding
        /// element and link is built on each raise, and none is built when no handler is
        /// subscribed.
        /// </summary>
        internal void RaiseTransferred(NetworkElement element, RouteLink link)
        {
            if (this.transferredHandlers != null)
            {
                this.transferredHandlers(this, new TransferArgs(element, link));
            }
        }

        /// <summary>
        /// Feeds departedHandlers, which RaiseDeparted invokes. The arguments have the same type as
        /// the transfer event, so one handler method can serve both, but the arguments alone do not
        /// say which event fired.
        /// </summary>
        public void AddDeparted(EventHandler<TransferArgs> handler)
        {
            EventHandler<TransferArgs> current = this.departedHandlers;
            EventHandler<TransferArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<TransferArgs> value = (EventHandler<TransferArgs>)Delegate.Combine(eventHandler, handler);
                current = Interlocked.CompareExchange(ref this.departedHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Removes handler from departedHandlers. The comparison at the end of the loop works the
        /// same way as in the other Remove methods.
        /// </summary>
        public void RemoveDeparted(EventHandler<TransferArgs> handler)
        {
            EventHandler<TransferArgs> current = this.departedHandlers;
            EventHandler<TransferArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<TransferArgs> value = (EventHandler<TransferArgs>)Delegate.Remove(value: handler, source: eventHandler);
                current = Interlocked.CompareExchange(ref this.departedHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Same shape as RaiseTransferred, but it reads departedHandlers. Element and link are
        /// passed through without checks.
        /// </summary>
        internal void RaiseDeparted(NetworkElement element, RouteLink link)
        {
            if (this.departedHandlers != null)
            {
                this.departedHandlers(this, new TransferArgs(element, link));
            }
        }

        /// <summary>
        /// Feeds arrivedHandlers. RaiseArrived invokes these only after every attached object has
        /// been resized and moved, so handlers see the final layout.
        /// </summary>
        public void AddArrived(EventHandler<ArrivalArgs> handler)
        {
            EventHandler<ArrivalArgs> current = this.arrivedHandlers;
            EventHandler<ArrivalArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<ArrivalArgs> value = (EventHandler<ArrivalArgs>)Delegate.Combine(eventHandler, handler);
                current = Interlocked.CompareExchange(ref this.arrivedHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Removes handler from arrivedHandlers.
        /// </summary>
        public void RemoveArrived(EventHandler<ArrivalArgs> handler)
        {
            EventHandler<ArrivalArgs> current = this.arrivedHandlers;
            EventHandler<ArrivalArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<ArrivalArgs> value = (EventHandler<ArrivalArgs>)Delegate.Remove(value: handler, source: eventHandler);
                current = Interlocked.CompareExchange(ref this.arrivedHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Rescales and repositions every child of obj around obj's own location, then notifies.
        /// The scale comes from obj.Size divided by resize and is recomputed per child from the
        /// same inputs, so every child gets the same factor.
        /// </summary>
        internal void RaiseArrived(IExportContext2 obj, ResizeInfo resize, bool flag)
        {
            // When obj has no attached objects, the loop is skipped and the method goes straight
            // to the notifications below.
            foreach (IExportContext2 child in obj.AttachedObjects)
            {
                ResizeInfo scale = obj.Size / resize;
                ResizeInfo childScale = scale * child.Size;
                // The child keeps its direction from obj, but its distance is stretched per axis.
                // For example, an offset.dX of 3 with a scale.Width of 2 places the child 6 along X
                // from obj.Location.
                FacilityDirection offset = child.Location - obj.Location;
                // Each axis uses its own scale component: dX takes Width, dY takes Height and dZ takes
                // Depth. The child is then resized to childScale (Width, Height, Depth).
                FacilityDirection direction = new(offset.dX * scale.Width, offset.dY * scale.Height, offset.dZ * scale.Depth);
                // The child's new position is measured from obj.Location, which is never changed
                // here, so obj stays fixed as the anchor of the rescale.
                FacilityLocation location = obj.Location + direction;
                // The child is resized before it is moved, so the move is applied to an object
                // that already has its new size. The size is the product of the shared scale and
                // the child's own previous size.
                child.SetSize(childScale, true);
                // The computed FacilityLocation is cast to LocationData because that is the type
                // MoveTo takes.
                child.MoveTo((LocationData)location, ToggleKind.Off);
            }
            // Runs once for obj, after all children have been placed and before any arrived
            // handler is called.
            NotifyModelObjectRemoved(obj);
            // resize and flag go into ArrivalArgs unchanged. flag has no other use in this method.
            if (arrivedHandlers != null)
                arrivedHandlers(this, new ArrivalArgs(obj, resize, flag));
            // Collection arguments are told about obj only after all handlers have run. The step
            // is skipped when obj.GetOwnerProperty() returns null.
            if (obj.GetOwnerProperty() != null)
                foreach (PropertyInstance property in obj.GetOwnerProperty().OwningRow.GetInstances())
                {
                    (property as CollectionArgument)?.OnReferencedObjectResized(obj);
                }
        }

        /// <summary>
        /// Feeds enteringHandlers, which RaiseEntering invokes with an ElementInfoBase wrapping the
        /// object.
        /// </summary>
        public void AddEntering(EventHandler<ElementInfoBase> handler)
        {
            EventHandler<ElementInfoBase> current = this.enteringHandlers;
            EventHandler<ElementInfoBase> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<ElementInfoBase> value = (EventHandler<ElementInfoBase>)Delegate.Combine(eventHandler, handler);
                current = Interlocked.CompareExchange(ref this.enteringHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Removes handler from enteringHandlers.
        /// </summary>
        public void RemoveEntering(EventHandler<ElementInfoBase> handler)
        {
            EventHandler<ElementInfoBase> current = this.enteringHandlers;
            EventHandler<ElementInfoBase> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<ElementInfoBase> value = (EventHandler<ElementInfoBase>)Delegate.Remove(value: handler, source: eventHandler);
                current = Interlocked.CompareExchange(ref this.enteringHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Wraps obj in a new ElementInfoBase and sends it with this object as sender. Nothing is
        /// allocated when the list is null.
        /// </summary>
        internal void RaiseEntering(IExportContext2 obj)
        {
            if (enteringHandlers != null)
                enteringHandlers(this, new ElementInfoBase(obj));
        }

        /// <summary>
        /// Feeds exitingHandlers, which RaiseExiting invokes.
        /// </summary>
        public void AddExiting(EventHandler<ElementInfoBase> handler)
        {
            EventHandler<ElementInfoBase> current = this.exitingHandlers;
            EventHandler<ElementInfoBase> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<ElementInfoBase> value = (EventHandler<ElementInfoBase>)Delegate.Combine(eventHandler, handler);
                current = Interlocked.CompareExchange(ref this.exitingHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Removes handler from exitingHandlers.
        /// </summary>
        public void RemoveExiting(EventHandler<ElementInfoBase> handler)
        {
            EventHandler<ElementInfoBase> current = this.exitingHandlers;
            EventHandler<ElementInfoBase> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<ElementInfoBase> value = (EventHandler<ElementInfoBase>)Delegate.Remove(value: handler, source: eventHandler);
                current = Interlocked.CompareExchange(ref this.exitingHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// The null-conditional Invoke reads exitingHandlers once, so the null test and the call
        /// use the same list.
        /// </summary>
        internal void RaiseExiting(IExportContext2 obj)
        {
            this.exitingHandlers?.Invoke(this, new ElementInfoBase(obj));
        }

        /// <summary>
        /// One of several AddAllocationChanged overloads told apart only by delegate type. This one
        /// feeds modelAction, which RaiseMoved invokes. An Action receives no sender, only the
        /// object.
        /// </summary>
        public void AddAllocationChanged(Action<IExportContext2> handler)
        {
            Action<IExportContext2> action = this.modelAction;
            Action<IExportContext2> action2;
            do
            {
                action2 = action;
                Action<IExportContext2> value = (Action<IExportContext2>)Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange(ref modelAction, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Removes handler from modelAction.
        /// </summary>
        public void RemoveAllocationChanged(Action<IExportContext2> handler)
        {
            Action<IExportContext2> action = this.modelAction;
            Action<IExportContext2> action2;
            do
            {
                action2 = action;
                Action<IExportContext2> value = (Action<IExportContext2>)Delegate.Remove(value: handler, source: action2);
                action = Interlocked.CompareExchange(ref modelAction, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Passes obj straight to every subscribed action. An exception thrown by one action stops
        /// the actions after it.
        /// </summary>
        internal void RaiseMoved(IExportContext2 obj)
        {
            this.modelAction?.Invoke(obj: obj);
        }

        /// <summary>
        /// Feeds countedHandlers, which RaiseCounted invokes with CountArgs.
        /// </summary>
        public void AddArrived(EventHandler<CountArgs> handler)
        {
            EventHandler<CountArgs> current = this.countedHandlers;
            EventHandler<CountArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<CountArgs> value = (EventHandler<CountArgs>)Delegate.Combine(eventHandler, handler);
                current = Interlocked.CompareExchange(ref this.countedHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Removes handler from countedHandlers.
        /// </summary>
        public void RemoveArrived(EventHandler<CountArgs> handler)
        {
            EventHandler<CountArgs> current = this.countedHandlers;
            EventHandler<CountArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<CountArgs> value = (EventHandler<CountArgs>)Delegate.Remove(value: handler, source: eventHandler);
                current = Interlocked.CompareExchange(ref this.countedHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// count goes into CountArgs without any range check, so zero or negative values reach
        /// handlers as given.
        /// </summary>
        internal void RaiseCounted(IExportContext2 obj, int count)
        {
            countedHandlers?.Invoke(this, new CountArgs(obj, count));
        }

        /// <summary>
        /// Feeds notifiedHandlers, which RaiseNotified invokes with NoticeArgs.
        /// </summary>
        public void AddArrived(EventHandler<NoticeArgs> handler)
        {
            EventHandler<NoticeArgs> current = this.notifiedHandlers;
            EventHandler<NoticeArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<NoticeArgs> value = (EventHandler<NoticeArgs>)Delegate.Combine(eventHandler, handler);
                current = Interlocked.CompareExchange(ref this.notifiedHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Removes handler from notifiedHandlers.
        /// </summary>
        public void RemoveArrived(EventHandler<NoticeArgs> handler)
        {
            EventHandler<NoticeArgs> current = this.notifiedHandlers;
            EventHandler<NoticeArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<NoticeArgs> value = (EventHandler<NoticeArgs>)Delegate.Remove(value: handler, source: eventHandler);
                current = Interlocked.CompareExchange(ref this.notifiedHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Wraps agent in a new NoticeArgs and sends it with this object as sender.
        /// </summary>
        internal void RaiseNotified(PopulationAgent agent)
        {
            if (this.notifiedHandlers != null)
            {
                this.notifiedHandlers(this, new NoticeArgs(agent));
            }
        }

        /// <summary>
        /// Feeds routedHandlers, which RaiseRouted invokes with both the old and the new process.
        /// </summary>
        public void AddArrived(EventHandler<ProcessSwapEventArgs> handler)
        {
            EventHandler<ProcessSwapEventArgs> current = this.routedHandlers;
            EventHandler<ProcessSwapEventArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<ProcessSwapEventArgs> value = (EventHandler<ProcessSwapEventArgs>)Delegate.Combine(eventHandler, handler);
                current = Interlocked.CompareExchange(ref this.routedHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Removes handler from routedHandlers.
        /// </summary>
        public void RemoveArrived(EventHandler<ProcessSwapEventArgs> handler)
        {
            EventHandler<ProcessSwapEventArgs> current = this.routedHandlers;
            EventHandler<ProcessSwapEventArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<ProcessSwapEventArgs> value = (EventHandler<ProcessSwapEventArgs>)Delegate.Remove(value: handler, source: eventHandler);
                current = Interlocked.CompareExchange(ref this.routedHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// The old process is passed before the new one, and both go into ProcessSwapEventArgs in
        /// that order.
        /// </summary>
        internal void RaiseRouted(ProcessElement oldProcess, ProcessElement newProcess)
        {
            if (routedHandlers != null)
                routedHandlers(this, new ProcessSwapEventArgs(oldProcess, newProcess));
        }

        /// <summary>
        /// Feeds itemAddedHandlers despite the ElementRemovedEventArgs type. RaiseItemAdded is the
        /// method that invokes this list.
        /// </summary>
        public void AddArrived(EventHandler<ElementRemovedEventArgs> handler)
        {
            EventHandler<ElementRemovedEventArgs> current = this.itemAddedHandlers;
            EventHandler<ElementRemovedEventArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<ElementRemovedEventArgs> value = (EventHandler<ElementRemovedEventArgs>)Delegate.Combine(eventHandler, handler);
                current = Interlocked.CompareExchange(ref this.itemAddedHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Removes handler from itemAddedHandlers.
        /// </summary>
        public void RemoveArrived(EventHandler<ElementRemovedEventArgs> handler)
        {
            EventHandler<ElementRemovedEventArgs> current = this.itemAddedHandlers;
            EventHandler<ElementRemovedEventArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<ElementRemovedEventArgs> value = (EventHandler<ElementRemovedEventArgs>)Delegate.Remove(value: handler, source: eventHandler);
                current = Interlocked.CompareExchange(ref this.itemAddedHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Notifies local handlers that step was added, then hands the same step to each dependent
        /// model. The scope object holds step so that a single method group can carry it to every
        /// model ForEachDependentModel visits.
        /// </summary>
        internal void RaiseItemAdded(ModelStep step)
        {
            // The scope is created and filled before the suppression check, so it exists even when
            // the method returns early.
            ItemHandlerScope itemHandlerScope = new();
            itemHandlerScope.Value = step;
            // While HarvestAllDefinitions(Context) is true the whole raise is suppressed: no handler runs and
            // no callback is subscribed.
            if (HarvestAllDefinitions(Context))
            {
                return;
            }
            if (this.itemAddedHandlers != null)
            {
                // The arguments are built from itemHandlerScope.Value, which still holds step at
                // this point.
                this.itemAddedHandlers(this, new ElementRemovedEventArgs(itemHandlerScope.Value));
            }
            // Local handlers run first, then the dependent models. ApplyValue, bound to this
            // scope, is invoked once per ObjectDefinition that ForEachDependentModel supplies.
            this.ForEachDependentModel(new Action<ObjectDefinition>(itemHandlerScope.ApplyValue));
        }

        /// <summary>
        /// Feeds itemRemovedHandlers, the list RaiseItemRemoved invokes. It shares its argument
        /// type with the item-added event.
        /// </summary>
        public void AddDeparted(EventHandler<ElementRemovedEventArgs> handler)
        {
            EventHandler<ElementRemovedEventArgs> current = this.itemRemovedHandlers;
            EventHandler<ElementRemovedEventArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<ElementRemovedEventArgs> value = (EventHandler<ElementRemovedEventArgs>)Delegate.Combine(eventHandler, handler);
                current = Interlocked.CompareExchange(ref this.itemRemovedHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Removes handler from itemRemovedHandlers.
        /// </summary>
        public void RemoveDeparted(EventHandler<ElementRemovedEventArgs> handler)
        {
            EventHandler<ElementRemovedEventArgs> current = this.itemRemovedHandlers;
            EventHandler<ElementRemovedEventArgs> eventHandler;
            do
            {
                eventHandler = current;
                EventHandler<ElementRemovedEventArgs> value = (EventHandler<ElementRemovedEventArgs>)Delegate.Remove(value: handler, source: eventHandler);
                current = Interlocked.CompareExchange(ref this.itemRemovedHandlers, value, eventHandler);
            }
            while ((object)current != eventHandler);
        }

        /// <summary>
        /// Mirrors RaiseItemAdded but with no HarvestAllDefinitions check, so removals are always
        /// reported to handlers and dependent models.
        /// </summary>
        internal void RaiseItemRemoved(ModelStep step)
        {
            // The scope type differs from the one RaiseItemAdded uses, and its SetValue method is
            // the callback passed on below.
            ItemUpdateScope itemUpdateScope = new();
            itemUpdateScope.Value = step;
            if (this.itemRemovedHandlers != null)
            {
                this.itemRemovedHandlers(this, new ElementRemovedEventArgs(itemUpdateScope.Value));
            }
            // Runs after local handlers, passing SetValue bound to this scope for each dependent
            // ObjectDefinition.
            this.ForEachDependentModel(new Action<ObjectDefinition>(itemUpdateScope.SetValue));
        }

        /// <summary>
        /// Feeds elementAction, which RaiseInitialized invokes with a BoundTable.
        /// </summary>
        public void AddAllocationChanged(Action<BoundTable> handler)
        {
            Action<BoundTable> action = this.elementAction;
            Action<BoundTable> action2;
            do
            {
                action2 = action;
                Action<BoundTable> value = (Action<BoundTable>)Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange(ref elementAction, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Removes handler from elementAction.
        /// </summary>
        public void RemoveAllocationChanged(Action<BoundTable> handler)
        {
            Action<BoundTable> action = this.elementAction;
            Action<BoundTable> action2;
            do
            {
                action2 = action;
                Action<BoundTable> value = (Action<BoundTable>)Delegate.Remove(value: handler, source: action2);
                action = Interlocked.CompareExchange(ref elementAction, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Private, so only code inside ObjectDefinition can raise it. The table is passed as the
        /// only argument.
        /// </summary>
        private void RaiseInitialized(BoundTable table)
        {
            if (this.elementAction != null)
                this.elementAction(obj: table);
        }

        /// <summary>
        /// Feeds elementActionAlt, which RaiseFinalized invokes. It has the same delegate type as
        /// elementAction but is a separate list, so the method name decides which one is joined.
        /// </summary>
        public void AddEntryCompleted(Action<BoundTable> handler)
        {
            Action<BoundTable> action = this.elementActionAlt;
            Action<BoundTable> action2;
            do
            {
                action2 = action;
                Action<BoundTable> value = (Action<BoundTable>)Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange(ref elementActionAlt, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Removes handler from elementActionAlt, not from elementAction.
        /// </summary>
        public void RemoveEntryCompleted(Action<BoundTable> handler)
        {
            Action<BoundTable> action = this.elementActionAlt;
            Action<BoundTable> action2;
            do
            {
                action2 = action;
                Action<BoundTable> value = (Action<BoundTable>)Delegate.Remove(value: handler, source: action2);
                action = Interlocked.CompareExchange(ref elementActionAlt, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Private raise for elementActionAlt that passes the table unchanged.
        /// </summary>
        private void RaiseFinalized(BoundTable table)
        {
            if (elementActionAlt != null)
                elementActionAlt(obj: table);
        }

        /// <summary>
        /// Feeds labelledHandlers, which RaiseLabelled invokes with a table and a string.
        /// </summary>
        public void AddAllocationChanged(Action<BoundTable, string> handler)
        {
            Action<BoundTable, string> action = this.labelledHandlers;
            Action<BoundTable, string> action2;
            do
            {
                action2 = action;
                Action<BoundTable, string> value = (Action<BoundTable, string>)Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange(ref labelledHandlers, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Removes handler from labelledHandlers.
        /// </summary>
        public void RemoveAllocationChanged(Action<BoundTable, string> handler)
        {
            Action<BoundTable, string> action = this.labelledHandlers;
            Action<BoundTable, string> action2;
            do
            {
                action2 = action;
                Action<BoundTable, string> value = (Action<BoundTable, string>)Delegate.Remove(value: handler, source: action2);
                action = Interlocked.CompareExchange(ref labelledHandlers, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// There is no sender here. The table takes the first argument slot, and label is passed as
        /// given, including null.
        /// </summary>
        internal void RaiseLabelled(BoundTable table, string label)
        {
            if (labelledHandlers != null)
                labelledHandlers(table, label);
        }

        /// <summary>
        /// Feeds priorityAction, which RaiseTicked invokes with a property, a table and an integer.
        /// </summary>
        public void AddAllocationChanged(Action<PropertyDefinition, BoundTable, int> handler)
        {
            Action<PropertyDefinition, BoundTable, int> action = this.priorityAction;
            Action<PropertyDefinition, BoundTable, int> action2;
            do
            {
                action2 = action;
                Action<PropertyDefinition, BoundTable, int> value = (Action<PropertyDefinition, BoundTable, int>)Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange(ref priorityAction, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Removes handler from priorityAction.
        /// </summary>
        public void RemoveAllocationChanged(Action<PropertyDefinition, BoundTable, int> handler)
        {
            Action<PropertyDefinition, BoundTable, int> action = this.priorityAction;
            Action<PropertyDefinition, BoundTable, int> action2;
            do
            {
                action2 = action;
                Action<PropertyDefinition, BoundTable, int> value = (Action<PropertyDefinition, BoundTable, int>)Delegate.Remove(value: handler, source: action2);
                action = Interlocked.CompareExchange(ref priorityAction, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Private. index is forwarded without bounds checking.
        /// </summary>
        private void RaiseTicked(PropertyDefinition property, BoundTable table, int index)
        {
            if (this.priorityAction != null)
                this.priorityAction(property, table, index);
        }

        /// <summary>
        /// Feeds elementMoveAction, which RaiseSignaled invokes with a property and a table.
        /// </summary>
        public void AddAllocationChanged(Action<PropertyDefinition, BoundTable> handler)
        {
            Action<PropertyDefinition, BoundTable> action = this.elementMoveAction;
            Action<PropertyDefinition, BoundTable> action2;
            do
            {
                action2 = action;
                Action<PropertyDefinition, BoundTable> value = (Action<PropertyDefinition, BoundTable>)Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange(ref elementMoveAction, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Removes handler from elementMoveAction.
        /// </summary>
        public void RemoveAllocationChanged(Action<PropertyDefinition, BoundTable> handler)
        {
            Action<PropertyDefinition, BoundTable> action = this.elementMoveAction;
            Action<PropertyDefinition, BoundTable> action2;
            do
            {
                action2 = action;
                Action<PropertyDefinition, BoundTable> value = (Action<PropertyDefinition, BoundTable>)Delegate.Remove(value: handler, source: action2);
                action = Interlocked.CompareExchange(ref elementMoveAction, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Private raise that passes property and table in that order.
        /// </summary>
        private void RaiseSignaled(PropertyDefinition property, BoundTable table)
        {
            if (elementMoveAction != null)
                elementMoveAction(property, table);
        }

        /// <summary>
        /// Feeds elementRenameAction, which RaiseMessaged invokes with a property, a table and a
        /// message string.
        /// </summary>
        public void AddAllocationChanged(Action<PropertyDefinition, BoundTable, string> handler)
        {
            Action<PropertyDefinition, BoundTable, string> action = this.elementRenameAction;
            Action<PropertyDefinition, BoundTable, string> action2;
            do
            {
                action2 = action;
                Action<PropertyDefinition, BoundTable, string> value = (Action<PropertyDefinition, BoundTable, string>)Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange(ref elementRenameAction, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Removes handler from elementRenameAction.
        /// </summary>
        public void RemoveAllocationChanged(Action<PropertyDefinition, BoundTable, string> handler)
        {
            Action<PropertyDefinition, BoundTable, string> action = this.elementRenameAction;
            Action<PropertyDefinition, BoundTable, string> action2;
            do
            {
                action2 = action;
                Action<PropertyDefinition, BoundTable, string> value = (Action<PropertyDefinition, BoundTable, string>)Delegate.Remove(value: handler, source: action2);
                action = Interlocked.CompareExchange(ref elementRenameAction, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Private. message is forwarded as given.
        /// </summary>
        private void RaiseMessaged(PropertyDefinition property, BoundTable table, string message)
        {
            if (elementRenameAction != null)
                elementRenameAction(property, table, message);
        }

        /// <summary>
        /// Feeds elementPairAction, which RaiseRenamed invokes with a table and two strings.
        /// </summary>
        public void AddAllocationChanged(Action<BoundTable, string, string> handler)
        {
            Action<BoundTable, string, string> action = this.elementPairAction;
            Action<BoundTable, string, string> action2;
            do
            {
                action2 = action;
                Action<BoundTable, string, string> value = (Action<BoundTable, string, string>)Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange(ref elementPairAction, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Removes handler from elementPairAction.
        /// </summary>
        public void RemoveAllocationChanged(Action<BoundTable, string, string> handler)
        {
            Action<BoundTable, string, string> action = this.elementPairAction;
            Action<BoundTable, string, string> action2;
            do
            {
                action2 = action;
                Action<BoundTable, string, string> value = (Action<BoundTable, string, string>)Delegate.Remove(value: handler, source: action2);
                action = Interlocked.CompareExchange(ref elementPairAction, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// The old name is passed before the new one, so handlers read the second string as the
        /// previous name and the third as the current one.
        /// </summary>
        private void RaiseRenamed(BoundTable table, string oldName, string newName)
        {
            if (elementPairAction != null)
                elementPairAction(table, oldName, newName);
        }

        /// <summary>
        /// Holds resizedAction. RaiseResized passes the old size before the new one.
        /// </summary>
        public void AddAllocationChanged(Action<BoundTable, int, int> handler)
        {
            // Same compare-and-swap append as the other Add methods, applied to resizedAction.
            Action<BoundTable, int, int> action = this.resizedAction;
            Action<BoundTable, int, int> action2;
            do
            {
                action2 = action;
                Action<BoundTable, int, int> value = (Action<BoundTable, int, int>)Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange(ref resizedAction, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Removes handler from resizedAction.
        /// </summary>
        public void RemoveAllocationChanged(Action<BoundTable, int, int> handler)
        {
            Action<BoundTable, int, int> action = this.resizedAction;
            Action<BoundTable, int, int> action2;
            do
            {
                action2 = action;
                Action<BoundTable, int, int> value = (Action<BoundTable, int, int>)Delegate.Remove(value: handler, source: action2);
                action = Interlocked.CompareExchange(ref resizedAction, value, comparand: action2);
            }
            while ((object)action != action2);
        }

        /// <summary>
        /// Private. The sizes are passed without comparison, so equal old and new sizes still reach
        /// every handler.
        /// </summary>
        private void RaiseResized(BoundTable table, int oldSize, int newSize)
        {
            resizedAction?.Invoke(table, oldSize, newSize);
        }
    }
}
