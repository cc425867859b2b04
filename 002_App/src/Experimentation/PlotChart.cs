/*
 * Builds a line-chart object from the first two recorded points of a rectangle tool. With no data
 * source it creates a status chart plot titled "Plot" with "Time" and "Value" axes. With a data
 * source it creates a label view bound to that source and leaves those texts empty. Both layouts
 * use DateTime arguments starting at the host run's start time.
 */
using System;
using App.Geometry;
using App.Tools;
using Decorations;
using Textures;
using Visuals;

namespace Experimentation
{
    class PlotChart : RectangleToolAdapter
    {
        /// <summary>
        /// Null when the one-argument constructor is used; this selects both the object created and
        /// its layout text.
        /// </summary>
        private DataSourceInfo dataSource;
        public PlotChart(ChartContext context) : base(context)
        {
        }

        public PlotChart(ChartContext context, DataSourceInfo dataSource) : base(context)
        {
            this.dataSource = dataSource;
        }

        protected override IVisualTransform CreateRectangle(IDisplayNode node)
        {
            return node.GetMaterialInfo();
        }

        protected override RectangleBase CreateObject(ChartContext context)
        {
            if (this.dataSource == null)
            {
                // Indexes points[0] and points[1], so at least two points must exist before this
                // runs.
                return ((ModelContext)((object)context)).CreateStatusChartPlot(this.points[0], this.points[1], true);
            }
            // Here the same context is cast to NetworkModelView rather than ModelContext.
            return ((NetworkModelView)((object)context)).CreateLabelView(this.points[0], this.points[1], this.dataSource);
        }

        protected override void SetRectangleParams(IVisualTransform transform, double x, double y, double z)
        {
            // Tests the same field as CreateObject, so the layout matches the kind of object
            // created there.
            if (this.dataSource == null)
            {
                ((IStatusChartDisplay)((object)transform)).SetStatusChartLayout(x, y, z, "Plot", "Chameleon;Office", true, true, 0.30000001192092896, 0.0, global::EvlaRex.StatusChartType.Line, global::EvlaRex.StatusChartArgumentType.DateTime, new DateTime?(((ModelContext)((object)base.GetHost())).Definition().Coordinator.GetRunSettings().StartTime), new int?(1), new int?(0), "Time", "Value", global::EvlaRex.Summarization.None, global::EvlaRex.Aggregation.None);
                return;
            }
            ((IStatusChartDisplay)((object)transform)).SetStatusChartLayout(x, y, z, string.Empty, "Chameleon;Office", true, true, 0.30000001192092896, 0.0, global::EvlaRex.StatusChartType.Line, global::EvlaRex.StatusChartArgumentType.DateTime, new DateTime?(((ModelContext)((object)base.GetHost())).Definition().Coordinator.GetRunSettings().StartTime), new int?(1), new int?(0), string.Empty, string.Empty, global::EvlaRex.Summarization.None, global::EvlaRex.Aggregation.None);
        }
    }
}
