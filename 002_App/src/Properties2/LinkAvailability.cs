/*
 * Holds one transporter's claim on a link: the token, the traveling entity, the direction of
 * travel and an optional constraint log record. Instances are pooled. The pool calls Initialize on
 * acquire. Release returns the object to the run context's pool, which calls ClearState and chains
 * the object through _nextFree, so callers must not touch an instance after Release.
 */
using GalteZa;
using GalteZa.Extensions;

namespace Properties2
{
    class LinkAvailability : Routing.ITokenRunContext
    {
        internal void Initialize(Definitions.TokenRunSpace2 transporter, Nodes.TravelingEntity link, Nodes.LinkElement2 startingNode)
        {
            this._token = transporter;
            _associatedObject = link;
            // The direction is Forward when the entity's current node is the given link element's
            // start node, and Backward otherwise.
            _direction = _associatedObject.CurrentNode == startingNode.StartNode() ? Dorvetec.DorvetecEnums.TrafficDirection.Forward : Dorvetec.DorvetecEnums.TrafficDirection.Backward;

            // Initialize adds a constraint to the pending transfer and Release removes one, so
            // each Initialize must be paired with exactly one Release.
            if (_token.GetPendingTransfer() != null)
            {
                _token.GetPendingTransfer().AddConstraint();
            }
            var runContext = ((LogExpressions.ElementRunSpace)_token).GetRunContext();
            if (runContext.IsConstraintLogEnabled())
            {
                // A record is created only when constraint logging is enabled; otherwise _record
                // stays null and is still passed to EndConstraintRecord on release. When there is
                // no pending transfer, instance id 0 is logged.
                _record = runContext.CreateConstraintRecord(link, _token.GetPendingTransfer()?.InstanceId ?? 0, "Link Availability", startingNode.HierarchicalName, ((LogExpressions.ElementRunSpace)startingNode).GetDisplayPath(), startingNode.GetDescriptionOrName());
            }
        }

        public Definitions.TokenRunSpace2 GetToken() { return _token; }
        public Nodes.TravelingEntity GetAssociatedObject() { return _associatedObject; }
        public Dorvetec.DorvetecEnums.TrafficDirection GetDirection() { return _direction; }
        public LinkAvailability GetNextFree() { return _nextFree; }
        public void SetNextFree(LinkAvailability value) { _nextFree = value; }


        public void Release()
        {
            if (_token.GetPendingTransfer() != null)
            {
                _token.GetPendingTransfer().RemoveConstraint();
            }
            var runContext = ((LogExpressions.ElementRunSpace)_token).GetRunContext();
            runContext.EndConstraintRecord(_record);
            runContext.GetLinkAvailabilityPool().Release(this);
        }


        internal void ClearState()
        {
            _token = null;
            _associatedObject = null;
            _direction = Dorvetec.DorvetecEnums.TrafficDirection.Both;
            _nextFree = null;
            _record = null;
        }

        Definitions.TokenRunSpace2 Routing.ITokenRunContext.TokenRunSpace { get { return _token; } }
        Storage.ObjectRunSpace Routing.ITokenRunContext.AssociatedObjectRunSpace { get { return _associatedObject; } }

        Recording.ConstraintRecord _record;
        Definitions.TokenRunSpace2 _token;
        Nodes.TravelingEntity _associatedObject;
        Dorvetec.DorvetecEnums.TrafficDirection _direction;
        LinkAvailability _nextFree;
    }
}
