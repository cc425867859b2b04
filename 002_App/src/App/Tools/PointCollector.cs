/*
 * Turns collected points into floating labels. While the pointer moves, AdjustLastPoint creates a
 * preview graphics node on first use from the chart's display, gives it the default label text,
 * and moves it to each new position. CollectPoint creates the real label through the chart context
 * and discards the preview. FinishCollection and CancelCollection only discard the preview. The
 * previewNode field is the only state shared across these calls.
 */
using DorvetecTypes;

namespace App.Tools
{
    /// <summary>
    /// An object for handling user interactions when creating a FloatingLabel in an environment.
    /// </summary>
    internal class PointCollector : Behaviors.IPointCollector
    {
        private Expressions.GraphicsNode previewNode;
        private ChartContext chartContext;
        public PointCollector(ChartContext activeExperimentModel)
        {
            chartContext = activeExperimentModel;
        }

        public Behaviors.PointCollectionResult CollectPoint(DorvetecTypes.Vector3 where, IDisplayContainer restingPoint, Behaviors.CollectionState ray)
        {
            Visuals.FloatingLabel label = chartContext.CreateFloatingLabel(where);

            // Clearing the preview here means the next AdjustLastPoint call builds a new node.
            CancelCollection();

            return Behaviors.PointCollectionResult.FromPoint(label);
        }

        public void AdjustLastPoint(DorvetecTypes.Vector3 where, Behaviors.CollectionState ray)
        {
            if (previewNode == null)
            {
                previewNode = chartContext.Display.GetFaceList();
                // The preview uses the same default text as a new label.
                previewNode.SetText(Visuals.FloatingLabel.DefaultText);
            }

            ((App.Geometry.IVisualTransform)previewNode).MoveTo(where);
        }

        public Behaviors.PointResult FinishCollection(App.Geometry.ChangeTracker coordinator, DorvetecTypes.Vector3 where)
        {
            CancelCollection();
            // Finishing adds no point of its own. Labels are produced only by CollectPoint.
            return Behaviors.PointResult.SkipResult;
        }

        public void CancelCollection()
        {
            if (previewNode != null)
            {
                ((App.Geometry.IVisualTransform)previewNode).LinkEndpoint();
                previewNode = null;
            }
        }
    }
}
