using System;
using System.Collections.Generic;

namespace Storage
{
    /// <summary>
    /// Notifications that drawings of the definition (NetworkModelView) follow: edit transactions
    /// on placed objects, their movement and progress, transformation and stacking changes,
    /// network links, run spaces, bulk changes and the external offset/size requests of a node.
    /// Each has Add/Remove for subscribers and a Raise for the code that makes the change.
    /// </summary>
    internal partial class ObjectDefinition
    {
        public class TransactionEventArgs : ElementInfoBase
        {
            /// <summary>
            /// Readonly, and set only through the constructor; a handler cannot change the offset
            /// it receives.
            /// </summary>
            private readonly global::Expressions2.Direction3D offset;

            public TransactionEventArgs(IExportContext2 element, global::Expressions2.Direction3D offset) : base(element)
            {
                this.offset = offset;
            }

            /// <summary>
            /// How far the element moved during the transaction; zero when it did not move.
            /// </summary>
            public global::Expressions2.Direction3D Offset() => offset;
        }

        public class TravelDistanceEventArgs : ElementInfoBase
        {
            private readonly double distance;

            public TravelDistanceEventArgs(IExportContext2 element, double distance) : base(element)
            {
                this.distance = distance;
            }

            public double Distance() => distance;
        }

        public class ProgressChangedEventArgs : ElementInfoBase
        {
            private readonly double distance;
            /// <summary>
            /// Lets handlers tell an element that travelled from a progress update where it stayed
            /// in place. Distance alone does not say which happened.
            /// </summary>
            private readonly bool moved;

            public ProgressChangedEventArgs(IExportContext2 element, double distance, bool moved) : base(element)
            {
                this.distance = distance;
                this.moved = moved;
            }

            /// <summary>
            /// The distance travelled along the element so far.
            /// </summary>
            public double Distance() => distance;

            public bool HasMoved() => moved;
        }

        /// <summary>
        /// Derives from EventArgs rather than ElementInfoBase because it names two elements, source
        /// and target.
        /// </summary>
        public class TransformationChangedEventArgs : EventArgs
        {
            private readonly IExportContext2 source;
            private readonly IExportContext2 target;
            /// <summary>
            /// Only tells handlers whether to take over the source's drawing; the transformation
            /// itself is not carried here.
            /// </summary>
            private readonly bool copy;

            public TransformationChangedEventArgs(IExportContext2 source, IExportContext2 target, bool copy)
            {
                this.source = source;
                this.target = target;
                this.copy = copy;
            }

            public IExportContext2 Source() => source;

            public IExportContext2 Target() => target;

            /// <summary>
            /// True when the target takes over the source's drawing (symbols, label, options).
            /// </summary>
            public bool ShouldCopy() => copy;
        }

        public class StackedChangedEventArgs : ElementInfoBase
        {
            public StackedChangedEventArgs(IExportContext2 element) : base(element)
            {
            }
        }

        public class LinkNetworkEventArgs : EventArgs
        {
            private readonly global::Nodes.RouteLink link;

            public LinkNetworkEventArgs(global::Nodes.RouteLink link)
            {
                this.link = link;
            }

            public global::Nodes.RouteLink Link() => link;
        }

        public class RunSpaceChangedEventArgs : ElementInfoBase
        {
            private readonly ObjectRunSpace runSpace;
            private readonly bool active;

            public RunSpaceChangedEventArgs(IExportContext2 element, ObjectRunSpace runSpace, bool active) : base(element)
            {
                this.runSpace = runSpace;
                this.active = active;
            }

            public ObjectRunSpace RunSpace() => runSpace;

            public bool IsActive() => active;
        }

        /// <summary>
        /// Carries only the run space, with no element, unlike RunSpaceChangedEventArgs.
        /// </summary>
        public class RunSpaceDestroyedEventArgs : EventArgs
        {
            private readonly ObjectRunSpace runSpace;

            public RunSpaceDestroyedEventArgs(ObjectRunSpace runSpace)
            {
                this.runSpace = runSpace;
            }

            public ObjectRunSpace RunSpace() => runSpace;
        }

        /// <summary>
        /// Asks the drawing of a node's referenced object for the offset that places the node on
        /// it; the offset stays at the origin when no drawing answers.
        /// </summary>
        public class ExternalOffsetEventArgs : EventArgs
        {
            /// <summary>
            /// The field initializer is what makes GetOffset return Origin when no handler calls
            /// SetOffset. Removing it would make an unanswered request return the type's default
            /// instead.
            /// </summary>
            private global::Schedules.LocationData offset = global::Schedules.LocationData.Origin;

            public ExternalOffsetEventArgs(global::Nodes.FacilityNode node)
            {
                Node = node;
            }

            public global::Nodes.FacilityNode Node { get; }

            public void SetOffset(global::Schedules.LocationData value) => offset = value;

            public global::Schedules.LocationData GetOffset() => offset;
        }

        /// <summary>
        /// Asks the drawing of an instance's definition for the instance's size; HasSize is false
        /// when no drawing answers.
        /// </summary>
        public class ExternalSizeEventArgs : EventArgs
        {
            /// <summary>
            /// This stays the default ResizeInfo until SetSize is called, and GetSize returns it
            /// unchanged.
            /// </summary>
            private global::Schedules.ResizeInfo size;

            public ExternalSizeEventArgs(IExportContext2 instance)
            {
                Instance = instance;
            }

            public IExportContext2 Instance { get; }

            public bool HasSize { get; private set; }

            public void SetSize(global::Schedules.ResizeInfo value)
            {
                size = value;
                // A separate flag is needed because a size a handler sets may equal the default
                // ResizeInfo. Without the flag, an answered request and an unanswered one could
                // not be told apart.
                HasSize = true;
            }

            public global::Schedules.ResizeInfo GetSize() => size;
        }

        /// <summary>
        /// The old and new parent are whatever the raiser passes. This class adds no check that
        /// they differ.
        /// </summary>
        public class ParentChangedEventArgs : EventArgs
        {
            public ParentChangedEventArgs(ObjectDefinition oldParent, ObjectDefinition newParent)
            {
                OldParent = oldParent;
                NewParent = newParent;
            }

            public ObjectDefinition OldParent { get; }

            public ObjectDefinition NewParent { get; }
        }

        /// <summary>
        /// The metadata attached to a placed element changed; Metadata is the element's new
        /// metadata as the change reports it.
        /// </summary>
        public class MetadataChangedEventArgs : EventArgs
        {
            public MetadataChangedEventArgs(IExportContext2 element, object metadata)
            {
                Element = element;
                Metadata = metadata;
            }

            public IExportContext2 Element { get; }

            /// <summary>
            /// Typed as object, so handlers cast it to whatever metadata type they expect.
            /// </summary>
            public object Metadata { get; }
        }

        /// <summary>
        /// Each field holds the combined delegate of its subscribers, or null when there are none,
        /// so every Raise checks for null before invoking. A raise works on the delegate as read at
        /// that moment: handlers added or removed while it runs take effect only from the next
        /// raise. An exception thrown by a handler skips the handlers after it and reaches the code
        /// that raised the event.
        /// </summary>
        private EventHandler<MetadataChangedEventArgs> metadataChanged;
        private EventHandler<TransactionEventArgs> transactionBeginning;
        private EventHandler<TransactionEventArgs> transactionEnding;
        private EventHandler<TravelDistanceEventArgs> travelDistanceSet;
        private EventHandler<ProgressChangedEventArgs> progressChanged;
        private EventHandler<TransformationChangedEventArgs> transformationChanged;
        private EventHandler<StackedChangedEventArgs> stackedChanged;
        private EventHandler<ElementInfoBase> facilityLocationChanged;
        private EventHandler<ElementInfoBase> linkChanged;
        private EventHandler<ElementInfoBase> linkMoved;
        private EventHandler<LinkNetworkEventArgs> networkLinkAdded;
        private EventHandler<LinkNetworkEventArgs> networkLinkRemoved;
        private EventHandler<RunSpaceChangedEventArgs> runSpaceChanged;
        private EventHandler<RunSpaceDestroyedEventArgs> runSpaceDestroyed;
        private EventHandler bulkChangeStarted;
        private EventHandler bulkChangeEnded;
        private EventHandler<ExternalOffsetEventArgs> externalOffsetRequested;
        private EventHandler<ExternalSizeEventArgs> externalSizeRequested;
        private EventHandler<ParentChangedEventArgs> parentChanged;
        /// <summary>
        /// This is an Action rather than an event handler: there is no sender, and subscribers
        /// answer by adding to the list passed in.
        /// </summary>
        private Action<List<IDisposable>> suspendersRequested;

        /// <summary>
        /// Adding the same handler twice makes it run twice per raise. Each Remove takes away one
        /// occurrence, and removing a handler that was never added does nothing.
        /// </summary>
        public void AddTransactionBeginningHandler(EventHandler<TransactionEventArgs> handler) => transactionBeginning += handler;
        public void RemoveTransactionBeginningHandler(EventHandler<TransactionEventArgs> handler) => transactionBeginning -= handler;
        /// <summary>
        /// The beginning always reports default(Direction3D) as the offset, whatever the element
        /// later does; only RaiseTransactionEnding carries the real movement. Handlers that need
        /// the displacement should read it at the ending.
        /// </summary>
        public void RaiseTransactionBeginning(IExportContext2 element) => transactionBeginning?.Invoke(this, new TransactionEventArgs(element, default(global::Expressions2.Direction3D)));

        public void AddTransactionEndingHandler(EventHandler<TransactionEventArgs> handler) => transactionEnding += handler;
        public void RemoveTransactionEndingHandler(EventHandler<TransactionEventArgs> handler) => transactionEnding -= handler;
        public void RaiseTransactionEnding(IExportContext2 element, global::Expressions2.Direction3D offset) => transactionEnding?.Invoke(this, new TransactionEventArgs(element, offset));

        public void AddTravelDistanceSetHandler(EventHandler<TravelDistanceEventArgs> handler) => travelDistanceSet += handler;
        public void RemoveTravelDistanceSetHandler(EventHandler<TravelDistanceEventArgs> handler) => travelDistanceSet -= handler;
        public void RaiseTravelDistanceSet(IExportContext2 element, double distance) => travelDistanceSet?.Invoke(this, new TravelDistanceEventArgs(element, distance));

        public void AddProgressChangedHandler(EventHandler<ProgressChangedEventArgs> handler) => progressChanged += handler;
        public void RemoveProgressChangedHandler(EventHandler<ProgressChangedEventArgs> handler) => progressChanged -= handler;
        public void RaiseProgressChanged(IExportContext2 element, double distance, bool moved) => progressChanged?.Invoke(this, new ProgressChangedEventArgs(element, distance, moved));

        public void AddTransformationChangedHandler(EventHandler<TransformationChangedEventArgs> handler) => transformationChanged += handler;
        public void RemoveTransformationChangedHandler(EventHandler<TransformationChangedEventArgs> handler) => transformationChanged -= handler;
        public void RaiseTransformationChanged(IExportContext2 source, IExportContext2 target, bool copy) => transformationChanged?.Invoke(this, new TransformationChangedEventArgs(source, target, copy));

        public void AddStackedChangedHandler(EventHandler<StackedChangedEventArgs> handler) => stackedChanged += handler;
        public void RemoveStackedChangedHandler(EventHandler<StackedChangedEventArgs> handler) => stackedChanged -= handler;
        public void RaiseStackedChanged(IExportContext2 element) => stackedChanged?.Invoke(this, new StackedChangedEventArgs(element));

        public void AddFacilityLocationChangedHandler(EventHandler<ElementInfoBase> handler) => facilityLocationChanged += handler;
        public void RemoveFacilityLocationChangedHandler(EventHandler<ElementInfoBase> handler) => facilityLocationChanged -= handler;
        public void RaiseFacilityLocationChanged(IExportContext2 element) => facilityLocationChanged?.Invoke(this, new ElementInfoBase(element));

        public void AddLinkChangedHandler(EventHandler<ElementInfoBase> handler) => linkChanged += handler;
        public void RemoveLinkChangedHandler(EventHandler<ElementInfoBase> handler) => linkChanged -= handler;
        public void RaiseLinkChanged(IExportContext2 link) => linkChanged?.Invoke(this, new ElementInfoBase(link));

        public void AddLinkMovedHandler(EventHandler<ElementInfoBase> handler) => linkMoved += handler;
        public void RemoveLinkMovedHandler(EventHandler<ElementInfoBase> handler) => linkMoved -= handler;
        public void RaiseLinkMoved(IExportContext2 link) => linkMoved?.Invoke(this, new ElementInfoBase(link));

        public void AddNetworkLinkAddedHandler(EventHandler<LinkNetworkEventArgs> handler) => networkLinkAdded += handler;
        public void RemoveNetworkLinkAddedHandler(EventHandler<LinkNetworkEventArgs> handler) => networkLinkAdded -= handler;
        public void RaiseNetworkLinkAdded(global::Nodes.RouteLink link) => networkLinkAdded?.Invoke(this, new LinkNetworkEventArgs(link));

        public void AddNetworkLinkRemovedHandler(EventHandler<LinkNetworkEventArgs> handler) => networkLinkRemoved += handler;
        public void RemoveNetworkLinkRemovedHandler(EventHandler<LinkNetworkEventArgs> handler) => networkLinkRemoved -= handler;
        public void RaiseNetworkLinkRemoved(global::Nodes.RouteLink link) => networkLinkRemoved?.Invoke(this, new LinkNetworkEventArgs(link));

        public void AddRunSpaceChangedHandler(EventHandler<RunSpaceChangedEventArgs> handler) => runSpaceChanged += handler;
        public void RemoveRunSpaceChangedHandler(EventHandler<RunSpaceChangedEventArgs> handler) => runSpaceChanged -= handler;
        public void RaiseRunSpaceChanged(IExportContext2 element, ObjectRunSpace runSpace, bool active) => runSpaceChanged?.Invoke(this, new RunSpaceChangedEventArgs(element, runSpace, active));

        public void AddRunSpaceDestroyedHandler(EventHandler<RunSpaceDestroyedEventArgs> handler) => runSpaceDestroyed += handler;
        public void RemoveRunSpaceDestroyedHandler(EventHandler<RunSpaceDestroyedEventArgs> handler) => runSpaceDestroyed -= handler;
        public void RaiseRunSpaceDestroyed(ObjectRunSpace runSpace) => runSpaceDestroyed?.Invoke(this, new RunSpaceDestroyedEventArgs(runSpace));

        public void AddBulkChangeStartedHandler(EventHandler handler) => bulkChangeStarted += handler;
        public void RemoveBulkChangeStartedHandler(EventHandler handler) => bulkChangeStarted -= handler;
        /// <summary>
        /// Raised with EventArgs.Empty. Started and ended are separate events, so subscribers must
        /// pair them themselves.
        /// </summary>
        public void RaiseBulkChangeStarted() => bulkChangeStarted?.Invoke(this, EventArgs.Empty);

        public void AddBulkChangeEndedHandler(EventHandler handler) => bulkChangeEnded += handler;
        public void RemoveBulkChangeEndedHandler(EventHandler handler) => bulkChangeEnded -= handler;
        public void RaiseBulkChangeEnded() => bulkChangeEnded?.Invoke(this, EventArgs.Empty);

        public void AddExternalOffsetRequestedHandler(EventHandler<ExternalOffsetEventArgs> handler) => externalOffsetRequested += handler;
        public void RemoveExternalOffsetRequestedHandler(EventHandler<ExternalOffsetEventArgs> handler) => externalOffsetRequested -= handler;

        /// <summary>
        /// The offset the drawings give for the node; the origin when none answers.
        /// </summary>
        public global::Schedules.LocationData RequestExternalOffset(global::Nodes.FacilityNode node)
        {
            ExternalOffsetEventArgs args = new ExternalOffsetEventArgs(node);
            // Every handler gets the same args object, and each SetOffset overwrites the last one.
            // If several drawings answer, the last subscriber in invocation order decides the
            // offset. If none answers, the Origin set by the field initializer comes back.
            externalOffsetRequested?.Invoke(this, args);
            return args.GetOffset();
        }

        public void AddExternalSizeRequestedHandler(EventHandler<ExternalSizeEventArgs> handler) => externalSizeRequested += handler;
        public void RemoveExternalSizeRequestedHandler(EventHandler<ExternalSizeEventArgs> handler) => externalSizeRequested -= handler;

        /// <summary>
        /// The size the drawings give for the instance; false when none answers.
        /// </summary>
        public bool RequestExternalSize(IExportContext2 instance, out global::Schedules.ResizeInfo size)
        {
            ExternalSizeEventArgs args = new ExternalSizeEventArgs(instance);
            // As with the offset request, the last handler to call SetSize wins. Once any handler
            // has set a size, HasSize stays true even if a later handler does nothing.
            externalSizeRequested?.Invoke(this, args);
            // When no handler answers, size is the default ResizeInfo and the return value is
            // false. Callers must check the result before using size.
            size = args.GetSize();
            return args.HasSize;
        }

        public void AddMetadataChangedHandler(EventHandler<MetadataChangedEventArgs> handler) => metadataChanged += handler;
        public void RemoveMetadataChangedHandler(EventHandler<MetadataChangedEventArgs> handler) => metadataChanged -= handler;
        public void RaiseMetadataChanged(IExportContext2 element, object metadata) => metadataChanged?.Invoke(this, new MetadataChangedEventArgs(element, metadata));

        public void AddParentChangedHandler(EventHandler<ParentChangedEventArgs> handler) => parentChanged += handler;
        public void RemoveParentChangedHandler(EventHandler<ParentChangedEventArgs> handler) => parentChanged -= handler;
        public void RaiseParentChanged(ObjectDefinition oldParent, ObjectDefinition newParent) => parentChanged?.Invoke(this, new ParentChangedEventArgs(oldParent, newParent));

        public void AddSuspendersRequestedHandler(Action<List<IDisposable>> handler) => suspendersRequested += handler;
        public void RemoveSuspendersRequestedHandler(Action<List<IDisposable>> handler) => suspendersRequested -= handler;

        /// <summary>
        /// Collects from the subscribers the scopes that hold their updates back during a bulk
        /// change; the caller disposes them when the change is done.
        /// </summary>
        public List<IDisposable> RequestSuspenders()
        {
            List<IDisposable> suspenders = new List<IDisposable>();
            // All subscribers append to one shared list, in subscription order. With no
            // subscribers the list comes back empty, never null, so the caller can always loop
            // over it and dispose each entry.
            suspendersRequested?.Invoke(suspenders);
            return suspenders;
        }
    }
}
