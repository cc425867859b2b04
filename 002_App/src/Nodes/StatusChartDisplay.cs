/*
 * Shows values from a data source link as a pie-style status chart drawn inside a rotatable
 * rectangle. Each setter stores a display setting and reports a Modified change. The XML writer
 * emits only attributes that differ from their defaults, and the reader restores them, along with
 * data source content and older formats. CreateDisplayInstance builds a nested instance whose
 * UpdateGraphics pushes the layout to the chart visual, collects data points for the current run
 * space and brings the visual's point list into line with them. Parent change notifications are
 * relayed to one reference listener per data source expression, and some reference changes trigger
 * a forced reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using App.Geometry;
using App.Tools;
using Behaviors;
using Bindings;
using Buffers;
using Calendars;
using Decorations;
using Definitions;
using Experimentation;
using Expressions;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Recording;
using Storage;
using Support;
using Tables;
using Textures;
using Visuals;
using Xml;
using EventDefinition = Recording.EventDefinition;

namespace Nodes
{
    /// <summary>
    /// Most settings are plain fields behind Get/Set pairs; the data source link holds all
    /// expression and data point state.
    /// </summary>
    internal class StatusChartDisplay : RotationAwareRectangle, IChartDisplayOwner, IGridObject, IAnimatedObject, AttachableObject, IParentChangeListener, IHasHeight, DataSourceOwner
    {
        /// <summary>
        /// The field initializers further down start each setting at these same values, and the XML
        /// writer compares several settings against them to decide whether to write an attribute.
        /// </summary>
        public const EvlaRex.StatusChartPieType DefaultPieType = EvlaRex.StatusChartPieType.Pie;

        public const string DefaultTitle = "Values";

        public const string DefaultLook = "Mixed";

        public const bool DefaultShowLegend = true;

        /// <summary>
        /// Stored inverted so that the default false means the legend is shown, matching
        /// DefaultShowLegend.
        /// </summary>
        private bool hideLegend;

        public const bool DefaultHideZeroValuesInLegend = true;

        public const float DefaultTextScale = 0.2f;

        public const double DefaultYHeight = 0;

        /// <summary>
        /// Height of the chart along y; UpdateGraphics divides it by the y component of the scale
        /// before handing it to the visual.
        /// </summary>
        private double yHeight;

        public const EvlaRex.Aggregation DefaultAggregationType = EvlaRex.Aggregation.None;

        private EvlaRex.Aggregation aggregationType;

        public const EvlaRex.Summarization DefaultSummarizationFunction = EvlaRex.Summarization.None;

        private EvlaRex.Summarization summarizationFunction;

        internal const string XmlElementNameValue = "Pie";

        /// <summary>
        /// A non-null value marks the chart as attached (IsAttached), and UpdateGraphics then looks
        /// up the attached element's run space.
        /// </summary>
        private IExportContext2 associatedObject;

        /// <summary>
        /// When true, GetGridPropertyItemList hides every item in the returned list.
        /// </summary>
        private bool hidePropertyItems;

        /// <summary>
        /// A scope on this counter is open only while ReloadDataSource(true) runs, and
        /// InForceRecompileExpressions reports exactly that.
        /// </summary>
        private readonly NestingCounter recompileCounter = new NestingCounter(null);

        /// <summary>
        /// Created in the constructor with this chart as owner; all expression, data point and grid
        /// property work goes through it.
        /// </summary>
        private readonly DataSourceLink dataSourceLink;

        /// <summary>
        /// Passes a null list state, so no legacy data source text is read.
        /// </summary>
        public StatusChartDisplay(DorvetecTypes.Vector3 minCorner, DorvetecTypes.Vector3 maxCorner, ChartContext context) : this(minCorner, maxCorner, context, null)
        {
        }

        private EvlaRex.StatusChartPieType pieType = EvlaRex.StatusChartPieType.Pie;

        private string title = "Values";

        private string look = "Mixed";

        private bool hideZeroValuesInLegend = true;

        private float textScale = 0.2f;

        public StatusChartDisplay(DorvetecTypes.Vector3 minCorner, DorvetecTypes.Vector3 maxCorner, ChartContext context, string listState) : base(minCorner, maxCorner, context)
        {
            // Must exist before the legacy read below, because ReadLegacyXml is reached through
            // GetDataSourceLink.
            dataSourceLink = new DataSourceLink(this, ResourceStrings.StatusPieChartClassName());

            // A null or empty list state leaves the new data source link as it was created.
            if (!string.IsNullOrEmpty(listState))
            {
                GetDataSourceLink().ReadLegacyXml(listState);
            }
        }

        public EvlaRex.StatusChartPieType GetPieType()
        {
            return pieType;
        }

        /// <summary>
        /// Like every setter here, this has no equality check, so setting the current value again
        /// still reports a Modified change.
        /// </summary>
        public void SetPieType(EvlaRex.StatusChartPieType value)
        {
            pieType = value;

            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        public string GetTitle()
        {
            return title;
        }

        public void SetTitle(string value)
        {
            title = value;

            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        public string GetLook()
        {
            return look;
        }

        public void SetLook(string value)
        {
            look = value;

            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        /// <summary>
        /// Reads back the inverted hideLegend flag.
        /// </summary>
        public bool GetShowLegend()
        {
            return !hideLegend;
        }

        public void SetShowLegend(bool value)
        {
            hideLegend = !value;

            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        public bool GetHideZeroValuesInLegend()
        {
            return hideZeroValuesInLegend;
        }

        public void SetHideZeroValuesInLegend(bool value)
        {
            hideZeroValuesInLegend = value;

            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        /// <summary>
        /// A stored zero reads back as DefaultTextScale (0.2), so callers never see a zero scale.
        /// </summary>
        public float GetTextScale()
        {
            if (textScale != 0f)
            {
                return textScale;
            }
            return DefaultTextScale;
        }

        /// <summary>
        /// Values of zero or below, and NaN, fail the test and are dropped without a notification;
        /// for example, SetTextScale(-1) leaves the scale at 0.2.
        /// </summary>
        public void SetTextScale(float value)
        {
            if (value > 0)
            {
                textScale = value;

                drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
            }
        }

        public double GetYHeight()
        {
            return yHeight;
        }

        public void SetYHeight(double value)
        {
            yHeight = value;

            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        /// <summary>
        /// Lets generic height editing reach YHeight, including its change notification.
        /// </summary>
        double IHasHeight.Height
        {
            get
            {
                return GetYHeight();
            }
            set
            {
                SetYHeight(value);
            }
        }

        public EvlaRex.Aggregation GetAggregationType()
        {
            return aggregationType;
        }

        public void SetAggregationType(EvlaRex.Aggregation value)
        {
            aggregationType = value;

            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        /// <summary>
        /// A single placeholder point: argument "Data", empty series, value 1. UpdateGraphics adds
        /// it when there is no run space and no data, so the visual gets one point instead of none.
        /// </summary>
        internal static IEnumerable<EvlaRex.StatusObjects.DataSource.DataPoint> DataPoints()
        {
            yield return new EvlaRex.StatusObjects.DataSource.DataPoint { Argument = "Data", Series = string.Empty, Value = 1 };
        }

        public EvlaRex.Summarization GetSummarizationFunction()
        {
            return summarizationFunction;
        }

        public void SetSummarizationFunction(EvlaRex.Summarization value)
        {
            summarizationFunction = value;

            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        /// <summary>
        /// The alignment argument is not used; the instance only keeps the offset.
        /// </summary>
        public override DisplayInstance CreateDisplayInstance(IDisplayNode displayNode, ChangeTracker tracker, VisualAlignment alignment, DorvetecTypes.Vector3 offset)
        {
            return new StatusChartDisplayInstance(this, displayNode, tracker, offset);
        }

        protected override string XmlElementName
        {
            get
            {
                return XmlElementNameValue;
            }
        }

        /// <summary>
        /// Writes only values that differ from their defaults. On reading, a missing attribute
        /// leaves the field as it is. For example, ShowLegend is written only when it is false, and
        /// an empty or null title writes nothing.
        /// </summary>
        protected override void WriteAttributesToXml(XmlWriter writer, SymbolExportWriter exportWriter)
        {
            base.WriteAttributesToXml(writer, exportWriter);

            if (GetPieType() != EvlaRex.StatusChartPieType.Pie)
            {
                XmlFormatter.WriteEnumAttribute(writer, "Type", GetPieType());
            }

            if (!string.IsNullOrEmpty(GetTitle()))
            {
                XmlFormatter.WriteAttribute(writer, "Title", GetTitle());
            }

            if (!string.IsNullOrEmpty(GetLook()))
            {
                XmlFormatter.WriteAttribute(writer, "Look", GetLook());
            }

            // Compared through GetTextScale, so a stored zero counts as the default and is not
            // written.
            if (GetTextScale() != DefaultTextScale)
            {
                XmlFormatter.WriteFloatAttribute(writer, "TextScale", GetTextScale());
            }

            if (!GetShowLegend())
            {
                XmlFormatter.WriteBoolAttribute(writer, "ShowLegend", GetShowLegend());
            }

            if (!GetHideZeroValuesInLegend())
            {
                XmlFormatter.WriteBoolAttribute(writer, "HideZeroValuesInLegend", GetHideZeroValuesInLegend());
            }

            if (GetYHeight() != DefaultYHeight)
            {
                // The default is passed as well, along with the explicit inequality test above.
                XmlFormatter.WriteDoubleAttribute(writer, "YHeight", GetYHeight(), DefaultYHeight);
            }

            if (GetSummarizationFunction() != EvlaRex.Summarization.None)
            {
                XmlFormatter.WriteEnumAttribute(writer, "SummarizationFunction", GetSummarizationFunction());
            }

            if (GetAggregationType() != EvlaRex.Aggregation.None)
            {
                XmlFormatter.WriteEnumAttribute(writer, "AggregationType", GetAggregationType());
            }
        }

        /// <summary>
        /// Base body first, then the data source link's XML, matching the order tried in
        /// ReadBodyFromXml.
        /// </summary>
        protected override void WriteBodyToXml(XmlWriter writer, SymbolExportWriter exportWriter)
        {
            base.WriteBodyToXml(writer, exportWriter);

            GetDataSourceLink().WriteXml(writer);
        }

        /// <summary>
        /// Attributes go through the same setters as user edits, so loading raises change
        /// notifications.
        /// </summary>
        protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext readContext)
        {
            base.ReadAttributesFromXml(reader, readContext);

            XmlFormatter.ReadBoolAttribute<EvlaRex.StatusChartPieType>(reader, "Type", ReadPieType);

            // GetAttribute returns null when Title is absent, so the title becomes null, not
            // DefaultTitle; Look behaves the same way.
            SetTitle(reader.GetAttribute("Title"));

            SetLook(reader.GetAttribute("Look"));

            // Legacy attribute holding a serialized data source state; it is handled the same way
            // as the constructor's listState argument.
            string listState = reader.GetAttribute("ListState");
            if (!string.IsNullOrEmpty(listState))
            {
                GetDataSourceLink().ReadLegacyXml(listState);
            }

            // Both version checks can apply. For example, a version 3 file is set to 1 and then to
            // 0.5, so every file older than 208 starts at 0.5.
            if (readContext.GetFileVersion() < 5)
            {
                SetTextScale(1f);
            }

            if (readContext.GetFileVersion() < 208)
            {
                SetTextScale(0.5f);
            }

            // Read after the version-based defaults, so an explicit TextScale wins; it still
            // passes SetTextScale's positive check.
            XmlFormatter.ReadBoolAttribute(reader, "TextScale", (Action<float>)ReadTextScale);

            XmlFormatter.ReadBoolAttribute(reader, "ShowLegend", ReadShowLegend);

            XmlFormatter.ReadBoolAttribute(reader, "HideZeroValuesInLegend", ReadHideZeroValuesInLegend);

            XmlFormatter.ReadBoolAttribute(reader, "YHeight", (Action<double>)ReadYHeight);

            XmlFormatter.ReadBoolAttribute<EvlaRex.Summarization>(reader, "SummarizationFunction", ReadSummarizationFunction);

            XmlFormatter.ReadBoolAttribute<EvlaRex.Aggregation>(reader, "AggregationType", ReadAggregationType);
        }

        /// <summary>
        /// Returns true as soon as one reader consumes the current element: the base first, then
        /// the data source link, then the legacy DataPoints element. False leaves the element to
        /// the caller.
        /// </summary>
        protected override bool ReadBodyFromXml(XmlReader reader, XmlReadContext readContext)
        {
            if (base.ReadBodyFromXml(reader, readContext))
            {
                return true;
            }

            if (GetDataSourceLink().ReadXml(reader, readContext))
            {
                return true;
            }

            if (XmlFormatter.ReadSimpleElement(reader, "DataPoints", null, ReadDataPointsBody))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads each DataPoint child of a legacy DataPoints element through
        /// ReadDataPointAttributes.
        /// </summary>
        private bool ReadDataPointsBody(XmlReader reader)
        {
            return XmlFormatter.ReadSimpleElement(reader, "DataPoint", ReadDataPointAttributes, null);
        }

        /// <summary>
        /// Maps a legacy data point onto the primary data source's value and argument expressions.
        /// </summary>
        private void ReadDataPointAttributes(XmlReader reader)
        {
            string expression = reader.GetAttribute("Expression");

            string label = reader.GetAttribute("Label");

            DataSourceExpressions expressions = GetDataSourceLink().GetPrimaryDataSource();

            expressions.GetValueExpression().SetExpressionText(expression);

            // A missing or empty label leaves the argument expression unchanged. Otherwise the
            // label is wrapped in double quotes so it becomes a string literal; for example, Idle
            // becomes "Idle" with the quotes.
            if (!string.IsNullOrEmpty(label))
            {
                expressions.GetArgumentExpression().SetExpressionText("\"" + label + "\"");
            }
        }

        public IExportContext2 AssociatedObjectInstance
        {
            get
            {
                return associatedObject;
            }
        }

        /// <summary>
        /// Recompiles at once, outside the recompile scope, and raises no change notification; the
        /// AttachedObject setter follows up with a forced reload.
        /// </summary>
        public void SetAssociatedObject(IExportContext2 value)
        {
            associatedObject = value;

            GetDataSourceLink().RecompileExpressions();
        }

        /// <summary>
        /// Always reports itself as animated.
        /// </summary>
        public bool IsAnimated
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// C# allows a null resource in using, so without forceRecompile no scope is opened. With
        /// it, the scope is disposed after RecompileExpressions even if that throws.
        /// </summary>
        public void ReloadDataSource(bool forceRecompile = false)
        {
            using (forceRecompile ? (IDisposable)recompileCounter.CreateScope() : null)
            {
                GetDataSourceLink().RecompileExpressions();
            }
        }

        /// <summary>
        /// Binds one chart visual, taken from the display node, to its owner chart and keeps the
        /// visual's data points in line with the owner's data on each update.
        /// </summary>
        private class StatusChartDisplayInstance : DisplayInstance
        {
            private StatusChartDisplay owner;

            private IStatusChartDisplay chartDisplay;

            /// <summary>
            /// Number of data points already pushed to the visual; UpdateGraphics compares the new
            /// list against it and DestroyGraphics resets it.
            /// </summary>
            private int dataPointCount;

            private DorvetecTypes.Vector3 offset;

            /// <summary>
            /// Takes the visual from the display node and points it at the owner. It then does an
            /// immediate update with unit scale and no group, run space or context stack, so the
            /// placeholder point is used if the data source is empty.
            /// </summary>
            public StatusChartDisplayInstance(StatusChartDisplay chart, IDisplayNode displayNode, ChangeTracker tracker, DorvetecTypes.Vector3 initialOffset)
            {
                owner = chart;

                Offset = initialOffset;

                chartDisplay = displayNode.GetMaterialInfo();

                ((IVisualTransform)chartDisplay).SetEndpoint(owner);

                UpdateGraphics(UpdateReason.Immediate, displayNode, tracker, DorvetecTypes.Vector3.UNIT_SCALE, null, null, null);
            }

            /// <summary>
            /// Finds the object definition through the tracker: first as a ModelContext, then as a
            /// run space owner. It returns null for other trackers or when the owner has no run
            /// space.
            /// </summary>
            private Storage.ObjectDefinition GetObjectDefinition(ChangeTracker tracker)
            {
                ModelContext modelContext = tracker as ModelContext;

                if (modelContext != null)
                {
                    return modelContext.Definition();
                }

                IRunSpaceOwner rectangleShape = tracker as IRunSpaceOwner;

                if (rectangleShape != null)
                {
                    return (Storage.ObjectDefinition)rectangleShape.ObjectRunSpace?.ElementDefinition.definition;
                }

                return null;
            }

            /// <summary>
            /// Order matters here: position and layout first, then the run space switch for
            /// attached charts, then collecting, converting and syncing the data points.
            /// </summary>
            public void UpdateGraphics(UpdateReason reason, IDisplayNode displayNode, ChangeTracker tracker, DorvetecTypes.Vector3 scale, DisplayGroup group, ObjectRunSpace runSpace, ContextStack contextStack)
            {
                // After DestroyGraphics the visual is null and every later update does nothing.
                if (chartDisplay == null)
                {
                    return;
                }

                // Adds the offset to the location relative to the run space, adds the chart
                // center, and divides by scale to undo the parent's scaling. For example, center
                // (10,0,4), location (2,0,0) and scale (2,1,2) give (6,0,2).
                DorvetecTypes.Vector3 location = Offset + LocationExtensions.RelativeLocation(owner, runSpace);

                ((IVisualTransform)chartDisplay).MoveTo((owner.GetCenter() + location) / scale);

                // With an aggregation set, arguments are laid out as dates from the run's start
                // time. A summarization of None is sent as Average, so aggregated points always
                // have a summary function.
                if (owner.GetAggregationType() != EvlaRex.Aggregation.None)
                {
                    chartDisplay.SetStatusChartLayout(owner.GetWidth() / scale.x, owner.GetLength() / scale.z, owner.Rotation, owner.GetTitle(), owner.GetLook(), owner.GetShowLegend(), owner.GetHideZeroValuesInLegend(), owner.GetTextScale(), owner.GetYHeight() / scale.y, (EvlaRex.StatusChartType)owner.GetPieType(), EvlaRex.StatusChartArgumentType.DateTime, GetObjectDefinition(tracker).Coordinator.GetRunSettings().StartTime, null, null, null, null, owner.GetSummarizationFunction() == EvlaRex.Summarization.None && owner.GetAggregationType() != EvlaRex.Aggregation.None ? EvlaRex.Summarization.Average : owner.GetSummarizationFunction(), owner.GetAggregationType());
                }
                else
                {
                    // Without aggregation, the argument type is Automatic, there is no start time,
                    // and summarization and aggregation are passed through unchanged.
                    chartDisplay.SetStatusChartLayout(owner.GetWidth() / scale.x, owner.GetLength() / scale.z, owner.Rotation, owner.GetTitle(), owner.GetLook(), owner.GetShowLegend(), owner.GetHideZeroValuesInLegend(), owner.GetTextScale(), owner.GetYHeight() / scale.y, (EvlaRex.StatusChartType)owner.GetPieType(), EvlaRex.StatusChartArgumentType.Automatic, null, null, null, null, null, owner.GetSummarizationFunction(), owner.GetAggregationType());
                }

                // An attached chart reads its data in the attached element's run space; the cast
                // yields null if the found run space is not an ObjectRunSpace.
                if (runSpace != null && owner.AttachedObject != null)
                {
                    runSpace = ((ModelElement)owner.AttachedObject).FindRunSpace(runSpace) as ObjectRunSpace;
                }

                // Materialized so the placeholder can be appended and points can be indexed and
                // changed in place.
                System.Collections.Generic.List<EvlaRex.StatusObjects.DataSource.DataPoint> dataPoints = System.Linq.Enumerable.ToList(owner.GetDataSourceLink().GetDataPoints(runSpace));

                // The placeholder is added only without a run space; with one, an empty result
                // stays empty and the sync below removes every point from the visual.
                if (runSpace == null && dataPoints.Count == 0)
                {
                    dataPoints.AddRange(StatusChartDisplay.DataPoints());
                }

                // Aggregation needs time arguments. A string argument is left unchanged and
                // reported as a runtime warning, but only when a run space exists. A double is
                // read as hours after the start time; for example, 1.5 becomes start plus 1 hour
                // 30 minutes. Other types are left as they are.
                if (owner.GetAggregationType() != EvlaRex.Aggregation.None)
                {
                    foreach (EvlaRex.StatusObjects.DataSource.DataPoint dataPoint in dataPoints)
                    {
                        if (dataPoint.Argument is string)
                        {
                            if (runSpace != null)
                            {
                                RuntimeWarningReporter.ReportRuntimeWarning(new ReportFailedException(ResourceStrings.StringArgumentNotSupported()), ResourceStrings.StatusPieChartClassName(), dataPoint.ArgumentString, runSpace);
                            }

                            continue;
                        }

                        object argument = dataPoint.Argument;

                        if (argument is double)
                        {
                            double hours = (double)argument;

                            dataPoint.Argument = GetObjectDefinition(tracker).Coordinator.GetRunSettings().StartTime + System.TimeSpan.FromHours(hours);
                        }
                    }
                }

                // Indexes at or past dataPointCount go to IndexOfDataPoint and raise the count;
                // lower indexes go to InsertDataPoint at their position.
                for (int index = 0; index < dataPoints.Count; index++)
                {
                    if (index >= dataPointCount)
                    {
                        chartDisplay.IndexOfDataPoint(dataPoints[index]);

                        ++dataPointCount;
                    }
                    else
                    {
                        chartDisplay.InsertDataPoint(index, dataPoints[index]);
                    }
                }

                // Removes surplus points from the end so lower indexes stay valid. For example,
                // with 5 pushed and 3 new points, indexes 0 to 2 are sent again, then 4 and 3 are
                // removed, leaving the count at 3.
                while (dataPointCount > dataPoints.Count)
                {
                    chartDisplay.RemoveDataPoint(dataPointCount - 1);

                    --dataPointCount;
                }
            }

            /// <summary>
            /// Inside a group the visual is removed from the group; otherwise LinkEndpoint is
            /// called on it. Clearing the fields turns later updates into no-ops, and a fresh count
            /// starts at zero.
            /// </summary>
            public void DestroyGraphics(DisplayGroup group)
            {
                if (chartDisplay != null)
                {
                    if (group != null)
                    {
                        group.RemoveChild(chartDisplay);
                    }
                    else
                    {
                        ((IVisualTransform)chartDisplay).LinkEndpoint();
                    }

                    chartDisplay = null;

                    dataPointCount = 0;
                }
            }

            /// <summary>
            /// Yields the single chart visual held by this instance.
            /// </summary>
            public System.Collections.Generic.IEnumerable<IVisualTransform> TopLevelDisplays
            {
                get
                {
                    yield return chartDisplay;
                }
            }

            public DorvetecTypes.Vector3 Offset
            {
                get
                {
                    return offset;
                }
                set
                {
                    offset = value;
                }
            }

            /// <summary>
            /// This instance has no child display instances and reports no applied materials.
            /// </summary>
            public System.Collections.Generic.IEnumerable<DisplayInstance> ChildDisplays
            {
                get
                {
                    return null;
                }
            }

            public IDisplayContainer Source
            {
                get
                {
                    return owner;
                }
            }

            public System.Collections.Generic.IEnumerable<DorvetecTypes.IMaterial> AppliedMaterials
            {
                get
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// True only while ReloadDataSource(true) is inside its recompile scope.
        /// </summary>
        public bool InForceRecompileExpressions
        {
            get
            {
                return recompileCounter.IsActive;
            }
        }

        /// <summary>
        /// Uses Context rather than drawingContext and passes the caller's notify flag through.
        /// </summary>
        public void NotifyDataSourceUpdated(bool notify = true)
        {
            Context.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, notify);
        }

        /// <summary>
        /// No fixed argument; series and color are both reported as supported.
        /// </summary>
        public string FixedArgumentValue
        {
            get
            {
                return null;
            }
        }

        public bool SupportsSeries
        {
            get
            {
                return true;
            }
        }

        public bool SupportsColor
        {
            get
            {
                return true;
            }
        }

        public string GetGridObjectClassName()
        {
            return ResourceStrings.StatusPieChartClassName();
        }

        public string GetGridObjectDescription()
        {
            return ResourceStrings.StatusPieChartDescription();
        }

        /// <summary>
        /// The class name also serves as the instance name, so every chart shows the same name in
        /// the grid.
        /// </summary>
        public string GetGridObjectInstanceName()
        {
            return ResourceStrings.StatusPieChartClassName();
        }

        /// <summary>
        /// Data source properties are added first, then the associated object, summarization and
        /// aggregation rows under the Data category. Edits go through the setters, so they raise
        /// change notifications.
        /// </summary>
        public TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition definition)
        {
            GetDataSourceLink().AddGridProperties(items, definition);

            TreeItem category = items.FindOrAdd(ResourceStrings.CategoryName_Data);

            if (AssociatedObjectInstance != null)
            {
                // Supplies only a getter, so the row is read-only; it also starts hidden.
                TreeItem associatedObjectItem = new TreeItem(ResourceStrings.AssociatedObjectDisplayName(), category, AssociatedObjectInstance.InstanceName, null, Dorvetec.PropertyGridFeel.edit, ResourceStrings.AssociatedObjectDescription(), new DelegatedProperty<string>(
                    () =>
                    {
                        return AssociatedObjectInstance.InstanceName;
                    }, null, null, null, null, null, null, null, null));

                associatedObjectItem.SetHidden(true);

                items.Add(associatedObjectItem);
            }

            // The display text of None is given as the default, and UsesTable on the data source
            // link is passed as a predicate to the property; aggregation uses the same pattern.
            TreeItem summarizationItem = new TreeItem(ResourceStrings.SummarizationDisplayName(), category, GetSummarizationFunction(), EvlaRex.Summarization.None.ToString(), Dorvetec.PropertyGridFeel.list, ResourceStrings.SummarizationDescription(), new DelegatedProperty<EvlaRex.Summarization>(
        () =>
        {
            return GetSummarizationFunction();
        },
        (value) =>
        {
            SetSummarizationFunction(value);
        }, null, null, null, () => GetDataSourceLink().UsesTable(), null, null, null));

            summarizationItem.SetHidden(false);

            TreeItem summarizationEntry = summarizationItem;

            items.Add(summarizationEntry);

            TreeItem aggregationItem = new TreeItem(ResourceStrings.AggregationDisplayName(), category, GetAggregationType(), EvlaRex.Aggregation.None.ToString(), Dorvetec.PropertyGridFeel.list, ResourceStrings.AggregationDescription(), new DelegatedProperty<EvlaRex.Aggregation>(
        () =>
        {
            return GetAggregationType();
        },
        (value) =>
        {
            SetAggregationType(value);
        }, null, null, null, () => GetDataSourceLink().UsesTable(), null, null, null));

            aggregationItem.SetHidden(false);

            TreeItem aggregationEntry = aggregationItem;

            items.Add(aggregationEntry);

            // Hides every item in the list, including those passed in by the caller and those
            // added by the data source link.
            if (hidePropertyItems)
            {
                items.ForEach((Action<TreeItem>)(entry =>
                {
                    entry.SetHidden(true);
                }));
            }

            return items;
        }

        /// <summary>
        /// Builds a new chart through the model context and copies settings one by one through its
        /// setters, each raising a change on the copy. It then copies the data source, the rotation
        /// settings and the offset applied in Hidden mode.
        /// </summary>
        public IDisplayContainer CreateAttachedVersion(ModelContext modelContext, IExportContext2 attachedObject, DorvetecTypes.Vector3 offset)
        {
            StatusChartDisplay attached = modelContext.CreateStatusChartDisplay(GetMinCorner(), GetMaxCorner(), false);

            attached.SetCenter(GetCenter());

            attached.SetAssociatedObject(attachedObject);

            attached.SetTitle(GetTitle());

            attached.SetLook(GetLook());

            attached.SetShowLegend(GetShowLegend());

            attached.SetHideZeroValuesInLegend(GetHideZeroValuesInLegend());

            attached.SetTextScale(GetTextScale());

            attached.Rotation = Rotation;

            attached.SetPieType(GetPieType());

            attached.SetYHeight(GetYHeight());

            GetDataSourceLink().CopyTo(attached.GetDataSourceLink());

            CopyRotationSettingsTo(attached);

            attached.Offset(offset, ModeKind.Hidden);

            return attached;
        }

        /// <summary>
        /// Attached exactly when an associated object is set.
        /// </summary>
        public bool IsAttached
        {
            get
            {
                return AssociatedObjectInstance != null;
            }
        }

        /// <summary>
        /// The setter recompiles once through SetAssociatedObject, then again inside the forced
        /// recompile scope.
        /// </summary>
        public IExportContext2 AttachedObject
        {
            get
            {
                return AssociatedObjectInstance;
            }
            set
            {
                SetAssociatedObject(value);
                ReloadDataSource(true);
            }
        }

        public DataSourceLink GetDataSourceLink()
        {
            return dataSourceLink;
        }

        /// <summary>
        /// Only a Partial refresh forces the recompile scope; every other reason reloads without
        /// it.
        /// </summary>
        public void Refresh(RefreshReason reason)
        {
            this.ReloadDataSource(reason == RefreshReason.Partial);
        }

        /// <summary>
        /// Builds a fresh listener through ReferenceUpdateFactory for each non-null expression on
        /// every call, with OnReferenceChanged as its callback; no listener is kept between calls.
        /// </summary>
        private void ForEachReferenceListener(Action<IParentChangeListener> action)
        {
            foreach (IExpressionNode expressionNode in GetDataSourceLink().GetExpressions())
            {
                if (expressionNode != null)
                {
                    action(ReferenceUpdateFactory.Create(expressionNode, OnReferenceChanged, null));
                }
            }
        }

        /// <summary>
        /// Like the other parent change handlers below, this forwards the change to each
        /// expression's reference listener.
        /// </summary>
        public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectPropertyChange(property, scope);
            });
        }

        /// <summary>
        /// The data source link hears about state changes before the expression listeners do.
        /// </summary>
        public void UpdateForParentObjectStateChange(StateVariableDefinition state, ChangeScope scope)
        {
            GetDataSourceLink().OnStateChanged(state, scope);

            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectStateChange(state, scope);
            });
        }

        public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectEventChange(eventDefinition, scope);
            });
        }

        /// <summary>
        /// A change to the associated object itself at Scope2 forces a reload before the listeners
        /// are told; the test compares references.
        /// </summary>
        public void UpdateForParentObjectMemberElementChange(ModelElement memberElement, ChangeScope scope)
        {
            if (memberElement == this.AssociatedObjectInstance && scope == ChangeScope.Scope2)
            {
                ReloadDataSource(true);
            }

            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectMemberElementChange(memberElement, scope);
            });
        }

        public void UpdateForParentObjectListChange(ObjectList list, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectListChange(list, scope);
            });
        }

        public void UpdateForParentObjectListTupleChange(ObjectList list, TableRow tuple, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectListTupleChange(list, tuple, scope);
            });
        }

        /// <summary>
        /// As with state changes, the data source link is told first, then the listeners.
        /// </summary>
        public void UpdateForParentObjectTableChange(BoundTable table, ChangeScope scope)
        {
            GetDataSourceLink().OnTableChanged(table, scope);

            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectTableChange(table, scope);
            });
        }

        public void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition property, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectTableColumnChange(table, property, scope);
            });
        }

        public void UpdateForParentObjectTableKeyChange(BoundTable table, TableRow key, PropertyInstance property, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectTableKeyChange(table, key, property, scope);
            });
        }

        public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition workSchedule, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectWorkScheduleChange(workSchedule, scope);
            });
        }

        public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectDayPatternChange(dayPattern, scope);
            });
        }

        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix changeoverMatrix, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectChangeoverMatrixChange(changeoverMatrix, scope);
            });
        }

        public void UpdateForParentObjectLookupTableChange(LookupTable lookupTable, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectLookupTableChange(lookupTable, scope);
            });
        }

        public void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectRateTableChange(rateTable, scope);
            });
        }

        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel neuralNetworkModel, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectNeuralNetworkModelChange(neuralNetworkModel, scope);
            });
        }

        public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition tokenDefinition, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectTokenDefinitionChange(tokenDefinition, scope);
            });
        }

        public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition libraryDefinition, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectLibraryDefinitionChange(libraryDefinition, scope);
            });
        }

        public void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferPoint, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectTransferPointChange(transferPoint, scope);
            });
        }

        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction expressionFunction, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectExpressionFunctionChange(expressionFunction, scope);
            });
        }

        public void UpdateForParentObjectInputParameterChange(InputParameter inputParameter, ChangeScope scope)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentObjectInputParameterChange(inputParameter, scope);
            });
        }

        /// <summary>
        /// Duplicate name notices are forwarded the same way.
        /// </summary>
        public void UpdateForParentElementFunctionHasDuplicateName(string elementName)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.UpdateForParentElementFunctionHasDuplicateName(elementName);
            });
        }

        /// <summary>
        /// Each listener adds the objects referenced by its expression to the collector.
        /// </summary>
        public void CollectReferencedObjects(IReferenceCollector referencedObjects)
        {
            this.ForEachReferenceListener((IParentChangeListener listener) =>
            {
                listener.CollectReferencedObjects(referencedObjects);
            });
        }

        /// <summary>
        /// The Read callbacks route parsed XML values through the setters, so loading raises
        /// notifications and SetTextScale's positive check applies.
        /// </summary>
        private void ReadPieType(EvlaRex.StatusChartPieType value)
        {
            SetPieType(value);
        }

        private void ReadTextScale(float value)
        {
            SetTextScale(value);
        }

        private void ReadShowLegend(bool value)
        {
            SetShowLegend(value);
        }

        private void ReadHideZeroValuesInLegend(bool value)
        {
            SetHideZeroValuesInLegend(value);
        }

        private void ReadYHeight(double value)
        {
            SetYHeight(value);
        }

        private void ReadSummarizationFunction(EvlaRex.Summarization value)
        {
            SetSummarizationFunction(value);
        }

        private void ReadAggregationType(EvlaRex.Aggregation value)
        {
            SetAggregationType(value);
        }

        /// <summary>
        /// Only the default scope and Scope2 trigger a forced reload; every other scope is ignored.
        /// </summary>
        private void OnReferenceChanged(ChangeScope scope)
        {
            if (scope == default(ChangeScope) || scope == ChangeScope.Scope2)
            {
                ReloadDataSource(true);
            }
        }
    }
}
