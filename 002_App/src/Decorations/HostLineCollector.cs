using App.Geometry;
using App.Tools;
using Visuals;

namespace Decorations {
    /// <summary>
    /// Collects the user-entered points needed to create a path visual.
    /// </summary>
    internal class HostLineCollector : LineCollector<ChartContext> {

        public HostLineCollector(ChartContext owner) : base(owner) {
        }

        public override IShapeRenderer CreateLineObject(IDisplayNode node) {
            return node.GetMaterialSet();
        }

        public override PolylineObject CreateObject(ChartContext owner) {
            // The collected list itself is handed over; CancelCollection then gives the collector
            // a new list instead of clearing this one.
            return owner.AddPolygon(collectedPoints);
        }
    }
}
