/*
 * Rectangle tool adapter that builds circle gauges from points[0] and points[1]. Without a data
 * source it creates a plain gauge; with one it creates an arc view bound to that source. Each new
 * shape starts with the gauge's default layout.
 */
namespace Experimentation
{
	class CircleGaugeShapeFactory : Decorations.RectangleToolAdapter
	{
		private Textures.DataSourceInfo dataSource = null;

		public CircleGaugeShapeFactory(App.Tools.ChartContext context)
			: base(context)
		{
		}

		public CircleGaugeShapeFactory(App.Tools.ChartContext context, Textures.DataSourceInfo source) : base(context)
		{
			this.dataSource = source;
		}

		protected override App.Geometry.IVisualTransform CreateRectangle(App.Geometry.IDisplayNode node)
		{
			return node.GetOpacity();
		}

		/// <summary>
		/// The context is cast through object to a different model type in each branch, so it must
		/// support whichever creation call the data-source choice selects.
		/// </summary>
		protected override Visuals.RectangleBase CreateObject(App.Tools.ChartContext context)
		{
			if (this.dataSource == null)
			{
				return ((Visuals.ModelContext)(object)context).CreateCircleGauge(points[0], points[1]);
			}
			return ((Textures.NetworkModelView)(object)context).CreateArcView(points[0], points[1], this.dataSource);
		}

		/// <summary>
		/// Besides the given size and rotation, these literals equal CircleGauge's DefaultMinimum,
		/// DefaultMaximum, DefaultTicks and DefaultYHeight, so a drawn shape starts with the values
		/// a new gauge holds.
		/// </summary>
		protected override void SetRectangleParams(App.Geometry.IVisualTransform shape, double width, double length, double rotation)
		{
			((App.Tools.ICylinderDisplay)(object)shape).SetCylinderLayout(width, length, rotation, 0.0, 1.0, 6, Nodes.CircleGauge.DefaultLookIndex, 0.0);
		}
	}
}
