using System;
using System.Collections.Generic;
using System.Globalization;
using App.Experiments;
using App.Geometry;
using App.Tools;
using Experimentation;
using Storage;
using ST = DorvetecTypes;

namespace Visuals
{
    /// <summary>
    /// The drawing of a model definition: besides the shapes of a chart context it makes the
    /// charts, gauges and queues drawn on a model, knows the model and its session, and groups
    /// edits so that listeners hear of them once.
    /// </summary>
    internal class ModelContext : ChartContext, PropertyGrid.ITransactionContext
    {
        private readonly ObjectDefinition definition;
        private readonly IVisualAssigner assigner;
        private ModelSession session;
        private Symbol currentSymbol;
        private int editingDepth;
        private bool changedWhileEditing;
        private int minimumIdleFrames;
        private PropertyGrid.ITransactionContext otherContext;

        public ModelContext(ObjectDefinition definition, IVisualAssigner assigner)
            : base(null, definition?.Context)
        {
            this.definition = definition;
            this.assigner = assigner;
        }

        #region Model

        /// <summary>
        /// The model definition this drawing belongs to.
        /// </summary>
        public ObjectDefinition Definition()
        {
            return definition;
        }

        public IVisualAssigner GetAssigner()
        {
            return assigner;
        }

        /// <summary>
        /// The session of the model, once one is attached; a drawing made for a definition alone
        /// has none.
        /// </summary>
        public void AttachSession(ModelSession modelSession)
        {
            session = modelSession;
        }

        public ModelSession GetSession()
        {
            return session ?? definition?.Coordinator;
        }

        public override bool IsAssociatedWith(Bindings.ObjectDefinition other)
        {
            return other != null && ReferenceEquals(other, definition) || base.IsAssociatedWith(other);
        }

        /// <summary>
        /// Frames an idle animation waits before it is shown; 0 shows it at once.
        /// </summary>
        public int MinimumNumberOfFramesToDisplayIdleAnimation => minimumIdleFrames;

        public void SetMinimumIdleFrames(int frames)
        {
            minimumIdleFrames = Math.Max(0, frames);
        }

        #endregion

        #region Items

        /// <summary>
        /// A key for the item that stays the same while the item is in the drawing: its kind and
        /// its place among the items of that kind.
        /// </summary>
        public string GetObjectKey(IDisplayContainer item)
        {
            // A key given back to an item that returned to the drawing wins.
            string assigned = GetAssignedObjectKey(item);
            if (assigned != null)
            {
                return assigned;
            }
            int index = 0;
            foreach (IDisplayContainer existing in Items())
            {
                if (ReferenceEquals(existing, item))
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", item.GetType().Name, index);
                }
                if (existing.GetType() == item.GetType())
                {
                    index++;
                }
            }
            return null;
        }

        public bool Remove(IDisplayContainer item)
        {
            return NotifyDeleted(item, DeleteKind.Removed);
        }

        public RectangleBase CreateStatusChart(ST.Vector3 corner1, ST.Vector3 corner2)
        {
            return AddItem<Nodes.StatusChartDisplay>(new Nodes.StatusChartDisplay(corner1, corner2, this), true);
        }

        public RectangleBase CreateLinearGauge(ST.Vector3 corner1, ST.Vector3 corner2)
        {
            return AddItem<Nodes.LinearGauge>(new Nodes.LinearGauge(corner1, corner2, this), true);
        }

        public RectangleBase CreateCircleGauge(ST.Vector3 corner1, ST.Vector3 corner2)
        {
            return AddItem<Nodes.CircleGauge>(new Nodes.CircleGauge(corner1, corner2, this), true);
        }

        /// <summary>
        /// A status table standing alone in the drawing (the bound one is made by
        /// NetworkModelView.CreateRouteView); it becomes the selection.
        /// </summary>
        public RectangleBase CreateStatusTable(ST.Vector3 corner1, ST.Vector3 corner2)
        {
            return AddItem<Nodes.StatusTableObject>(new Nodes.StatusTableObject(corner1, corner2, this), true);
        }

        /// <summary>
        /// The typed gauge creators: with select the gauge becomes the selection (attached copies
        /// of a gauge are made without).
        /// </summary>
        public Nodes.LinearGauge CreateLinearGauge(ST.Vector3 corner1, ST.Vector3 corner2, bool select)
        {
            return AddItem<Nodes.LinearGauge>(new Nodes.LinearGauge(corner1, corner2, this), select);
        }

        public Nodes.CircleGauge CreateCircleGauge(ST.Vector3 corner1, ST.Vector3 corner2, bool select)
        {
            return AddItem<Nodes.CircleGauge>(new Nodes.CircleGauge(corner1, corner2, this), select);
        }

        /// <summary>
        /// The typed chart creators: the chart is added to the drawing and, with select, becomes
        /// the selection (attached copies of a chart are made without).
        /// </summary>
        public Nodes.StatusChartPlot CreateStatusChartPlot(ST.Vector3 corner1, ST.Vector3 corner2, bool select)
        {
            return AddItem<Nodes.StatusChartPlot>(new Nodes.StatusChartPlot(corner1, corner2, this), select);
        }

        public Nodes.StatusChartBar CreateStatusChartBar(ST.Vector3 corner1, ST.Vector3 corner2, bool select)
        {
            return AddItem<Nodes.StatusChartBar>(new Nodes.StatusChartBar(corner1, corner2, this), select);
        }

        public Nodes.StatusChartDisplay CreateStatusChartDisplay(ST.Vector3 corner1, ST.Vector3 corner2, bool select)
        {
            return AddItem<Nodes.StatusChartDisplay>(new Nodes.StatusChartDisplay(corner1, corner2, this), select);
        }

        public Nodes.StackedBarObject CreateStackedBar(ST.Vector3 corner1, ST.Vector3 corner2, bool select)
        {
            return AddItem<Nodes.StackedBarObject>(new Nodes.StackedBarObject(corner1, corner2, this), select);
        }

        public Nodes.StatusLabel CreateStatusLabel(ST.Vector3 corner1, ST.Vector3 corner2, bool select)
        {
            return AddItem<Nodes.StatusLabel>(new Nodes.StatusLabel(corner1, corner2, this), select);
        }

        /// <summary>
        /// A button standing alone in the drawing (ButtonBuilder without a data source); it
        /// becomes the selection.
        /// </summary>
        public RectangleBase CreateButton(ST.Vector3 corner1, ST.Vector3 corner2)
        {
            return AddItem<Textures.StatusIndicator>(new Textures.StatusIndicator(corner1, corner2, this), true);
        }

        /// <summary>
        /// A queue line through the points; select makes it the selection.
        /// </summary>
        public virtual ActiveVisual CreateQueue(List<ST.Vector3> points, bool select)
        {
            return AddItem<ActiveVisual>(new ActiveVisual(points, this), select);
        }

        /// <summary>
        /// The item made above whose WriteToXml writes the element, read back only into a model's
        /// drawing, whose definition the expressions and bindings of charts, gauges and status
        /// items start from; the shapes are made by the chart context.
        /// </summary>
        protected override Behaviors.IDeletable CreateReaderFromName(string nodeName, System.Xml.XmlReader reader, Xml.XmlReadContext context)
        {
            switch (nodeName)
            {
                case Nodes.StatusChartDisplay.XmlElementNameValue:
                    return new Nodes.StatusChartDisplay(ST.Vector3.ZERO, ST.Vector3.ZERO, this);
                case Nodes.LinearGauge.ElementName:
                    return new Nodes.LinearGauge(ST.Vector3.ZERO, ST.Vector3.ZERO, this);
                case Nodes.CircleGauge.CircleGaugeElementName:
                    return new Nodes.CircleGauge(ST.Vector3.ZERO, ST.Vector3.ZERO, this);
                case Nodes.StatusTableObject.StatusTableElementName:
                    return new Nodes.StatusTableObject(ST.Vector3.ZERO, ST.Vector3.ZERO, this);
                case Nodes.StatusChartPlot.DefaultElementName:
                    return new Nodes.StatusChartPlot(ST.Vector3.ZERO, ST.Vector3.ZERO, this);
                case Nodes.StatusChartBar.BarElementName:
                    return new Nodes.StatusChartBar(ST.Vector3.ZERO, ST.Vector3.ZERO, this);
                case Nodes.StackedBarObject.ElementName:
                    return new Nodes.StackedBarObject(ST.Vector3.ZERO, ST.Vector3.ZERO, this);
                case Nodes.StatusLabel.StatusLabelElementName:
                    return new Nodes.StatusLabel(ST.Vector3.ZERO, ST.Vector3.ZERO, this);
                case Textures.StatusIndicator.ButtonElementName:
                    return new Textures.StatusIndicator(ST.Vector3.ZERO, ST.Vector3.ZERO, this);
                case ActiveVisual.QueueElementName:
                    return new ActiveVisual(new List<ST.Vector3> { ST.Vector3.ZERO }, this);
            }
            return base.CreateReaderFromName(nodeName, reader, context);
        }

        #endregion

        #region Editing

        /// <summary>
        /// Edits made until the matching EndEditing are told to listeners once, at the end.
        /// </summary>
        public void BeginEditing()
        {
            editingDepth++;
        }

        public void EndEditing()
        {
            if (editingDepth == 0)
            {
                return;
            }
            editingDepth--;
            if (editingDepth == 0 && changedWhileEditing)
            {
                changedWhileEditing = false;
                NotifyChanged(null, ChangeKind.Modified, true);
            }
        }

        /// <summary>
        /// Ends the edit begun by LoadTransaction when disposed; a second dispose does nothing.
        /// </summary>
        private sealed class EditingScope : IDisposable
        {
            private ModelContext context;

            public EditingScope(ModelContext context)
            {
                this.context = context;
                context.BeginEditing();
            }

            public void Dispose()
            {
                if (context != null)
                {
                    context.EndEditing();
                    context = null;
                }
            }
        }

        /// <summary>
        /// The definition is loading or changing many things at once: the drawing tells its
        /// listeners once, when the returned scope is disposed.
        /// </summary>
        public IDisposable LoadTransaction()
        {
            return new EditingScope(this);
        }

        /// <summary>
        /// The errors of the model changed; the items of the drawing that mark them are laid out
        /// again.
        /// </summary>
        public void UpdateErrors()
        {
            InvalidateLayout();
        }

        /// <summary>
        /// The definition bound another context (its process view, or null when it was unbound).
        /// </summary>
        public void NotifyOtherContextBound(PropertyGrid.ITransactionContext other)
        {
            otherContext = other;
        }

        public PropertyGrid.ITransactionContext GetOtherContext()
        {
            return otherContext;
        }

        /// <summary>
        /// The layout of the drawing must be worked out again; while editing this waits for the
        /// end of the edit.
        /// </summary>
        public void InvalidateLayout()
        {
            if (editingDepth > 0)
            {
                changedWhileEditing = true;
                return;
            }
            NotifyChanged(null, ChangeKind.Redraw, true);
        }

        #endregion

        #region Symbol

        /// <summary>
        /// The symbol built from the drawing for showing the model elsewhere; it is built again
        /// after the drawing changes.
        /// </summary>
        public Symbol CurrentSymbol()
        {
            if (currentSymbol == null)
            {
                BuildSymbol(ref currentSymbol, SymbolKind.External);
            }
            return currentSymbol;
        }

        protected override void InvalidateSymbol()
        {
            currentSymbol = null;
            base.InvalidateSymbol();
        }

        #endregion
    }
}
