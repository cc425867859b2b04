/*
 * Drives two display paths with test doubles. A settings class returns one fixed unit for every
 * unit type, so a statistics detail row built with it converts its value and labels its statistic
 * type with that unit. A RealProxy-based renderer logs every interface call by method name into
 * one shared list and returns the results it is given. Several such renderers are wired into a
 * status chart plot's display instance, which is then updated twice so the order of calls across
 * all of them can be checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Dorvetec.DorvetecEnums;
using DorvetecTypes;
using Xunit;

namespace Tests.Engine
{
    // How a statistics row and a status chart show their values.
    public class ResultDisplayTests
    {
        // Statistics settings that pick one display unit for every unit type.
        private class Settings : Descriptors.IStatisticsSettings
        {
            public int Unit;
            /// <summary>
            /// The unit type is ignored, so every lookup, not only Time, gets the same unit.
            /// </summary>
            public int GetUnitsFor(UnitType unitType) => Unit;
            public StatisticConfidenceIntervalType ConfidenceLevel => StatisticConfidenceIntervalType.Ninety;
            public Calendars.UnitConversions UnitConversions => null;
        }

        [Fact]
        public void ADetailRowShowsItsValueInTheUnitItsStatisticNames()
        {
            var identifier = new Descriptors.StatisticIdentifier("S", "Item", "Average", "Time", "", "Source", "Name", "Type", "");
            // With unit 1, the 2.0 passed in reads back as 120.0 and its type becomes "Average
            // (Minutes)", which is 2 × 60; with unit 0, the value stays 2.0.
            var minutes = new Dorvetec.Containers.StatisticsReturnValueDetail(identifier, 1, 2.0, UnitType.Time, new Settings { Unit = 1 });
            var hours = new Dorvetec.Containers.StatisticsReturnValueDetail(identifier, 1, 2.0, UnitType.Time, new Settings { Unit = 0 });

            Assert.Equal("Average (Minutes)", minutes.StatisticType);
            // Compared to 9 decimal places because the converted value comes from floating-point
            // arithmetic.
            Assert.Equal(120.0, minutes.Value, 9);
            Assert.Equal(2.0, hours.Value);
        }

        // Stands in for the renderer: logs each call by name and hands out the given results.
        private class Renderer<T> : RealProxy
        {
            private readonly List<string> calls;
            private readonly Dictionary<string, object> results;

            /// <summary>
            /// Every renderer built in one test gets the same calls list, so the list keeps the
            /// order of calls across all the proxied objects.
            /// </summary>
            public Renderer(List<string> calls, Dictionary<string, object> results) : base(typeof(T))
            {
                this.calls = calls;
                this.results = results;
            }

            public T Instance => (T)GetTransparentProxy();

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                calls.Add(call.MethodName);
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                // A result configured for the method name wins; otherwise a value-type return gets
                // its default instance instead of null, and void or reference returns get null.
                object result = results.TryGetValue(call.MethodName, out object given) ? given
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                // The null and 0 arguments mean the call returns no out parameters.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        // A line plot updated while deferred and then not: the old series are cleared and this
        // update's series is drawn after that, not wiped by the clear. With no run space only the
        // series label is set.
        [Fact]
        public void ALinePlotLeavingDeferredUpdatesKeepsTheSeriesOfThatUpdate()
        {
            var services = new Constraints.ServiceContainer();
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            definition.Coordinator = new App.Experiments.ModelSession(definition, services);
            var context = new Visuals.ModelContext(definition, null);
            var plot = new Nodes.StatusChartPlot(new Vector3(0, 0, 0), new Vector3(4, 0, 2), context);
            // The primary data source gets the expression "1" so the plot has a value to show.
            plot.GetPropertyManager().GetPrimaryDataSource().GetValueExpression().SetExpressionText("1");
            var calls = new List<string>();
            var none = new Dictionary<string, object>();
            var label = new Renderer<App.Geometry.IVisualLabel>(calls, none).Instance;
            var series = new Renderer<App.Tools.ITimeSeriesDisplay>(calls, new Dictionary<string, object> { ["GetSeries"] = label }).Instance;
            var chart = new Renderer<App.Tools.IStatusChartDisplay>(calls, none).Instance;
            // GetBoundingRegion on the node hands back the series renderer and GetMaterialInfo
            // hands back the chart renderer. GetSeries on the series renderer hands back the label
            // renderer, so calls reach all four proxies.
            var node = new Renderer<App.Geometry.IDisplayNode>(calls, new Dictionary<string, object> { ["GetBoundingRegion"] = series, ["GetMaterialInfo"] = chart }).Instance;
            Behaviors.DisplayInstance display = plot.CreateDisplayInstance(node, context, default(App.Geometry.VisualAlignment), Vector3.ZERO);

            display.UpdateGraphics(App.Geometry.UpdateReason.Deferred, node, context, Vector3.UNIT_SCALE, null, null, null);
            // The deferred update's calls are dropped so that only the immediate update's calls
            // are checked.
            calls.Clear();
            display.UpdateGraphics(App.Geometry.UpdateReason.Immediate, node, context, Vector3.UNIT_SCALE, null, null, null);

            Assert.Contains("ClearSeries", calls);
            // SetText on the label must come after ClearSeries and be the last call.
            Assert.Equal("SetText", calls.Last());
        }
    }
}
