/*
 * Records, for one traveling entity waiting on one station, a constraint on the token's pending
 * transfer, and optionally a constraint log entry. Instances are pooled: TrackerPool.Acquire calls
 * Initialize to bind the token run space, entity and station, and Release undoes the constraint,
 * ends the log record and hands the tracker back to the pool. The pool's Return calls Reset, which
 * clears every field, so a tracker must not be used after Release. The nextPooled field links free
 * trackers together inside the pool.
 */
using Definitions;
using Nodes;
using Recording;
using Routing;

namespace App.Experiments
{
    internal class StationAvailabilityTracker : ITokenRunContext
    {
        private ConstraintRecord constraintRecord;
        private TokenRunSpace2 tokenRunSpace;
        private TravelingEntity associatedObject;
        private Station2 objectNode;
        /// <summary>
        /// Next free tracker in TrackerPool's singly linked free list; it is null while the tracker
        /// is in use.
        /// </summary>
        private StationAvailabilityTracker nextPooled;

        public StationAvailabilityTracker()
        {
        }

        internal void Initialize(TokenRunSpace2 tokenRunSpace, TravelingEntity associatedObject, Station2 objectNode)
        {
            this.SetTokenRunSpace(tokenRunSpace);
            this.SetAssociatedObject(associatedObject);
            this.SetObjectNode(objectNode);
            // Each Initialize adds one constraint to the pending transfer when there is one, and
            // Release removes one, so the two calls must stay paired.
            this.GetTokenRunSpace().GetPendingTransfer()?.AddConstraint();
            // A log record is created only when the token's run context has constraint logging
            // enabled; otherwise constraintRecord stays null and that null is what Release passes
            // to EndConstraintRecord. When there is no pending transfer, the record uses transfer
            // id 0.
            if (((LogExpressions.ElementRunSpace) this.GetTokenRunSpace()).GetRunContext().IsConstraintLogEnabled())
                this.constraintRecord = ((LogExpressions.ElementRunSpace) this.GetObjectNode()).GetRunContext().CreateConstraintRecord((Storage.ObjectRunSpace) this.GetAssociatedObject(), tokenRunSpace.GetPendingTransfer()?.InstanceId ?? 0, "Station Availability", this.GetObjectNode().HierarchicalName, ((LogExpressions.ElementRunSpace) this.GetObjectNode()).GetDisplayPath(), this.GetObjectNode().GetDescriptionOrName());
        }

        public TokenRunSpace2 GetTokenRunSpace() => this.tokenRunSpace;

        private void SetTokenRunSpace(TokenRunSpace2 tokenRunSpace) => this.tokenRunSpace = tokenRunSpace;

        public TravelingEntity GetAssociatedObject() => this.associatedObject;

        private void SetAssociatedObject(TravelingEntity associatedObject) => this.associatedObject = associatedObject;

        public Station2 GetObjectNode() => this.objectNode;

        private void SetObjectNode(Station2 objectNode) => this.objectNode = objectNode;

        public StationAvailabilityTracker GetNextPooled() => this.nextPooled;

        public void SetNextPooled(StationAvailabilityTracker nextPooled) => this.nextPooled = nextPooled;

        public void Release()
        {
            // The constraint is removed and the record ended before Return, because Return calls
            // Reset, which nulls the token run space, station and record that these steps read.
            this.GetTokenRunSpace().GetPendingTransfer()?.RemoveConstraint();
            ((LogExpressions.ElementRunSpace) this.GetObjectNode()).GetRunContext().EndConstraintRecord(this.constraintRecord);
            ((LogExpressions.ElementRunSpace) this.GetObjectNode()).GetRunContext().GetTrackerPool().Return(this);
        }

        internal void Reset()
        {
            this.SetTokenRunSpace((TokenRunSpace2) null);
            this.SetAssociatedObject((TravelingEntity) null);
            this.SetObjectNode((Station2) null);
            this.SetNextPooled((StationAvailabilityTracker) null);
            this.constraintRecord = (ConstraintRecord) null;
        }

        TokenRunSpace2 ITokenRunContext.TokenRunSpace => this.GetTokenRunSpace();

        /// <summary>
        /// ITokenRunContext consumers see the entity through its object run space type.
        /// </summary>
        Storage.ObjectRunSpace ITokenRunContext.AssociatedObjectRunSpace => this.GetAssociatedObject();
    }
}
