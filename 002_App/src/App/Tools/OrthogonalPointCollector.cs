/*
 * Collects two points to place a symbol with a square footprint on a chart. The first CollectPoint
 * only records a start point. AdjustLastPoint then previews a connector from the start to the
 * square corner under the pointer. The second CollectPoint scales the handler's mesh to the
 * square, adds it as a symbol at the square's centre and disposes the value setter.
 * GetSquareOffset shapes both the preview and the final symbol, and CancelCollection, also reached
 * through FinishCollection, resets the start point and the connector.
 */
namespace App.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Collections;
    using GalteZa;
    using DorvetecTypes;
    using Dorvetec.DorvetecEnums;

    internal class OrthogonalPointCollector : Behaviors.IPointCollector
    {
        private App.Tools.ChartContext chartContext;

        private Decorations.SymbolCollection symbols;

        private App.Geometry.IDisplayHandler displayHandler;

        private Decorations.IDoubleSetter valueSetter;

        private App.Tools.IConnectorDisplay connectorDisplay;

        /// <summary>
        /// Set by the first CollectPoint; only CancelCollection clears it.
        /// </summary>
        private System.Boolean hasStartPoint;

        private DorvetecTypes.Vector3 startPoint = DorvetecTypes.Vector3.ZERO;

        public OrthogonalPointCollector(App.Tools.ChartContext chartContext, Decorations.SymbolCollection symbols, App.Geometry.IDisplayHandler displayHandler, Decorations.IDoubleSetter valueSetter)
        {
            this.chartContext = chartContext;
            this.symbols = symbols;
            this.displayHandler = displayHandler;
            this.valueSetter = valueSetter;
        }

        /// <summary>
        /// Returns Failure on the first call because no symbol exists yet. Later calls return the
        /// created container, or Failure when there is no geometry or an exception was traced.
        /// </summary>
        public Behaviors.PointCollectionResult CollectPoint(DorvetecTypes.Vector3 point, App.Tools.IDisplayContainer container, Behaviors.CollectionState state)
        {
            if (!this.hasStartPoint)
            {
                this.startPoint = point;
                this.hasStartPoint = true;
                return Behaviors.PointCollectionResult.Failure;
            }

            App.Tools.IDisplayContainer created = default(App.Tools.IDisplayContainer);
            try
            {
                App.Geometry.MeshGeometrySource geometry = this.displayHandler.GetHandlerFor(this.valueSetter).Data;
                if (geometry != null)
                {
                    DorvetecTypes.Vector3 offset = this.GetSquareOffset(point);
                    // offset.x and offset.z share the same magnitude unless one axis delta is zero,
                    // so the larger gives the square's side.
                    System.Double size = System.Math.Max(System.Math.Abs(offset.x), System.Math.Abs(offset.z));
                    DorvetecTypes.Vector3 bounds = geometry.GetBoundsSize();
                    // Fits the mesh's larger horizontal extent to the square side: a side of 4
                    // with bounds (2, 1, 0.5) gives scale 4 / 2 = 2.
                    System.Double scale = size / System.Math.Max(bounds.x, bounds.z);
                    Experimentation.Symbol symbol = this.symbols.CreateSymbol();
                    symbol.GetModel().AddGeometry(DorvetecTypes.Vector3.ZERO, scale, geometry);
                    // The symbol is centred halfway to the corner: start (0,0,0) and offset
                    // (3,0,-3) place it at (1.5,0,-1.5).
                    created = this.chartContext.AddSymbol(this.startPoint + offset / 2d, symbol);
                }

                // Disposed inside the try whether or not geometry was found, but skipped if an
                // earlier step throws.
                this.valueSetter.Dispose();
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Exception collecting points for geometry. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }

            // Ends any connector preview, whatever the outcome above.
            if (this.connectorDisplay != null)
            {
                ((App.Geometry.IVisualTransform)this.connectorDisplay).LinkEndpoint();
            }

            if (created != null)
            {
                return Behaviors.PointCollectionResult.FromPoint(created);
            }
            else
            {
                return Behaviors.PointCollectionResult.Failure;
            }

        }

        /// <summary>
        /// Projects onto the X-Z plane and forms a square from the larger axis delta while keeping
        /// each axis's sign: start (0,0,0) to point (3,5,-2) gives side 3 and offset (3,0,-3). An
        /// axis with zero delta gets zero, and a point equal to the start gives a zero offset.
        /// </summary>
        private DorvetecTypes.Vector3 GetSquareOffset(DorvetecTypes.Vector3 point)
        {
            DorvetecTypes.Vector3 delta = point - this.startPoint;
            System.Double side = System.Math.Max(System.Math.Abs(delta.x), System.Math.Abs(delta.z));
            return new DorvetecTypes.Vector3(System.Math.Sign(delta.x) * side, 0d, System.Math.Sign(delta.z) * side);
        }

        /// <summary>
        /// Does nothing before a start point exists. The connector display is fetched on first use
        /// and reused until CancelCollection.
        /// </summary>
        public void AdjustLastPoint(DorvetecTypes.Vector3 point, Behaviors.CollectionState state)
        {
            if (this.hasStartPoint)
            {
                if (this.connectorDisplay == null)
                {
                    this.connectorDisplay = this.chartContext.Display.GetSubpartInfo();
                }

                DorvetecTypes.Vector3 offset = this.GetSquareOffset(point);
                this.connectorDisplay.SetConnectorPoints(this.startPoint, this.startPoint + offset, System.Math.Abs(offset.x));
            }
        }

        /// <summary>
        /// Discards the collection instead of producing a result.
        /// </summary>
        public Behaviors.PointResult FinishCollection(App.Geometry.ChangeTracker tracker, DorvetecTypes.Vector3 point)
        {
            this.CancelCollection();
            return Behaviors.PointResult.SkipResult;
        }

        /// <summary>
        /// Leaves the collector ready for a new first point.
        /// </summary>
        public void CancelCollection()
        {
            if (this.connectorDisplay != null)
            {
                ((App.Geometry.IVisualTransform)this.connectorDisplay).LinkEndpoint();
                this.connectorDisplay = default(App.Tools.IConnectorDisplay);
            }

            this.hasStartPoint = false;
            this.startPoint = DorvetecTypes.Vector3.ZERO;
        }
    }
}
