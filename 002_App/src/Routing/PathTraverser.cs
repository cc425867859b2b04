/*
 * Holds the reservation of a planned route while one entity travels it, from a pooled object.
 * Begin copies the transfer's candidate links, queues the entity on each link in the direction it
 * will cross it, and subscribes to the entity's and the network's change events. NextLink then
 * hands out the links in order. FinishTraversal releases every link not yet handed out, either
 * when called directly or when any subscribed event fires. It then clears the entity's
 * back-reference and puts the object back in the run's pool, whose Reset drops all subscriptions.
 */
using System;
using System.Collections.Generic;
using Dorvetec.DorvetecEnums;
using App.Experiments;
using App.Inventory;
using Bindings;
using Localization;
using Nodes;
using Properties;
using Recording;
using Scheduling;

namespace Routing
{
	internal class PathTraverser
	{
		/// <summary>
		/// Endpoints of the current transfer; firstNode is where the direction walk in Begin
		/// starts, and both appear in trace messages.
		/// </summary>
		private TransferNode firstNode;
		private TransferNode lastNode;
		/// <summary>
		/// Next entry in the pool's singly linked free list; null while this traverser is rented.
		/// </summary>
		private PathTraverser nextPooled;
		private readonly ModelRun run;
		/// <summary>
		/// The handler delegates are created once in the constructor and reused for every subscribe
		/// and unsubscribe call, so each add in SetVehicle or SetNetwork is paired with a remove of
		/// the same instance.
		/// </summary>
		private readonly RuleVisitor vehicleResetHandler;
		private readonly RuleVisitor vehicleExpressionHandler;
		private readonly EventHandler linksChangedHandler;
		private readonly Action<TravelingEntity> arrivedHandler;
		private readonly EventHandler initializedHandler;
		private TravelingEntity vehicle;
		private NetworkRunSpace network;
		/// <summary>
		/// Cursor over pathLinks, set at the end of Begin. Each link is either yielded by NextLink
		/// or released by FinishTraversal.
		/// </summary>
		private List<LinkElement2>.Enumerator linkEnumerator;
		private readonly List<LinkElement2> pathLinks = new List<LinkElement2> ();

		internal PathTraverser (ModelRun run)
		{
			this.run = run;
			vehicleResetHandler = new RuleVisitor (OnVehicleReset);
			vehicleExpressionHandler = new RuleVisitor (OnVehicleExpressionChanged);
			linksChangedHandler = new EventHandler (OnLinksChanged);
			arrivedHandler = new Action<TravelingEntity> (OnVehicleArrived);
			initializedHandler = new EventHandler (OnVehicleInitialized);
			Links = ReadOnlyListExtensions.AsReadOnly<LinkElement2> (pathLinks);
		}

		/// <summary>
		/// Must run before NextLink or FinishTraversal, because it fills pathLinks and creates the
		/// enumerator they use; candidate links are taken in order and assumed to form a chain from
		/// the first node.
		/// </summary>
		internal void Begin (EntityTransfer transfer)
		{
			SetVehicle (transfer.Entity);
			SetNetwork (transfer.CurrentFacility);
			SetFirstNode (transfer.GetCurrentNode ());
			SetLastNode (transfer.NextNode);
			// Tracks which end of the chain the walk has reached, to decide each link's direction.
			// Example: from N1, link N1→N2 is queued Forward and the walk moves to N2; a next link
			// N3→N2 does not start at N2, so it is queued Reverse and the walk moves to N3.
			TransferNode currentNode = GetFirstNode ();
			using (ReadOnlyListView<LinkElement2>.ListViewEnumerator candidates = transfer.GetCandidateLinks ().GetListEnumerator ()) {
				while (candidates.MoveNext ()) {
					LinkElement2 link = candidates.CurrentItem;
					pathLinks.Add (link);
					// Tracing formats one message per reserved link, with the entity, link,
					// network and both endpoint names as arguments.
					if (transfer.GetModel ().TraceFlag) {
						string emO = ResourceStrings.PlannedPathReservingLink ();
						object[] objChk = { GetVehicle ().HierarchicalName, link.HierarchicalName, GetNetwork ().HierarchicalName, GetFirstNode ().HierarchicalName, GetLastNode ().HierarchicalName };
						string emP = string.Format (emO, objChk);
						transfer.GetModel ().traceMethod (transfer.GetModel (), ScopeKind.Scope0, emP);
					}
					if (currentNode == link.StartNode ()) {
						link.QueueTraveler (TrafficDirection.Forward);
						currentNode = link.EndNode ();
					} else {
						link.QueueTraveler (TrafficDirection.Reverse);
						currentNode = link.StartNode ();
					}
				}
			}
			// Created only after all links are added, because a List enumerator becomes invalid
			// once the list is modified.
			linkEnumerator = pathLinks.GetEnumerator ();
			// The entity points back to this traverser until FinishTraversal clears the reference.
			GetVehicle ().FacilityRef = this;
		}

		internal TravelingEntity GetVehicle ()
		{
			return vehicle;
		}

		/// <summary>
		/// Moves all four subscriptions from the old entity to the new one; passing the same entity
		/// does nothing, and null only unsubscribes.
		/// </summary>
		private void SetVehicle (TravelingEntity value)
		{
			if (value != vehicle) {
				if (vehicle != null) {
					vehicle.GetCurrentTravelModeState ().RemoveSubscription (vehicleResetHandler, null);
					vehicle.GetCurrentNetworkState ().RemoveSubscription (vehicleExpressionHandler, null);
					vehicle.RemoveArrivedHandler (arrivedHandler);
					vehicle.RemoveInitializedHandler (initializedHandler);
				}
				vehicle = value;
				if (vehicle != null) {
					vehicle.GetCurrentTravelModeState ().AddSubscription (vehicleResetHandler, null);
					vehicle.GetCurrentNetworkState ().AddSubscription (vehicleExpressionHandler, null);
					vehicle.AddArrivedHandler (arrivedHandler);
					vehicle.AddInitializedHandler (initializedHandler);
				}
			}
		}

		internal NetworkRunSpace GetNetwork ()
		{
			return network;
		}

		/// <summary>
		/// While a network is set, any change to its links ends the traversal through
		/// OnLinksChanged.
		/// </summary>
		private void SetNetwork (NetworkRunSpace value)
		{
			if (value != network) {
				if (network != null) {
					network.RemoveLinksChangedHandler (linksChangedHandler);
				}
				network = value;
				if (network != null) {
					network.AddLinksChangedHandler (linksChangedHandler);
				}
			}
		}

		internal TransferNode GetFirstNode ()
		{
			return firstNode;
		}

		private void SetFirstNode (TransferNode value)
		{
			firstNode = value;
		}

		internal TransferNode GetLastNode ()
		{
			return lastNode;
		}

		private void SetLastNode (TransferNode value)
		{
			lastNode = value;
		}
			
		internal ReadOnlyListView<LinkElement2> Links { get; private set; }

		/// <summary>
		/// Returns null once every link has been yielded, and on each call after that.
		/// </summary>
		internal LinkElement2 NextLink ()
		{
			if (linkEnumerator.MoveNext ()) {
				return linkEnumerator.Current;
			}
			return null;
		}

		/// <summary>
		/// Releases only the links the enumerator has not yet yielded, so a link already returned
		/// by NextLink keeps its queued traveler. Ends by returning this object to the pool, so the
		/// caller must not use it afterwards.
		/// </summary>
		internal void FinishTraversal ()
		{
			while (linkEnumerator.MoveNext ()) {
				if (run.TraceFlag) {
					string emO = ResourceStrings.PlannedPathUnreservingLink ();
					object[] objChk = { GetVehicle ().HierarchicalName, linkEnumerator.Current.HierarchicalName, GetNetwork ().HierarchicalName, GetFirstNode ().HierarchicalName, GetLastNode ().HierarchicalName };
					string emP = string.Format (emO, objChk);
					run.traceMethod (null, ScopeKind.Scope0, emP);
				}
				linkEnumerator.Current.DequeueTraveler ();
			}
			// Must happen before ReturnToPool, whose Reset sets the vehicle to null.
			GetVehicle ().FacilityRef = null;
			ReturnToPool ();
		}

		internal PathTraverser GetNextPooled ()
		{
			return nextPooled;
		}

		internal void SetNextPooled (PathTraverser value)
		{
			nextPooled = value;
		}

		/// <summary>
		/// Called by the pool on return; setting the vehicle and network to null unsubscribes every
		/// handler, so later events no longer reach this recycled object.
		/// </summary>
		internal void Reset ()
		{
			SetVehicle (null);
			SetNetwork (null);
			SetFirstNode (null);
			SetLastNode (null);
			pathLinks.Clear ();
		}

		/// <summary>
		/// A travel-mode reset, a network-state change, a link change, arrival and
		/// re-initialisation all end the traversal the same way.
		/// </summary>
		private void OnVehicleReset (StateInstance state)
		{
			FinishTraversal ();
		}

		private void OnVehicleExpressionChanged (StateInstance state)
		{
			FinishTraversal ();
		}

		private void OnLinksChanged (object sender, EventArgs e)
		{
			FinishTraversal ();
		}

		private void OnVehicleArrived (TravelingEntity entity)
		{
			FinishTraversal ();
		}

		private void OnVehicleInitialized (object sender, EventArgs e)
		{
			FinishTraversal ();
		}

		private void ReturnToPool ()
		{
			run.GetPathTraverserPool ().Return (this);
		}
	}
}
