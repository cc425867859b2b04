using System.Drawing;
using Dorvetec.Containers;
using Decorations;

namespace App.Tools
{
    /// <summary>
    /// Step host with display state and trackers for the alternate and second alternate exits as
    /// well.
    /// </summary>
    internal class HighlightedExitHost : StepExitHost
    {
        public HighlightedExitHost(RouteGraph graph)
            : base(graph)
        {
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

        /// <summary>
        /// Hides the base Name with a separate field, so the value read depends on the static type
        /// of the reference.
        /// </summary>
        public new string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        private bool highlighted;
        private bool selected;
        private bool visible;
        private bool enabled;
        private Color tint;
        private string name;
        private readonly ExitTracker alternateExit;
        private readonly ExitTracker secondAlternateExit;

        /// <summary>
        /// Hides the base Kind and returns the alternate exit tracker, not an alignment mode.
        /// </summary>
        public new ExitTracker Kind
        {
            get { return this.alternateExit; }
        }

        public ExitTracker SecondAlternateExit
        {
            get { return this.secondAlternateExit; }
        }
    }
}
