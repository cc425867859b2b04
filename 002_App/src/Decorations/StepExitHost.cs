/*
 * Holds exit state for one laid-out step of a route graph. The host keeps the RouteGraph and a
 * LayoutNode whose FlowNode step is checked against that graph. Each exit type gets an ExitTracker
 * that refers back to the host. A tracker receives layout results through ApplyLayoutSlot and
 * computes a PropertyKind from the FlowNode link of its exit, so Layout must be assigned before
 * that state means anything.
 */
using System;
using Dorvetec.Containers;
using App.Tools;
using Decorations;

namespace Decorations
{
#pragma warning disable cs1591
    internal class StepExitHost
    {
        private readonly RouteGraph graph;
        private string name;
        private string label;
        private readonly ExitTracker mainExit;
        private LayoutNode layout;
        private AlignmentMode kind;

        public StepExitHost(RouteGraph graph)
        {
            this.graph = graph;
            mainExit = new ExitTracker(this, StepExitType.Main);
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public string Label
        {
            get { return this.label; }
            set { this.label = value; }
        }

        /// <summary>
        /// Counts graph links into this host's step through RouteGraph.CountLinksTo. Layout and its
        /// Node must be set before this is called.
        /// </summary>
        public int ResolveExitIndex()
        {
            return this.graph.CountLinksTo(this.Layout.Node.Element);
        }

        /// <summary>
        /// Routed means a layout node exists and the graph accepts its step. Otherwise IsExitOf
        /// returns false and ComputeState returns None.
        /// </summary>
        public bool IsRouted
        {
            get
            {
                return this.Layout != null && this.Layout.Node != null && this.graph.IsAcceptedBy(this.Layout.Node.Element);
            }
        }

        /// <summary>
        /// True only for a routed host whose exitType equals the last exit type reported by the
        /// graph's Host.
        /// </summary>
        public bool IsExitOf(StepExitType exitType)
        {
            if (this.IsRouted && this.graph.Host.GetLastExitType() == exitType)
            {
                return true;
            }

            return false;
        }

        public ExitTracker MainExit
        {
            get { return this.mainExit; }
        }

        public LayoutNode Layout
        {
            get { return this.layout; }
            set { this.layout = value; }
        }

        public AlignmentMode Kind
        {
            get { return this.kind; }
            set { this.kind = value; }
        }

        public class ExitTracker
        {
            private readonly StepExitHost host;
            private readonly StepExitType exitType;

            public ExitTracker(StepExitHost parent, StepExitType exitType)
            {
                this.host = parent;
                this.exitType = exitType;
            }

            public ExitSpan Span;
            private int startIndex;
            private int endIndex;
            private ResultKind mode;
            private string tag;

            /// <summary>
            /// Copies a slot's routing into this tracker: the target's Depth and Height form Span,
            /// Rank becomes StartIndex, and SpanIndex becomes EndIndex. Returns 1 when it copies,
            /// and 0 for a slot with no target, leaving the earlier values in place.
            /// </summary>
            public int ApplyLayoutSlot(LayoutNode.LayoutSlot exitLink)
            {
                if (exitLink.Target != null)
                {
                    this.Span = new ExitSpan(exitLink.Target.Depth, exitLink.Target.Height);
                    this.StartIndex = exitLink.Rank;
                    this.EndIndex = exitLink.SpanIndex;
                    this.Mode = exitLink.Mode;
                    this.Tag = exitLink.Label;
                    return 1;
                }

                return 0;
            }

            public int StartIndex
            {
                get { return this.startIndex; }
                set { this.startIndex = value; }
            }

            public int EndIndex
            {
                get { return this.endIndex; }
                set { this.endIndex = value; }
            }

            public ResultKind Mode
            {
                get { return this.mode; }
                set { this.mode = value; }
            }

            public string Tag
            {
                get { return this.tag; }
                set { this.tag = value; }
            }

            /// <summary>
            /// Picks the flow link for this tracker's exit type and classifies it on two tests. The
            /// first asks whether the link's destination has another incoming path back to a Center
            /// node; the second asks whether this exit type is the graph host's last one. Both true
            /// gives Choice, only the first gives Boolean, only the second gives Number, and
            /// neither gives Text. An unrouted host, a missing link or a missing destination gives
            /// None.
            /// </summary>
            public PropertyKind ComputeState
            {
                get
                {
                    if (this.host.IsRouted)
                    {
                        FlowNode.FlowLink exit = null;
                        switch (this.exitType)
                        {
                            case StepExitType.Main:
                                exit = this.host.Layout.Node.MainLink;
                                break;
                            case StepExitType.Alternate:
                                exit = this.host.Layout.Node.AlternateLink;
                                break;
                            case StepExitType.SecondAlternate:
                                exit = this.host.Layout.Node.SecondAlternateLink;
                                break;
                        }

                        if (exit != null && exit.Destination != null)
                        {
                            if (exit.Destination.HasOtherSource(exit))
                            {
                                if (this.host.IsExitOf(this.exitType))
                                {
                                    return PropertyKind.Choice;
                                }

                                return PropertyKind.Boolean;
                            }

                            if (this.host.IsExitOf(this.exitType))
                            {
                                return PropertyKind.Number;
                            }

                            return PropertyKind.Text;
                        }
                    }

                    return PropertyKind.None;
                }
            }
        }
    }
#pragma warning restore cs1591
}
