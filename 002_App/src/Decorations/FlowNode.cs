/*
 * Builds a graph of flow nodes from model steps, rewires that graph, and then lays it out on a
 * grid. A FlowNode constructor recurses along each step's main, alternate and second alternate
 * exits, sharing one dictionary so a step reached twice reuses its node and cycles close on
 * existing nodes. Exits without a target end in placeholder nodes of kind Justify. Each link is
 * stored as a node's outgoing field and in its destination's Incoming list, and the static methods
 * edit these links in place. LayoutNode then walks the finished graph depth first, giving each
 * node a Depth and Height and routing links to already placed nodes through LinkSlot; the
 * RouteGraph's Nodes list and MaxDepth are shared across that walk.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AddInLoading;
using Expressions2;
using ModelElements;
using Steps;
using Tables;
using Textures;
using Dorvetec.Containers;

namespace Decorations
{
#pragma warning disable cs1591
    /// <summary>
    /// Kind records the node's role: Center for ProcessTokenHandler steps, which ReachesBegin and
    /// SourceIsBegin treat as a start; Right for EndInstance steps, which get no outgoing links;
    /// Justify for placeholder ends; and Left for everything else.
    /// </summary>
    internal class FlowNode
    {
        public enum LinkKind
        {
            Forward = 0,
            Backward = 1
        }

        /// <summary>
        /// IsConnector and IsEnabled are set only by the definition constructor, from a
        /// MultipleItemDefinition. Nodes built from steps keep false and true.
        /// </summary>
        public readonly bool IsConnector;
        public readonly bool IsEnabled = true;
        private readonly List<FlowLink> incoming = new List<FlowLink>();
        /// <summary>
        /// Stays Color.Empty for step nodes. LayoutNode takes the tint from the step itself
        /// whenever an Element exists.
        /// </summary>
        private readonly Color color = Color.Empty;

        /// <summary>
        /// The node registers itself in processed before it follows its exits. A link that loops
        /// back to this step therefore finds this node instead of recursing without end. Recursion
        /// depth grows with the length of the exit chain.
        /// </summary>
        public FlowNode(ModelStep node, Dictionary<ModelStep, FlowNode> processed)
        {
            this.element = node;
            processed[this.element] = this;
            this.kind = AlignmentMode.Left;
            if (this.element is ProcessTokenHandler)
            {
                this.kind = AlignmentMode.Center;
            }
            else if (this.element is EndInstance)
            {
                this.kind = AlignmentMode.Right;
            }

            // End steps stop the recursion, so any exits they have are not followed.
            if (this.kind != AlignmentMode.Right)
            {
                this.BuildLink(ref this.mainLink, StepExitType.Main, this.element.PrimaryExit, processed);
                this.BuildLink(ref this.alternateLink, StepExitType.Alternate, this.element.AlternateExit, processed);
                this.BuildLink(ref this.secondAlternateLink, StepExitType.SecondAlternate, this.element.SecondAlternateExit, processed);
            }
        }

        /// <summary>
        /// Builds an unconnected node from a definition rather than from a model step. Because
        /// element stays null, Name and IsMarked come from the stored name and isStep.
        /// </summary>
        private FlowNode(StepDefinition tt, Color color)
        {
            this.name = tt.Name;
            this.isStep = tt is Resources2.StepDefinition;
            MultipleItemDefinition multipleDefinition = tt as MultipleItemDefinition;
            if (multipleDefinition != null)
            {
                this.IsConnector = true;
                this.IsEnabled = multipleDefinition.Enabled;
            }

            // A definition with more than two exits gets a placeholder alternate link, so the node
            // has a branch without any model behind it. That placeholder's Incoming list is not
            // filled.
            if (tt.ExitCount() > 2)
            {
                this.alternateLink = new FlowLink(this, new FlowNode { kind = AlignmentMode.Justify }, StepExitType.Alternate, null);
            }

            this.color = color;
        }

        public static FlowNode FromDefinition(StepDefinition tt, Color color)
        {
            return new FlowNode(tt, color);
        }

        /// <summary>
        /// Used for Justify placeholder ends; callers outside the constructors set kind themselves.
        /// </summary>
        private FlowNode()
        {
            this.kind = AlignmentMode.Left;
        }

        /// <summary>
        /// Leaves link null when the step has no such exit. The label is kept only when the owning
        /// definition has more than two exits, so two-exit steps get unlabeled links. Each link
        /// made here is also added to its destination's Incoming list.
        /// </summary>
        private void BuildLink(ref FlowLink link, StepExitType exitType, Connector arc, Dictionary<ModelStep, FlowNode> processed)
        {
            if (arc != null)
            {
                string str = ((StepDefinition)arc.Owner.definition).ExitCount() > 2 ? arc.Name : null;
                if (arc.Target != null)
                {
                    ModelStep rt = (ModelStep)arc.Target.Owner;
                    // Reusing the already built node is what joins merging paths and closes
                    // cycles.
                    if (processed.ContainsKey(rt))
                    {
                        link = new FlowLink(this, processed[rt], exitType, str);
                        processed[rt].incoming.Add(link);
                        return;
                    }

                    // The new node registers itself and builds its whole subtree before this link
                    // exists. Its Incoming list therefore receives this link only after that
                    // subtree is finished.
                    var target = new FlowNode(rt, processed);
                    link = new FlowLink(this, target, exitType, str);
                    target.incoming.Add(link);
                    return;
                }

                // Placeholders are never shared, so two open exits get two separate Justify nodes.
                var dummyEnd = new FlowNode();
                dummyEnd.kind = AlignmentMode.Justify;
                link = new FlowLink(this, dummyEnd, exitType, str);
                dummyEnd.incoming.Add(link);
            }
        }

        public AlignmentMode Kind
        {
            get { return this.kind; }
        }

        public string Name
        {
            get
            {
                if (this.element != null)
                {
                    return this.element.definition.Name;
                }

                return this.name;
            }
        }

        public bool IsMarked
        {
            get
            {
                if (this.element != null)
                {
                    return this.element is StepInstance;
                }

                return this.isStep;
            }
        }

        public string InstanceName
        {
            get
            {
                if (this.element != null)
                {
                    return this.element.InstanceName;
                }

                return null;
            }
        }

        private FlowNode Find(ModelStep eventTriggerNode)
        {
            return this.Find(eventTriggerNode, new List<FlowNode>());
        }

        /// <summary>
        /// Depth-first search along the main, alternate and second alternate links, in that order.
        /// checkedNodes stops repeat visits so cycles end. The first node whose element equals the
        /// step is returned, or null when no such node is reachable.
        /// </summary>
        private FlowNode Find(ModelStep eventTriggerNode, List<FlowNode> checkedNodes)
        {
            if (!checkedNodes.Contains(this))
            {
                checkedNodes.Add(this);
                if (this.element == eventTriggerNode)
                {
                    return this;
                }

                FlowNode found = null;
                if ((found = this.FindThrough(this.MainLink, eventTriggerNode, checkedNodes)) != null)
                {
                    return found;
                }

                if ((found = this.FindThrough(this.alternateLink, eventTriggerNode, checkedNodes)) != null)
                {
                    return found;
                }

                if ((found = this.FindThrough(this.secondAlternateLink, eventTriggerNode, checkedNodes)) != null)
                {
                    return found;
                }
            }

            return null;
        }

        private FlowNode FindThrough(FlowLink link, ModelStep nodeToSearchFor, List<FlowNode> checkedNodes)
        {
            if (link != null)
            {
                return link.Destination.Find(nodeToSearchFor, checkedNodes);
            }

            return null;
        }

        /// <summary>
        /// Lets ExitSelector choose among the links entering node. The cast back relies on each
        /// segment passed in being a FlowLink.
        /// </summary>
        private static FlowLink SelectIncoming(FlowNode node)
        {
            return (FlowLink)ExitSelector.PickBestExit(node.incoming.ConvertAll<IFlowSegment>(e => e));
        }

        /// <summary>
        /// True when some incoming link other than exit comes from a node that can be traced
        /// backwards to a Center node. This node is pre-marked as checked, so paths that only loop
        /// back through it do not count. Example: with begin → A → this and this → B → this, asking
        /// about B's link leaves A's link, which reaches begin, so the result is true. Asking about
        /// A's link leaves B's, whose only way back is through this node, so the result is false.
        /// </summary>
        public bool HasOtherSource(FlowLink exit)
        {
            var hashSet = new HashSet<FlowNode> { this };
            var list = new List<FlowLink>(this.Incoming);
            // Remove drops only the first matching entry.
            list.Remove(exit);
            if (list.Any(link => link.Source.ReachesBegin(hashSet)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The checked test runs before the Center test. If HasOtherSource started from a Center
        /// node, reaching that node again does not count. Any other Center node returns true before
        /// it is added.
        /// </summary>
        private bool ReachesBegin(HashSet<FlowNode> checkedNodes)
        {
            if (checkedNodes.Contains(this))
            {
                return false;
            }

            if (this.Kind == AlignmentMode.Center)
            {
                return true;
            }

            checkedNodes.Add(this);
            if (new List<FlowLink>(this.Incoming).Any(link => link.Source.ReachesBegin(checkedNodes)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inserts newEvent in front of the node for nodeToWatchFor. One incoming link, chosen by
        /// SelectIncoming, is redirected to newEvent, and newEvent gets a new main link to that
        /// node. Example: A → B becomes A → newEvent → B, while other links into B stay as they
        /// were. Returns false and changes nothing when the step is not reachable from graph.
        /// </summary>
        public static bool MoveMainLink(FlowNode graph, FlowNode newEvent, ModelStep nodeToWatchFor, StepExitType exitType)
        {
            FlowNode found = graph.Find(nodeToWatchFor);
            if (found == null)
            {
                return false;
            }

            var selected = SelectIncoming(found);
            selected.Destination = newEvent;
            newEvent.incoming.Add(selected);
            found.incoming.Remove(selected);
            newEvent.mainLink = new FlowLink(newEvent, found, StepExitType.Main, null);
            found.incoming.Add(newEvent.MainLink);
            return true;
        }

        /// <summary>
        /// Inserts newEvent after the found node on the given exit. Example: B –alternate→ C
        /// becomes B –alternate→ newEvent –main→ C, with the former destination held in source.
        /// When found has no such exit nothing changes, yet the result is still true. False comes
        /// only when the step is not found.
        /// </summary>
        public static bool MoveExitLink(FlowNode graph, FlowNode newEvent, ModelStep nodeToWatchFor, StepExitType exitType)
        {
            FlowNode found = graph.Find(nodeToWatchFor);
            if (found == null)
            {
                return false;
            }

            FlowLink exitLink = null;
            switch (exitType)
            {
                case StepExitType.Main:
                    exitLink = found.MainLink;
                    break;
                case StepExitType.Alternate:
                    exitLink = found.alternateLink;
                    break;
                case StepExitType.SecondAlternate:
                    exitLink = found.secondAlternateLink;
                    break;
            }

            if (exitLink != null)
            {
                FlowNode source = exitLink.Destination;
                source.incoming.Remove(exitLink);
                exitLink.Destination = newEvent;
                newEvent.mainLink = new FlowLink(newEvent, source, StepExitType.Main, null);
                newEvent.incoming.Add(exitLink);
                source.incoming.Add(newEvent.MainLink);
            }

            return true;
        }

        /// <summary>
        /// Bypasses the found node on its main path by redirecting its best incoming link straight
        /// to its main destination, so P → X → N becomes P → N. The found node must have a main
        /// link. It keeps that main link and its other incoming links, and it is returned; null is
        /// returned when the step is not reachable.
        /// </summary>
        public static FlowNode DetachNode(FlowNode graph, ModelStep nodeToRemove)
        {
            FlowNode found = graph.Find(nodeToRemove);
            if (found != null)
            {
                FlowNode next = found.MainLink.Destination;
                // The found node's link leaves next's Incoming list before the redirected link
                // joins it, so next does not count both.
                next.Incoming.Remove(found.MainLink);
                FlowLink selected = SelectIncoming(found);
                next.Incoming.Add(selected);
                found.incoming.Remove(selected);
                selected.Destination = next;
                return found;
            }

            return null;
        }

        /// <summary>
        /// Points one exit of the found node at the node for newEndNode, searched from graph, or at
        /// a fresh Justify placeholder when newEndNode is null. The link leaves its old
        /// destination's Incoming list first. newEndNode must be reachable from graph so the lookup
        /// yields a node to attach. Returns the found node, or null when it is not reachable, in
        /// which case nothing changes.
        /// </summary>
        public static FlowNode ReplaceExitTarget(FlowNode graph, ModelStep nodeWithStepExitToChange, StepExitType exitTypeToChange, ModelStep newEndNode)
        {
            FlowNode found = graph.Find(nodeWithStepExitToChange);
            if (found != null)
            {
                FlowLink link = null;
                switch (exitTypeToChange)
                {
                    case StepExitType.Main:
                        link = found.MainLink;
                        break;
                    case StepExitType.Alternate:
                        link = found.alternateLink;
                        break;
                    case StepExitType.SecondAlternate:
                        link = found.secondAlternateLink;
                        break;
                }

                if (link != null)
                {
                    link.Destination.incoming.Remove(link);
                    if (newEndNode != null)
                    {
                        var nodeToConnectTo = graph.Find(newEndNode);
                        link.Destination = nodeToConnectTo;
                        nodeToConnectTo.incoming.Add(link);
                    }
                    else
                    {
                        var dummyEnd = new FlowNode { kind = AlignmentMode.Justify };
                        link.Destination = dummyEnd;
                        dummyEnd.incoming.Add(link);
                    }
                }

                return found;
            }

            return null;
        }

        public ModelStep Element
        {
            get { return this.element; }
        }

        public FlowLink MainLink
        {
            get { return this.mainLink; }
        }

        public FlowLink AlternateLink
        {
            get { return this.alternateLink; }
        }

        public FlowLink SecondAlternateLink
        {
            get { return this.secondAlternateLink; }
        }

        public List<FlowLink> Incoming
        {
            get { return this.incoming; }
        }

        public Color Color
        {
            get { return this.color; }
        }

        /// <summary>
        /// A directed edge between two FlowNodes. Source is fixed at creation, while Destination is
        /// reassigned by the static rewiring methods. Its IFlowSegment members describe the link
        /// and its source for ExitSelector.PickBestExit.
        /// </summary>
        public class FlowLink : IFlowSegment
        {
            private FlowNode destination;
            private readonly FlowNode source;
            private readonly StepExitType exitType;
            private readonly string tag;

            public FlowLink(FlowNode source, FlowNode end, StepExitType exitType, string arcLabel)
            {
                this.source = source;
                this.Destination = end;
                this.exitType = exitType;
                this.tag = arcLabel;
            }

            public FlowNode Destination
            {
                get { return this.destination; }
                set { this.destination = value; }
            }

            public FlowNode Source
            {
                get { return this.source; }
            }

            public StepExitType ExitType
            {
                get { return this.exitType; }
            }

            public string Tag
            {
                get { return this.tag; }
            }

            public bool IsAlternateExit
            {
                get
                {
                    return this.ExitType == StepExitType.Alternate || this.ExitType == StepExitType.SecondAlternate;
                }
            }

            public bool HasSource
            {
                get
                {
                    return this.Source != null;
                }
            }

            public int SourceIncomingCount
            {
                get
                {
                    return this.Source.Incoming.Count;
                }
            }

            public bool SourceIsBegin
            {
                get
                {
                    return this.Source.Kind == AlignmentMode.Center;
                }
            }

            public bool LoopsToSource
            {
                get
                {
                    return this.Source == this.Destination;
                }
            }

            /// <summary>
            /// ConvertAll builds a new list on each read, so changing the result leaves
            /// Source.Incoming as it is.
            /// </summary>
            public IList<IFlowSegment> ExitsIntoSource
            {
                get
                {
                    return this.Source.Incoming.ConvertAll<IFlowSegment>(link => link);
                }
            }

            public object ActualObject
            {
                get
                {
                    return this;
                }
            }
        }

        private readonly ModelStep element;
        private AlignmentMode kind;
        private readonly string name;
        private readonly bool isStep;
        private FlowLink mainLink;
        private FlowLink alternateLink;
        private FlowLink secondAlternateLink;
    }

    /// <summary>
    /// One laid-out node. Depth holds the x passed to the constructor and Height holds the y, and
    /// graph.Nodes keeps one entry per Height. LinkSlot raises Rank for each routed link whose span
    /// includes this node's row entry. Each slot records how the matching outgoing link is routed.
    /// </summary>
    internal class LayoutNode
    {
        public LayoutSlot MainSlot;
        public LayoutSlot AlternateSlot;
        public LayoutSlot SecondSlot;
        private readonly RouteGraph graph;
        private readonly FlowNode node;
        private int rank;
        private int depth;
        private int height;
        private bool isBreakpoint;
        private bool isMarked;
        private bool isSelected;
        private Color tint;
        private string caption;

        public FlowNode Node
        {
            get { return this.node; }
        }

        public int Rank
        {
            get { return this.rank; }
            set { this.rank = value; }
        }

        public int Depth
        {
            get { return this.depth; }
            set { this.depth = value; }
        }

        public int Height
        {
            get { return this.height; }
            set { this.height = value; }
        }

        public bool IsBreakpoint
        {
            get { return this.isBreakpoint; }
            set { this.isBreakpoint = value; }
        }

        public bool IsMarked
        {
            get { return this.isMarked; }
            set { this.isMarked = value; }
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set { this.isSelected = value; }
        }

        public Color Tint
        {
            get { return this.tint; }
            set { this.tint = value; }
        }

        public string Caption
        {
            get { return this.caption; }
            set { this.caption = value; }
        }

        /// <summary>
        /// Places currentNode at (x, y) and records it in processedNodes. It then lays out unplaced
        /// exit targets depth first, while targets already placed are routed by LinkSlot instead.
        /// The main chain is finished before the alternates, so MaxDepth may have grown by the time
        /// an alternate target is placed.
        /// </summary>
        public LayoutNode(RouteGraph model, Dictionary<FlowNode, LayoutNode> processedNodes, FlowNode currentNode, int x, int y)
        {
            this.node = currentNode;
            this.graph = model;
            processedNodes[this.node] = this;
            this.Depth = x;
            this.Height = y;
            // At this point Rank is still 0, so (Rank + 2) / 4 is 0 by integer division. An
            // existing row entry is therefore replaced only when x is strictly larger than its
            // Depth; on a tie the earlier node stays.
            if (y >= this.graph.Nodes.Count)
            {
                model.Nodes.Add(this);
            }
            else if (x > this.graph.Nodes[y].Depth + (this.Rank + 2) / 4)
            {
                model.Nodes[y] = this;
            }

            // Placeholder and definition nodes have no Element, so they get only the stored color
            // as their tint.
            if (currentNode.Element != null)
            {
                this.IsBreakpoint = currentNode.Element.Breakpoint != null;
                this.IsMarked = currentNode.Element is StepInstance;
                this.Tint = currentNode.Element.Color;
                this.Caption = currentNode.Element.GetSummary();
            }
            else
            {
                this.Tint = currentNode.Color;
            }

            this.IsSelected = currentNode.IsConnector;
            // Slots are structs, so they are passed by ref and LinkSlot writes into this node's
            // own fields. Target is assigned after that call.
            if (currentNode.MainLink != null)
            {
                this.MainSlot.Label = currentNode.MainLink.Tag;
                FlowNode mainTarget = currentNode.MainLink.Destination;
                if (processedNodes.ContainsKey(mainTarget))
                {
                    this.LinkSlot(ref this.MainSlot, processedNodes[mainTarget], true);
                    this.MainSlot.Target = processedNodes[mainTarget];
                }
                else
                {
                    // An unplaced main target goes one row lower, at Depth model.MaxDepth, without
                    // incrementing it.
                    this.MainSlot.Mode = ResultKind.Unknown;
                    this.MainSlot.Target = new LayoutNode(model, processedNodes, mainTarget, model.MaxDepth, y + 1);
                }
            }

            if (currentNode.AlternateLink != null)
            {
                this.AlternateSlot.Label = currentNode.AlternateLink.Tag;
                FlowNode alternateTarget = currentNode.AlternateLink.Destination;
                if (processedNodes.ContainsKey(alternateTarget))
                {
                    this.LinkSlot(ref this.AlternateSlot, processedNodes[alternateTarget], false);
                    this.AlternateSlot.Target = processedNodes[alternateTarget];
                }
                else
                {
                    this.AlternateSlot.Mode = ResultKind.Ready;
                    // With a second alternate present, the alternate target drops a row; otherwise
                    // it stays on this row. Example: from row 3 with both alternates, both targets
                    // go to row 4, each at its own newly incremented MaxDepth.
                    int targetHeight = y + ((currentNode.SecondAlternateLink != null) ? 1 : 0);
                    this.AlternateSlot.Target = new LayoutNode(model, processedNodes, alternateTarget, ++model.MaxDepth, targetHeight);
                }
            }

            if (currentNode.SecondAlternateLink != null)
            {
                this.SecondSlot.Label = currentNode.SecondAlternateLink.Tag;
                FlowNode secondTarget = currentNode.SecondAlternateLink.Destination;
                if (processedNodes.ContainsKey(secondTarget))
                {
                    this.LinkSlot(ref this.SecondSlot, processedNodes[secondTarget], false);
                    this.SecondSlot.Target = processedNodes[secondTarget];
                }
                else
                {
                    this.SecondSlot.Mode = ResultKind.Ready;
                    this.SecondSlot.Target = new LayoutNode(model, processedNodes, secondTarget, ++model.MaxDepth, y + 1);
                }
            }
        }

        /// <summary>
        /// Routes a link to a node that is already placed. A target in the same or an earlier row
        /// spans from that row to this one and counts as backward; a later row covers only the rows
        /// strictly between. Every row entry in the span gets its Rank raised. The link takes the
        /// Depth and Rank of the entry scoring highest on 2·Depth + 1 + Rank, and the first entry
        /// wins ties. Example: entries with Depth 2 and Depth 3, both raised to Rank 1, score 6 and
        /// 8, so the link takes Depth 3 and Rank 1.
        /// </summary>
        public void LinkSlot(ref LayoutSlot link, LayoutNode nextNode, bool isMainLink)
        {
            int nextHeight = nextNode.Height;
            bool backward = false;
            int first;
            int last;
            if (nextHeight <= this.Height)
            {
                first = nextHeight;
                last = this.Height;
                backward = true;
            }
            else
            {
                first = this.Height + 1;
                last = nextHeight - 1;
                // Adjacent rows leave no rows in between. A target with larger Depth, or any main
                // link, gets Ready. Otherwise the link gets Failed, takes this node's raised Rank
                // and its Depth, and MaxDepth is raised to at least one past this Depth.
                if (first > last)
                {
                    if (nextNode.Depth > this.Depth)
                    {
                        link.Mode = ResultKind.Ready;
                        return;
                    }

                    if (isMainLink)
                    {
                        link.Mode = ResultKind.Ready;
                        return;
                    }

                    link.Mode = ResultKind.Failed;
                    this.Rank = this.Rank + 1;
                    link.Rank = this.Rank;
                    link.Depth = this.Depth;
                    this.graph.MaxDepth = Math.Max(this.graph.MaxDepth, link.Depth + 1);
                    return;
                }
            }

            int best = 0;
            for (int i = first; i <= last; i++)
            {
                LayoutNode rowNode = this.graph.Nodes[i];
                rowNode.Rank = rowNode.Rank + 1;
                int score = rowNode.Depth + 1 + rowNode.Depth + rowNode.Rank;
                if (score > best)
                {
                    link.Depth = rowNode.Depth;
                    link.Rank = rowNode.Rank;
                    best = score;
                }
            }

            // A forward main link, or a link whose chosen Depth and this node's Depth are both
            // smaller than the target's Depth, gets Ready with Rank 0. All other links get Failed,
            // and a forward link that is not the main one gets SpanIndex one past MaxDepth.
            if ((!backward && isMainLink) || (link.Depth < nextNode.Depth && this.Depth < nextNode.Depth))
            {
                link.Mode = ResultKind.Ready;
                link.Rank = 0;
            }
            else
            {
                link.Mode = ResultKind.Failed;
                if (!backward && !isMainLink)
                {
                    link.SpanIndex = this.graph.MaxDepth + 1;
                }
            }

            // A nonzero Rank adds one to MaxDepth. Ready links reach here with Rank 0, so they
            // never add to it.
            if (link.Rank > 0)
            {
                this.graph.MaxDepth++;
            }
        }

        /// <summary>
        /// Visits this node and every node reachable through slot targets, depth first. The visited
        /// list makes each node run once even when the graph has cycles.
        /// </summary>
        private void VisitAll(Action<LayoutNode> visit, List<LayoutNode> visited)
        {
            if (!visited.Contains(this))
            {
                visited.Add(this);
                visit(this);
                if (this.MainSlot.Target != null)
                {
                    this.MainSlot.Target.VisitAll(visit, visited);
                }

                if (this.AlternateSlot.Target != null)
                {
                    this.AlternateSlot.Target.VisitAll(visit, visited);
                }

                if (this.SecondSlot.Target != null)
                {
                    this.SecondSlot.Target.VisitAll(visit, visited);
                }
            }
        }

        /// <summary>
        /// The largest Depth among this node and every node reachable from it. The full walk runs
        /// again on each read.
        /// </summary>
        public int MaxDepth
        {
            get
            {
                int maxY = -1;
                this.VisitAll(delegate (LayoutNode visitedNode)
                {
                    if (visitedNode.Depth > maxY)
                    {
                        maxY = visitedNode.Depth;
                    }
                }, new List<LayoutNode>());
                return maxY;
            }
        }

        public int MaxHeight
        {
            get
            {
                int maxDim = -1;
                this.VisitAll(delegate (LayoutNode visitedNode)
                {
                    if (visitedNode.Height > maxDim)
                    {
                        maxDim = visitedNode.Height;
                    }
                }, new List<LayoutNode>());
                return maxDim;
            }
        }

        /// <summary>
        /// Routing result for one outgoing link, filled by the constructor and LinkSlot.
        /// ExitTracker.ApplyLayoutSlot later copies it: Rank becomes StartIndex, SpanIndex becomes
        /// EndIndex, and Target's position becomes Span.
        /// </summary>
        public struct LayoutSlot
        {
            public ResultKind Mode;
            public int Rank;
            public int SpanIndex;
            public int Depth;
            public LayoutNode Target;
            public string Label;
        }
    }
#pragma warning restore cs1591
}
