using System;
using System.Collections.Generic;
using Behaviors;
using DorvetecTypes;
using App.Geometry;
using Visuals;

namespace App.Tools
{
    /*
     * Base class for tools that create rectangles from two control points.
	 */
    internal abstract class RectangleTool<T1> : IPointCollector where T1 : class
    {
		private T1 rectangle;

        private ChartContext context;

        /*
         * Moves a rectangle to the specified location
         */
        protected abstract void MoveTo(T1 rectangle, Vector3 position);

        /*
         * Sets the width, length and rotation of a rectangle.
         */
        protected abstract void SetRectangleParams(T1 rectangle, double width, double length, double rotation);

        /**
		 * Creates a new rectangle.
		 */
        protected abstract T1 CreateRectangle(IDisplayNode node);

		/*
         * Creates the actual object in the model.
         */
        protected abstract RectangleBase CreateObject(ChartContext context);

        /*
         * Destroys the rectangle.
         */
        protected abstract void DestroyRectangleCore(T1 rectangle);

        protected ChartContext GetHost() => this.context;

        /*
         * It holds the two control points of our rectangular object.
         * These two points make a bounding rectangle. The width and length of
         * our actual object then equal the width and length of the
         * bounding rectangle.
         */
        protected List<Vector3> points = [];

        /*
         * Our base constructor.
         */
        public RectangleTool(ChartContext context) => this.context = context;

        /*
         * Resizes the rectangle so that it spans from the first control point to the given point.
         */
        private void UpdateRectangle(Vector3 point)
        {
            // The two points are opposite corners, so the center is their midpoint and the size is
            // the absolute difference. Example: (0,0,0) and (4,0,-2) give center (2,0,-1), width
            // 4, length 2.
            var value = point - this.points[0];
            var position = this.points[0] + value * 0.5;
            this.MoveTo(this.rectangle, position);

            // Absolute values keep the size positive whichever way the pointer is dragged from the
            // first corner; only x and z count, so height differences are ignored.
            this.SetRectangleParams(this.rectangle, Math.Abs(value.x), Math.Abs(value.z), 0.0);
        }
        public PointCollectionResult CollectPoint(Vector3 ptSelected, IDisplayContainer selectable, CollectionState invalidPointCallback)
        {
            // The first click creates a zero-sized preview at the clicked point; later clicks
            // resize it instead of creating another.
            if (this.points.Count == 0)
            {
                this.rectangle = this.CreateRectangle(this.context.Display);
                this.MoveTo(this.rectangle, ptSelected);
                this.SetRectangleParams(this.rectangle, 0.0, 0.0, 0.0);
            }
            else
            {
                this.UpdateRectangle(ptSelected);
            }

            this.points.Add(ptSelected);

            // Failure here means "keep collecting"; the object is only built once two points
            // exist.
            if (this.points.Count < 2)
            {
                return PointCollectionResult.Failure;
            }

            // The preview is destroyed before the model object is created, and collection is reset
            // afterwards so the next click starts a new rectangle.
            this.DestroyRectangle();
            var num = this.CreateObject(this.context);
            this.CancelCollection();
            return PointCollectionResult.FromPoint(num);
        }
        public void AdjustLastPoint(Vector3 point, CollectionState state)
        {
            if (this.points.Count == 1)
            {
                this.UpdateRectangle(point);
            }
        }
        /// <summary>
        /// Ending collection early discards the preview and any held point without creating an
        /// object.
        /// </summary>
        public PointResult FinishCollection(ChangeTracker gameContext, Vector3 ptSelected)
        {
            this.CancelCollection();
            return PointResult.SkipResult;
        }
        private void DestroyRectangle()
        {
            if (this.rectangle != null)
            {
                this.DestroyRectangleCore(this.rectangle);
                // Cleared so a second destroy, from a cancel after a finish, does nothing.
                this.rectangle = default(T1);
            }
        }
        public void CancelCollection()
        {
            this.DestroyRectangle();
            this.points.Clear();
        }
    }
}
