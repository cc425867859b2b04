/*
 * Builds ready-made App.Tools.PathDecorator profiles: a guide, a railway track, one- and two-lane
 * roads and a roller conveyor. Each builder creates a decorator and adds Extrusion objects holding
 * 2D Surface outlines, one color per extrusion. Where a part recurs along the path (ties, guide
 * plates, conveyor supports), the builder also adds a RepeatPart whose content is placed at a
 * fixed spacing. The conveyor nests a second decorator, from BuildConveyorSupport, on the polyline
 * inside its repeat part. PointMirror lets that support build left and right outlines from one
 * point list.
 */
using Behaviors;
using DorvetecTypes;
using System.Collections.Generic;
using System.Drawing;
using Nodes;

namespace Decorations {
	internal class RoadShapes {

		/// <summary>
		/// These values line up with the road literals below: stripes are 0.1524 wide, lanes 3.6575
		/// and shoulders 0.6096.
		/// </summary>
		const float c_laneWidth = 3.6575f;
		const float c_shoulderWidth = 0.6096f;
		const float c_stripeWidth = 0.1524f;
		const float c_guideHeight = 1.5f;
		const float c_guideThickness = 0.05f;
		const float c_guideWidth = 0.1f;
		const float c_guideSplineThickness = 0.1f;
		const float c_supportHeight = 1.5f;
		const float c_supportThickness = 0.1f;
		const float c_supportInset = 0.25f;
		const float c_rollerInset = 0.65f;
		const float c_rollerOffset = 0.25f;
		const float c_rollerWidth = 0.1f;
		const float c_rollerThickness = 0.1f;
		const float c_rollerLength = 1.05f;

		#region Guide

		/// <summary>
		/// The extrusion outline has only two points, (-2, 20) and (-10, 15). The repeat part is a
		/// 20 by 20 rectangle centered on the origin with zero line width, placed every 30 units.
		/// No Name is set on the returned decorator.
		/// </summary>
		public static App.Tools.PathDecorator BuildGuide (Constraints.ServiceContainer i_sp) {
			Extrusion track = new Extrusion ();
			
			Extrusion.Surface track_2dPoints = new Extrusion.Surface ();
			track_2dPoints.Add (new PointF(-2f, 20f));
			track_2dPoints.Add (new PointF(-10f, 15f));
			track.GetSurfaces ().Add (track_2dPoints);

			App.Tools.PathDecorator.RepeatPart conv = new App.Tools.PathDecorator.RepeatPart (null);
			conv.GetContent ().AddRectangle (new Vector3(-10, 0, -10), new Vector3(10, 0, 10)).LineWidth = 0;
			conv.SetSpaceBetween (30f);

			App.Tools.PathDecorator stairs = new App.Tools.PathDecorator (i_sp);
			stairs.GetExtrusions().Add (track);
			stairs.GetRepeatParts().Add(conv);
			return stairs;
		}

        #endregion

        #region Track

        /// <summary>
        /// Two rail outlines share one silver extrusion, each railWidth wide and railHeight tall,
        /// with inner faces at ±halfGauge. The left rail, for example, spans x -0.78105 to -0.71755
        /// and y 0.1778 to 0.3302.
        /// </summary>
        public static App.Tools.PathDecorator BuildTrack (Constraints.ServiceContainer i_sp) {
			float halfGauge = 0.71755f;
			float railWidth = 0.0635f;
			float railHeight = 0.1524f;
			float tieLength = 2.5908f;
			float railBase = 0.1778f;
			float tieWidth = 0.2286f;
			float tieSpacing = 0.508f;

			Behaviors.Extrusion.Surface track_2dPointsLeft = new Behaviors.Extrusion.Surface ();
			track_2dPointsLeft.Add (new PointF(-(halfGauge + railWidth), railBase));
			track_2dPointsLeft.Add (new PointF(-halfGauge, railBase));
			track_2dPointsLeft.Add (new PointF(-halfGauge, railBase + railHeight));
			track_2dPointsLeft.Add (new PointF(-(halfGauge + railWidth), railBase + railHeight));

			Behaviors.Extrusion track = new Behaviors.Extrusion ();
			track.SetColor (System.Drawing.Color.Silver);
			track.GetSurfaces ().Add (track_2dPointsLeft);

			track_2dPointsLeft = new Behaviors.Extrusion.Surface ();
			track_2dPointsLeft.Add (new PointF(halfGauge, railBase + railHeight));
			track_2dPointsLeft.Add (new PointF(halfGauge + railWidth, railBase + railHeight));
			track_2dPointsLeft.Add (new PointF(halfGauge + railWidth, railBase));
            track_2dPointsLeft.Add (new PointF(halfGauge, railBase));
			
            track.GetSurfaces ().Add (track_2dPointsLeft);
			
			// Ties are tieWidth by tieLength rectangles centered on the origin, repeated every
			// tieSpacing (0.508). They are raised to railBase, the same y at which the rail
			// outlines start.
			App.Tools.PathDecorator.RepeatPart stairs = new App.Tools.PathDecorator.RepeatPart (null);
			Nodes.RectangleShape converyor = stairs.GetContent ().AddRectangle (
				new Vector3(-(tieWidth / 2f), 0f, -(tieLength / 2f)),
				new Vector3(tieWidth / 2f, 0f, tieLength / 2f));
			converyor.LineWidth = 0.0;
			// ToArgb returns a signed int that is negative for opaque colors; the cast passes the
			// same bits on as unsigned.
			converyor.SetFillColor ((uint)System.Drawing.Color.SaddleBrown.ToArgb ());
			converyor.SetHeight (railBase);
			stairs.SetSpaceBetween (tieSpacing);

			App.Tools.PathDecorator rv = new App.Tools.PathDecorator (i_sp);
			rv.GetExtrusions ().Add (track);
			rv.GetRepeatParts ().Add(stairs);
			rv.Name = "Track";
			return rv;
		}

        #endregion

        #region 1LaneRoad
        /// <summary>
        /// The asphalt is not centered: it runs from -2.13355 to 2.59075. The inner stripe edges at
        /// ±1.82875 are 3.6575 apart. The right shoulder past its stripe is 2.59075 - 1.98115 =
        /// 0.6096, while the left is only 0.1524.
        /// </summary>
        public static App.Tools.PathDecorator BuildSingleLaneRoad(Constraints.ServiceContainer i_sp) {
			App.Tools.PathDecorator rv = new App.Tools.PathDecorator(i_sp) { Name = "Single Lane"};
			Behaviors.Extrusion collection = new Extrusion();
			collection.SetColor(Color.DimGray);
			rv.GetExtrusions().Add(collection);
			Behaviors.Extrusion.Surface points = new Extrusion.Surface();
			points.Add(new PointF(-2.13355f, 0.05f));
			points.Add(new PointF(2.59075f, 0.05f));
			points.Add(new PointF(2.59075f, 0f));
			points.Add(new PointF(-2.13355f, 0f));
			collection.GetSurfaces().Add(points);

			//Left Line
			collection = new Extrusion();
			// Stripes reach 0.06, 0.01 above the asphalt's 0.05 top, so they stand out of the road
			// surface.
			collection.SetColor(Color.Yellow);
			rv.GetExtrusions().Add(collection);
			points = new Extrusion.Surface();
			points.Add(new PointF(-1.82875f, 0.06f ));
			points.Add(new PointF(-1.98115f, 0.06f ));
			points.Add(new PointF(-1.98115f, 0f ));
			points.Add(new PointF(-1.82875f, 0f ));
			collection.GetSurfaces().Add(points);

			//Right Line
			collection = new Extrusion();
			collection.SetColor(Color.White);
			rv.GetExtrusions().Add(collection);
			points = new Extrusion.Surface();
			points.Add(new PointF(1.82875f, 0.06f ));
			points.Add(new PointF(1.98115f, 0.06f ));
			points.Add(new PointF(1.98115f, 0f ));
			points.Add(new PointF(1.82875f, 0f ));
			collection.GetSurfaces().Add(points);
			return rv;
        }
		#endregion

		#region 2LaneRoad
		/// <summary>
		/// Symmetric asphalt 9.4486 wide. The yellow pair leaves a 0.3048 gap at the center, each
		/// lane from 0.3048 to 3.9623 is 3.6575 wide, and each shoulder from 4.1147 to 4.7243 is
		/// 0.6096.
		/// </summary>
		public static App.Tools.PathDecorator BuildTwoLaneRoad(Constraints.ServiceContainer i_sp) {
			App.Tools.PathDecorator rv = new App.Tools.PathDecorator(i_sp) { Name = "Two Lane"};
			Behaviors.Extrusion collection = new Extrusion();
			collection.SetColor(Color.DimGray);
			rv.GetExtrusions().Add(collection);
			Behaviors.Extrusion.Surface points = new Extrusion.Surface();
			points.Add(new PointF(-4.7243f, 0.05f));
			points.Add(new PointF(4.7243f, 0.05f));
			points.Add(new PointF(4.7243f, 0f));
			points.Add(new PointF(-4.7243f, 0f));
			collection.GetSurfaces().Add(points);

			//Left Middle Line
			collection = new Extrusion();
			collection.SetColor(Color.Yellow);
			rv.GetExtrusions().Add(collection);
			points = new Extrusion.Surface();
			points.Add(new PointF(-.1524f, 0.06f ));
			points.Add(new PointF(-.3048f, 0.06f ));
			points.Add(new PointF(-.3048f, 0f ));
			points.Add(new PointF(-.1524f, 0f ));
			collection.GetSurfaces().Add(points);

			//Right Middle Line
			points = new Extrusion.Surface();
			points.Add(new PointF(.1524f, 0.06f ));
			points.Add(new PointF(.3048f, 0.06f ));
			points.Add(new PointF(.3048f, 0f ));
			points.Add(new PointF( .1524f, 0f ));
			collection.GetSurfaces().Add(points);

			//Left Outer Line
			collection = new Extrusion();
			collection.SetColor(Color.White);
			rv.GetExtrusions().Add(collection);
			points = new Extrusion.Surface();
			points.Add(new PointF(-3.9623f, 0.06f ));
			points.Add(new PointF(-4.1147f, 0.06f ));
			points.Add(new PointF(-4.1147f, 0f ));
			points.Add(new PointF(-3.9623f, 0f ));
			collection.GetSurfaces().Add(points);

			//Right Outer Line
			points = new Extrusion.Surface();
			points.Add(new PointF(3.9623f, 0.06f ));
			points.Add(new PointF(4.1147f, 0.06f ));
			points.Add(new PointF(4.1147f, 0f ));
			points.Add(new PointF(3.9623f, 0f ));
			collection.GetSurfaces().Add(points);

			return rv;
		}
        #endregion

        #region Conveyor rollers

        const float c_conveyorThickness = 0.05f;
		const float c_conveyorSpacing = 2f;
		/// <summary>
		/// Returns a new list on each call. The points form the right half of the support profile,
		/// with x from 0.4 to 1 and y from 0 down to -1.5; mirroring produces the left half.
		/// </summary>
		static List<PointF> p_conveyLeft() {
			return new List<PointF>() {
				new PointF(0.39999998f, 0f),
				new PointF(0.75f, 0f),
				new PointF(0.75f, -1.25f),
				new PointF(1f, -1.5f),
				new PointF(0.65f, -1.5f),
				new PointF(0.65f, -0.25f)
			};
		}
		/// <summary>
		/// One diagonal brace, 0.1 tall at each end, running from x 0.65 near y -0.4 to x -0.65
		/// near y -1.45. Its mirror crosses it to form an X.
		/// </summary>
		static List<PointF> p_staticRight() {
			return new List<PointF>() {
				new PointF(0.65f, -0.35f),
				new PointF(0.65f, -0.45f),
                new PointF(-0.65f, -1.5f),
				new PointF(-0.65f, -1.4f)
			};
		}
		/// <summary>
		/// Four outlines go into one gray extrusion: the right profile, its mirror, the brace and
		/// the mirrored brace. Outline must get a new Surface before each ForEach; otherwise the
		/// points would be appended to a surface already added to the extrusion.
		/// </summary>
		static App.Tools.PathDecorator BuildConveyorSupport (Constraints.ServiceContainer i_sp) {
			PointMirror mirror = new PointMirror ();
			App.Tools.PathDecorator supports = new App.Tools.PathDecorator (i_sp) { Name = "ConveyorSupport" };
			Behaviors.Extrusion collection = new Extrusion ();
			collection.SetColor (Color.Gray);
			supports.GetExtrusions ().Add (collection);

			mirror.Outline = new Behaviors.Extrusion.Surface ();
			List<PointF> conveyorLeft = p_conveyLeft ();
			conveyorLeft.ForEach (mirror.AddPoint);
			collection.GetSurfaces ().Add (mirror.Outline);

			mirror.Outline = new Behaviors.Extrusion.Surface ();
			// Reuses the conveyorLeft list. Negating x turns (0.75, -1.25) into (-0.75, -1.25) and
			// leaves y unchanged.
			conveyorLeft.ForEach (mirror.AddMirroredPoint);
			collection.GetSurfaces ().Add (mirror.Outline);

			List<PointF> staticRight = p_staticRight ();

			mirror.Outline = new Behaviors.Extrusion.Surface ();
			staticRight.ForEach (mirror.AddRightPoint);
			collection.GetSurfaces ().Add (mirror.Outline);

			mirror.Outline = new Behaviors.Extrusion.Surface ();
			staticRight.ForEach (mirror.AddMirroredRightPoint);
			collection.GetSurfaces ().Add (mirror.Outline);

			return supports;
		}
		/// <summary>
		/// The repeat part holds a 0.1-long polyline (±c_conveyorThickness in x) decorated with the
		/// support decorator, so a support is extruded along that short piece every 2 units, which
		/// matches c_conveyorSpacing. Each call builds a new support decorator.
		/// </summary>
		public static App.Tools.PathDecorator BuildConveyor(Constraints.ServiceContainer i_sp) {
			App.Tools.PathDecorator conveyorPath = new App.Tools.PathDecorator(i_sp) { Name = "Conveyor"};
			App.Tools.PathDecorator.RepeatPart spline = new App.Tools.PathDecorator.RepeatPart(null);
			spline.GetContent().AddPolyline (new System.Collections.Generic.List<Vector3>() {
				new Vector3(-c_conveyorThickness, 0f, 0f),
				new Vector3(c_conveyorThickness, 0f, 0f)
			}).Decorator = BuildConveyorSupport(i_sp);
			spline.SetSpaceBetween (2f);
			conveyorPath.GetRepeatParts().Add(spline);
			Behaviors.Extrusion collection = new Extrusion();
			collection.SetColor(Color.Gray);
			conveyorPath.GetExtrusions().Add(collection);
			// Gray belt, 1.5 wide (x ±0.75) and c_conveyorThickness tall.
			Behaviors.Extrusion.Surface kit = new Extrusion.Surface();
			kit.Add(new PointF(-0.75f, 0f));
			kit.Add(new PointF(-0.75f, c_conveyorThickness));
			kit.Add(new PointF(0.75f, c_conveyorThickness));
			kit.Add(new PointF(0.75f, 0f));
			collection.GetSurfaces().Add(kit);

			collection = new Extrusion();
			collection.SetColor(Color.Blue);
			conveyorPath.GetExtrusions().Add(collection);
			// Blue edge rails span x 0.65 to 0.75 on each side, the same x range as the support
			// legs in p_conveyLeft. They rise to twice the belt thickness (0.1), 0.05 above the
			// belt.
			kit = new Extrusion.Surface();
			kit.Add(new PointF(-0.75f, 0f));
			kit.Add(new PointF(-0.75f, c_conveyorThickness * 2f));
			kit.Add(new PointF(-0.65f, c_conveyorThickness * 2f));
			kit.Add(new PointF(-0.65f, 0f));
			collection.GetSurfaces().Add(kit);

			kit = new Extrusion.Surface();
			kit.Add(new PointF(0.75f, 0f));
			kit.Add(new PointF(0.75f, c_conveyorThickness * 2f));
			kit.Add(new PointF(0.65f, c_conveyorThickness * 2f));
			kit.Add(new PointF(0.65f, 0f));
			collection.GetSurfaces().Add(kit);
			return conveyorPath;
		}
        #endregion

		/// <summary>
		/// Appends points to whatever Surface is in Outline, so Outline must be set before use. The
		/// mirrored methods negate x and keep y.
		/// </summary>
		private sealed class PointMirror {
			public Behaviors.Extrusion.Surface Outline;

			internal void AddPoint (PointF point) {
				Outline.Add (point);
			}

			internal void AddMirroredPoint (PointF point) {
				Outline.Add (new PointF (-point.X, point.Y));
			}

			internal void AddRightPoint (PointF point) {
				Outline.Add (point);
			}

			internal void AddMirroredRightPoint (PointF point) {
				Outline.Add (new PointF (-point.X, point.Y));
			}
		}
    }
}
