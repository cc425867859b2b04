/*
 * Extends StepExitHost with trackers for the alternate and second alternate exits. Together with
 * the inherited main tracker, each of the three exit types then has one tracker tied to this host,
 * and each tracker reads this host's Layout. The other properties only store display flags, a tint
 * and a caption; setting them has no other effect.
 */
using System.Drawing;
using Dorvetec.Containers;
using Decorations;

namespace App.Tools
{
    internal class HighlightedExitHost : StepExitHost
    {
        public HighlightedExitHost(RouteGraph graph)
            : base(graph)
        {
            // The base constructor runs first and creates the main tracker. These two trackers are
            // created once here and are never replaced, since their fields are readonly.
            alternateExit = new ExitTracker(this, StepExitType.Alternate);
            secondAlternateExit = new ExitTracker(this, StepExitType.SecondAlternate);
        }

        public bool Highlighted
        {
            get { return this.highlighted; }
            set { this.highlighted = value; }
        }

        public bool Selected
        {
            get { return this.selected; }
            set { this.selected = value; }
        }

        public bool Visible
        {
            get { return this.visible; }
            set { this.visible = value; }
        }

        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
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

        private bool highlighted;
        private bool selected;
        private bool visible;
        private bool enabled;
        private Color tint;
        private string caption;
        private readonly ExitTracker alternateExit;
        private readonly ExitTracker secondAlternateExit;

        public ExitTracker AlternateExit
        {
            get { return this.alternateExit; }
        }

        public ExitTracker SecondAlternateExit
        {
            get { return this.secondAlternateExit; }
        }
    }
}
