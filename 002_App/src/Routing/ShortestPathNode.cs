/*
 * Computes and caches single-source shortest paths from one node of a network, with Dijkstra's
 * algorithm over the node's outgoing links. The result is one label per network node index: the
 * first link leaving this node, the last link entering the target, the length, the cost-weighted
 * length and a turn count. The queries FindNextLink, GetNextLink, GetDistance, GetWeight, GetHops
 * and FillLinks all recompute the labels lazily when the network's UpdateCount has moved past
 * lastUpdate. When the network's tie-breaker is on, links of equal priority are kept per node and
 * used to prefer routes with fewer turns. Instances are recycled through ShortestPathNodePool,
 * which calls Assign and Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvetec.DorvetecEnums;
using App.Experiments;
using App.Inventory;
using ComponentExtensions;
using Expressions2;
using Localization;
using Nodes;
using Scheduling;

namespace Routing
{
	internal class ShortestPathNode
	{
		/// <summary>
		/// Position of this node in the network's NodesView; every label array is indexed by these
		/// positions.
		/// </summary>
		private int index;
		private NetworkRunSpace network;
		private TransferNode node;
		private ShortestPathNode nextFree;
		private readonly ReadOnlyListView<LinkElement2> incomingLinksView;
		private readonly ReadOnlyListView<LinkElement2> outgoingLinksView;
		/// <summary>
		/// UpdateCount value at the last recomputation; a smaller value than the network's current
		/// count means the labels are stale.
		/// </summary>
		private double lastUpdate;
		private readonly List<LinkElement2> incomingLinks = new List<LinkElement2> ();
		private readonly List<LinkElement2> outgoingLinks = new List<LinkElement2> ();
		/// <summary>
		/// Best label per target index; for the target at index i it holds the first and last link
		/// of the chosen path from this node.
		/// </summary>
		private PathPriority[] labels = Array.Empty<PathPriority> ();
		/// <summary>
		/// Per target, the edges of other labels that compared equal to the stored one; filled only
		/// while the tie-breaker is enabled.
		/// </summary>
		private List<LinkCandidate>[] tiedCandidates = Array.Empty<List<LinkCandidate>> ();
		/// <summary>
		/// Links rejected by IsTraversable during the last search; FindNextLink skips them when
		/// choosing with a traveler.
		/// </summary>
		private readonly HashSet<LinkElement2> excludedLinks = new HashSet<LinkElement2> ();

		internal ShortestPathNode ()
		{
			incomingLinksView = ReadOnlyListExtensions.AsReadOnly<LinkElement2> (incomingLinks);
			outgoingLinksView = ReadOnlyListExtensions.AsReadOnly<LinkElement2> (outgoingLinks);
		}

		internal void Assign (NetworkRunSpace network, TransferNode node)
		{
			SetNetwork (network);
			SetNode (node);
			lastUpdate = 0.0;
		}

		internal int GetIndex ()
		{
			return index;
		}

		internal void SetIndex (int value)
		{
			index = value;
		}

		internal NetworkRunSpace GetNetwork ()
		{
			return network;
		}

		private void SetNetwork (NetworkRunSpace value)
		{
			network = value;
		}

		internal TransferNode GetNode ()
		{
			return node;
		}

		private void SetNode (TransferNode value)
		{
			node = value;
		}

		internal ShortestPathNode NextFree {
			get {
				return nextFree;
			}
			set {
				nextFree = value;
			}
		}
			
		internal void Reset ()
		{
			SetNetwork (null);
			SetNode (null);
			incomingLinks.Clear ();
			outgoingLinks.Clear ();
			labels = Array.Empty<PathPriority> ();
			excludedLinks.Clear ();
		}
			
		internal ReadOnlyListView<LinkElement2> GetIncomingLinks ()
		{
			return incomingLinksView;
		}

		internal ReadOnlyListView<LinkElement2> GetOutgoingLinks ()
		{
			return outgoingLinksView;
		}

		/// <summary>
		/// A bidirectional link counts as both incoming and outgoing. A one-way link counts as
		/// incoming at its end node and as outgoing at its start node.
		/// </summary>
		internal void AddLink (LinkElement2 link)
		{
			if (link.LinkType () == LinkType.Bidirectional || link.EndNode () == GetNode ()) {
				incomingLinks.Add (link);
			}
			if (link.LinkType () == LinkType.Bidirectional || link.StartNode () == GetNode ()) {
				outgoingLinks.Add (link);
			}
		}

		internal void RemoveLink (LinkElement2 link)
		{
			if (link.LinkType () == LinkType.Bidirectional || link.EndNode () == GetNode ()) {
				incomingLinks.Remove (link);
			}
			if (link.LinkType () == LinkType.Bidirectional || link.StartNode () == GetNode ()) {
				outgoingLinks.Remove (link);
			}
		}

		/// <summary>
		/// Runs Dijkstra from this node. Each dequeued node is marked visited, and each traversable
		/// link to an unvisited neighbour yields a candidate label. The candidate replaces the
		/// neighbour's label when PathPriority.CompareTo ranks it lower, and the neighbour is then
		/// enqueued or moved up in the heap. The search buffers are rented from the run and
		/// returned afterwards.
		/// </summary>
		internal void UpdateShortestPaths ()
		{
			ProfilerHost profiler = GetNetwork ().GetModelContext ().Tracer;
			using (profiler?.BeginScope ("Update Shortest Paths On Network")) {
				using (profiler?.BeginScope ("Update Shortest Paths On Network '" + GetNetwork ().HierarchicalName + "'")) {
					using (profiler?.BeginScope ($"Update Shortest Paths On Network '{GetNetwork ().HierarchicalName}' From Node '{GetNode ().HierarchicalName}'", this)) {
						// With no outgoing links, no search runs, but lastUpdate is still advanced
						// so queries stop triggering recomputation.
						if (outgoingLinks.Count > 0) {
							ModelRun run = GetNetwork ().GetRunContext ();
							int count = GetNetwork ().NodesView.Count;
							SearchState state = run.ExpressionPool ().Rent (count);
							bool[] visited = state.GetVisited ();
							PathHeap heap = state.GetHeap ();
							HeapNode[] heapNodes = state.GetNodes ();
							HeapNodePool heapNodePool = run.StatisticsPool ();
							// Every entry starts at infinite priority, so an index still infinite
							// after the search is unreachable from this node.
							ArrayReuse.ClearOrResize (ref labels, count);
							if (!GetNetwork ().TieBreakerEnabled) {
								for (int i = 0; i < count; i++) {
									labels [i] = PathPriority.Infinite ();
								}
							} else {
								// The candidate lists are rebuilt only when the node count
								// changes, and otherwise just cleared.
								if (tiedCandidates.Length != count) {
									tiedCandidates = Enumerable.Range (0, count).Select (i => new List<LinkCandidate> (0)).ToArray ();
								}
								for (int i = 0; i < count; i++) {
									labels [i] = PathPriority.Infinite ();
									tiedCandidates [i].Clear ();
								}
							}
							excludedLinks.Clear ();
							// The source label has zero costs and no links, so the first link of
							// each path leaving the source falls back to the link itself.
							labels [GetIndex ()] = new PathPriority (null, null, 0.0, 0.0, 0.0);
							heapNodes [GetIndex ()] = heapNodePool.Rent (GetIndex (), labels [GetIndex ()]);
							heap.Enqueue (heapNodes [GetIndex ()]);
							while (heap.Count > 0) {
								HeapNode current = heap.Dequeue ();
								ShortestPathNode link = GetNetwork ().NodesView [current.GetId ()];
								int currentIndex = link.GetIndex ();
								heapNodePool.Return (current);
								visited [currentIndex] = true;
								using (ReadOnlyListView<LinkElement2>.ListViewEnumerator outgoing = link.GetOutgoingLinks ().GetListEnumerator ()) {
									while (outgoing.MoveNext ()) {
										LinkElement2 ln = outgoing.CurrentItem;
										int nextIndex = link.GetNeighbor (ln).GetIndex ();
										if (!visited [nextIndex] && IsTraversable (link, ln)) {
											// The first link is inherited from the current node's
											// label, so every label records which outgoing link of
											// this source starts its path.
											LinkElement2 firstLink = labels [currentIndex].edge.FirstLink () ?? ln;
											LinkElement2 lastLink = ln;
											double distance = labels [currentIndex].cost + ln.SizeLength ();
											double weight = labels [currentIndex].estimate + ln.SizeLength () * GetNetwork ().GetLinkCost (ln);
											double turns = 0;
											if (GetNetwork ().TieBreakerEnabled) {
												// If continuing from the stored best path would
												// turn, an equally ranked tied path into the current
												// node that allows a straight continuation is used
												// instead, with its first link.
												int penalty = TurnPenalty (link, labels [currentIndex].edge.LastLink (), ln);
												if (penalty > 0) {
													foreach (var candidate in tiedCandidates [currentIndex]) {
														penalty = TurnPenalty (link, candidate.LastLink (), ln);
														if (penalty == 0) {
															firstLink = candidate.FirstLink ();
															break;
														}
													}
												}
												turns = labels [currentIndex].tiebreak + penalty;
											}
											PathPriority label = new PathPriority (firstLink, lastLink, distance, weight, turns);
											int comparison = label.CompareTo (labels [nextIndex]);
											if (comparison < 0) {
												labels [nextIndex] = label;
												// A null entry means the neighbour has not yet been
												// enqueued in this search.
												if (heapNodes [nextIndex] == null) {
													heapNodes [nextIndex] = heapNodePool.Rent (nextIndex, labels [nextIndex]);
													heap.Enqueue (heapNodes [nextIndex]);
												} else {
													heapNodes [nextIndex].priority = labels [nextIndex];
													heap.BubbleUp (heapNodes [nextIndex]);
												}
											}
											// A strict improvement discards earlier ties, and an
											// equal label is remembered as an alternative.
											if (GetNetwork ().TieBreakerEnabled) {
												if (comparison < 0) {
													tiedCandidates [nextIndex].Clear ();
												} else if (comparison == 0) {
													tiedCandidates [nextIndex].Add (label.edge);
												}
											}
										}
									}
								}
							}
							run.ExpressionPool ().Return (state);
						}
						// Marks the labels current and flags the network's paths as changed.
						lastUpdate = GetNetwork ().UpdateCount;
						GetNetwork ().SetPathsDirty (true);
					}
				}
			}
		}

		/// <summary>
		/// Returns the first link to take toward the target, or null when there is none. It uses
		/// the cached label directly when there is only one outgoing link, when the target is
		/// unreachable, or when neither a traveler nor the tie-breaker applies.
		/// </summary>
		internal LinkElement2 FindNextLink (ShortestPathNode target, LinkElement2 previousLink = null, bool useTraveler = false, TravelingEntity traveler = null)
		{
			if ((outgoingLinks.Count == 0) || (this == target) || (target == null) || (target.GetNetwork () != GetNetwork ())) {
				return null;
			}
			if (lastUpdate < GetNetwork ().UpdateCount) {
				UpdateShortestPaths ();
			}
			if (traveler == null) {
				useTraveler = false;
			}
			if ((outgoingLinks.Count == 1) || (double.IsPositiveInfinity (labels [target.GetIndex ()].cost)) || ((!useTraveler) && (!GetNetwork ().TieBreakerEnabled))) {
				return labels [target.GetIndex ()].edge.FirstLink ();
			}
			if (!useTraveler) {
				// LinkBuffer is a shared network list that FillLinks overwrites, so only its first
				// element is read, right away.
				List<LinkElement2> pathLinks = GetNetwork ().LinkBuffer;
				FillLinks (target, previousLink, pathLinks);
				if (pathLinks.Count <= 0) {
					return null;
				}
				return pathLinks [0];
			}
			// With a traveler, each allowed outgoing link is scored as its own length plus the
			// neighbour's remaining distance and weight to the target. With the tie-breaker on,
			// turns along the neighbour's filled path are added, including the turn from
			// previousLink.
			PathPriority best = PathPriority.Infinite ();
			foreach (LinkElement2 link in outgoingLinks) {
				if (!excludedLinks.Contains (link)) {
					if (LinkSelector.CanUseLink (traveler, link)) {
						ShortestPathNode predecessor = GetNeighbor (link);
						if (!double.IsPositiveInfinity (predecessor.GetDistance (target))) {
							LinkElement2 lastLink = default(LinkElement2);
							double penalty = 0;
							if (!GetNetwork ().TieBreakerEnabled) {
								lastLink = predecessor.GetNextLink (target) ?? link;
							} else {
								List<LinkElement2> pathLinks = GetNetwork ().LinkBuffer;
								predecessor.FillLinks (target, link, pathLinks);
								lastLink = (pathLinks.Count > 0 ? pathLinks [pathLinks.Count - 1] : link);
								penalty += TurnPenalty (this, previousLink, link);
								var pathNode = predecessor;
								var incomingLink = link;
								for (int i = 0; i < pathLinks.Count; i++) {
									penalty += TurnPenalty (pathNode, incomingLink, pathLinks [i]);
									pathNode = pathNode.GetNeighbor (pathLinks [i]);
									incomingLink = pathLinks [i];
								}
							}
							PathPriority candidate = new PathPriority (link, lastLink, link.SizeLength () + predecessor.GetDistance (target), link.SizeLength () * GetNetwork ().GetLinkCost (link) + predecessor.GetWeight (target), penalty);
							if (candidate.CompareTo (best) < 0) {
								best = candidate;
							}
						}
					}
				}
			}
			// If no link qualifies for the traveler, the choice is repeated without one.
			return best.edge.FirstLink () ?? FindNextLink (target, previousLink, false, null);
		}

		/// <summary>
		/// Returns the last link of the best path into the target, which is how FillLinks steps
		/// backwards.
		/// </summary>
		internal LinkElement2 GetNextLink (ShortestPathNode target)
		{
			if ((outgoingLinks.Count == 0) || (this == target) || (target == null) || (target.GetNetwork () != GetNetwork ())) {
				return null;
			}
			if (lastUpdate < GetNetwork ().UpdateCount) {
				UpdateShortestPaths ();
			}
			return labels [target.GetIndex ()].edge.LastLink ();
		}

		/// <summary>
		/// Returns 0 for the node itself even when it has no outgoing links, and positive infinity
		/// when the target is unreachable or in another network. GetWeight and GetHops return the
		/// other label fields the same way.
		/// </summary>
		internal double GetDistance (ShortestPathNode target)
		{
			if (this == target) {
				return 0;
			}
			if ((outgoingLinks.Count == 0) || (target == null) || (target.GetNetwork () != GetNetwork ())) {
				return double.PositiveInfinity;
			}
			if (lastUpdate < GetNetwork ().UpdateCount) {
				UpdateShortestPaths ();
			}
			return labels [target.GetIndex ()].cost;
		}

		internal double GetWeight (ShortestPathNode target)
		{
			if (this == target) {
				return 0;
			}
			if ((outgoingLinks.Count == 0) || (target == null) || (target.GetNetwork () != GetNetwork ())) {
				return double.PositiveInfinity;
			}
			if (lastUpdate < GetNetwork ().UpdateCount) {
				UpdateShortestPaths ();
			}
			return labels [target.GetIndex ()].estimate;
		}

		internal double GetHops (ShortestPathNode target)
		{
			if (this == target) {
				return 0;
			}
			if ((outgoingLinks.Count == 0) || (target == null) || (target.GetNetwork () != GetNetwork ())) {
				return double.PositiveInfinity;
			}
			if (lastUpdate < GetNetwork ().UpdateCount) {
				UpdateShortestPaths ();
			}
			return labels [target.GetIndex ()].tiebreak;
		}

		/// <summary>
		/// Rebuilds the path by walking from the target back to this node through each label's last
		/// link, then reverses it. Example for path A→B→C from A: C's last link is BC, leading to
		/// B; B's last link is AB, leading to A; [BC, AB] reversed is [AB, BC]. The list stays
		/// empty when no path exists.
		/// </summary>
		internal void FillLinks (ShortestPathNode target, LinkElement2 previousLink, List<LinkElement2> links)
		{
			links.Clear ();
			if ((outgoingLinks.Count == 0) || (this == target) || (target == null) || (target.GetNetwork () != GetNetwork ())) {
				return;
			}
			if (lastUpdate < GetNetwork ().UpdateCount) {
				UpdateShortestPaths ();
			}
			if (double.IsPositiveInfinity (labels [target.GetIndex ()].cost)) {
				return;
			}
			ShortestPathNode current = target;
			while (current != this) {
				LinkElement2 chosenLink = default(LinkElement2);
				// When the tie-breaker is on and the node has several incoming links, a tied
				// alternative is taken if it lowers the turns at the path start plus the turn into
				// the link already chosen after this node.
				if ((current.GetIncomingLinks ().Count == 1) || (!GetNetwork ().TieBreakerEnabled)) {
					chosenLink = labels [current.GetIndex ()].edge.LastLink ();
				} else {
					LinkElement2 emIThatFollow = (links.Count > 0 ? links [links.Count - 1] : null);
					chosenLink = labels [current.GetIndex ()].edge.LastLink ();
					int emTotalPenalty = TurnPenalty (this, previousLink, labels [current.GetIndex ()].edge.FirstLink ()) + TurnPenalty (current, labels [current.GetIndex ()].edge.LastLink (), emIThatFollow);
					if (emTotalPenalty > 0) {
						foreach (var fq in tiedCandidates[current.GetIndex ()]) {
							int calc = TurnPenalty (this, previousLink, fq.FirstLink ()) + TurnPenalty (current, fq.LastLink (), emIThatFollow);
							if (calc < emTotalPenalty) {
								chosenLink = fq.LastLink ();
								emTotalPenalty = calc;
								if (emTotalPenalty == 0) {
									break;
								}
							}
						}
					}
				}
				links.Add (chosenLink);
				current = current.GetNeighbor (chosenLink);
			}
			links.Reverse ();
		}

		/// <summary>
		/// A link is rejected, and recorded in excludedLinks, when its direction is not allowed
		/// from the given node or when IsLinkCostEnabled reports true for it.
		/// </summary>
		private bool IsTraversable (ShortestPathNode from, LinkElement2 link)
		{
			if (!IsAllowedDirection (from, link) || GetNetwork ().IsLinkCostEnabled (link)) {
				excludedLinks.Add (link);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Undirected graphs allow every link. Directed graphs allow leaving from the start node
		/// when the desired direction state reads 1 or 0, and from the end node when it reads 2 or
		/// 0. Flow graphs allow unidirectional links, a link whose only content is entering with
		/// nothing queued, or travel matching the link's TrafficDirection.
		/// </summary>
		private bool IsAllowedDirection (ShortestPathNode from, LinkElement2 link)
		{
			if (GetNetwork ().GraphType == NetworkShortestPathsGraphType.Undirected) {
				return true;
			} else if (GetNetwork ().GraphType == NetworkShortestPathsGraphType.Directed) {
				if (link.StartNode () == from.GetNode ()) {
					if ((link.GetDesiredDirectionState ().ReadIntegerValue () == 1) || (link.GetDesiredDirectionState ().ReadIntegerValue () == 0)) {
						return true;
					}
				} else if (link.EndNode () == from.GetNode ()) {
					if ((link.GetDesiredDirectionState ().ReadIntegerValue () == 2) || (link.GetDesiredDirectionState ().ReadIntegerValue () == 0)) {
						return true;
					}
				}
			} else if (GetNetwork ().GraphType == NetworkShortestPathsGraphType.Flow) {
				if (link.LinkType () == LinkType.Unidirectional) {
					return true;
				} else if ((link.QueuedCount () == 0) && (link.GetContentsQueue ().NumberInQueue == 1) && (link.GetContentsQueue ().GetItemQueue ().Head ().GetItem ().IsEntering ())) {
					return true;
				}
				if (link.StartNode () == from.GetNode ()) {
					if ((link.TrafficDirection () == TrafficDirection.Forward) || (link.TrafficDirection () == TrafficDirection.Both)) {
						return true;
					}
				} else if (link.EndNode () == from.GetNode ()) {
					if ((link.TrafficDirection () == TrafficDirection.Reverse) || (link.TrafficDirection () == TrafficDirection.Both)) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the path node at the other end of the link within this network, or null when the
		/// link is null or does not touch this node.
		/// </summary>
		private ShortestPathNode GetNeighbor (LinkElement2 link)
		{
			if (link?.StartNode () == GetNode ()) {
				return link.EndNode ().FindPathNode (GetNetwork ());
			} else if (link?.EndNode () == GetNode ()) {
				return link.StartNode ().FindPathNode (GetNetwork ());
			}
			return null;
		}

		/// <summary>
		/// Compares the link directions at the segments touching the node. Parallel or opposite
		/// directions count as straight (0), and anything else counts as one turn. Example:
		/// directions (1,0,0) and (0,1,0) give a dot product of 0, and |1−0| exceeds 1E-08, so the
		/// penalty is 1. Null, identical or ending links give 0.
		/// </summary>
		private static int TurnPenalty (ShortestPathNode node, LinkElement2 fromLink, LinkElement2 toLink)
		{
			if ((fromLink == null) || (toLink == null) || (fromLink == toLink) || (fromLink.IsEnding ()) || (toLink.IsEnding ())) {
				return 0;
			}
			Direction3D fromDirection;
			if (fromLink.StartNode () == node.GetNode ()) {
				fromDirection = fromLink.GetSegmentDirections () [0];
			} else {
				fromDirection = fromLink.GetSegmentDirections () [fromLink.GetSegmentDirections ().Length - 1];
			}
			Direction3D toDirection;
			if (toLink.StartNode () == node.GetNode ()) {
				toDirection = toLink.GetSegmentDirections () [0];
			} else {
				toDirection = toLink.GetSegmentDirections () [toLink.GetSegmentDirections ().Length - 1];
			}
			double dot = fromDirection.X * toDirection.X + fromDirection.Y * toDirection.Y + fromDirection.Z * toDirection.Z;
			if (Math.Abs (1 - Math.Abs (dot)) > 1E-08) {
				return 1;
			}
			return 0;
		}
	}
}
