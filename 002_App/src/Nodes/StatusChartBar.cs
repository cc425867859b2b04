/*
 * Defines a rectangular scene node that draws a status chart from the points supplied by its
 * DataSourceLink. Each setting setter calls NotifyModified, which reports the node as modified to
 * its drawing context. The nested BarDisplay lays out a chart visual from those settings and
 * brings its data points in line with the current list on each UpdateGraphics call. Settings and
 * the data source round-trip through XML attributes and body elements. Change notifications from
 * the parent object are passed on to the data source expressions, and some of them force an
 * expression recompile.
 */
using Dorvetec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DorvetecTypes;
using EvlaRex;
using EvlaRex.StatusObjects.DataSource;
using Experimentation;
using Textures;
using Behaviors;
using Visuals;
using Storage;
using App.Tools;
using App.Geometry;
using PropertyGrid;
using Bindings;
using Localization;
using ModelElements;
using Xml;
using PropertyGrid2;
using Decorations;
using Expressions2;
using Buffers;
using Definitions;
using Tables;
using Properties2;
using Calendars;
using Recording;
using Expressions;
using Hosting;
using Support;
using LogExpressions;
using EventDefinition = Recording.EventDefinition;

namespace Nodes
{
	internal class StatusChartBar : Textures.RotationAwareRectangle, IChartDisplayOwner, IGridObject, IAnimatedObject, AttachableObject, IParentChangeListener, IHasHeight, DataSourceOwner
	{
		#region System Properties
		/// <summary>
		/// Defaults for the chart settings; the field initializers below use the same values, and
		/// XML writing compares the type and text scale against the Bar type and DefaultTextScale.
		/// </summary>
		public const StatusChartBarType DefaultBarType = StatusChartBarType.Bar;
		public const string DefaultTitle = "Values";
		public const string DefaultXAxisLabel = "Argument";
		public const string DefaultYAxisLabel = "Value";
		public const string DefaultLook = "Mixed";
		public const bool DefaultShowLegend = true;
		/// <summary>
		/// Stored inverted so that the field's false default means the legend is shown.
		/// </summary>
		private bool hideLegend;
		public const float DefaultTextScale = 0.2f;
		public const double DefaultYHeight = 0.0;
		private double yHeight;
		public const Summarization DefaultSummarization = Summarization.None;
		private Summarization summarizationFunction;
		public const Aggregation DefaultAggregationType = Aggregation.None;
		private Aggregation aggregationType;

		/// <summary>Gets or sets the type of status chart to display.</summary>
		public StatusChartBarType BarType
		{
			get => barType;
			set { barType = value; NotifyModified(); }
		}

		/// <summary>Gets or sets the title of the chart.</summary>
		public string Title
		{
			get => title;
			set { title = value; NotifyModified(); }
		}

		/// <summary>Gets or sets the label for the X-axis.</summary>
		public string XAxisLabel
		{
			get => xAxisLabel;
			set { xAxisLabel = value; NotifyModified(); }
		}

		/// <summary>Gets or sets the label for the Y-axis.</summary>
		public string YAxisLabel
		{
			get => yAxisLabel;
			set { yAxisLabel = value; NotifyModified(); }
		}

		/// <summary>Gets or sets the color scheme for the chart series.</summary>
		public string Look
		{
			get => look;
			set { look = value; NotifyModified(); }
		}

		/// <summary>Gets or sets whether the legend is shown.</summary>
		public bool ShowLegend
		{
			get => !hideLegend;
			set { hideLegend = !value; NotifyModified(); }
		}

		/// <summary>Gets or sets the scale of the text in the chart. Values that are not positive are ignored.</summary>
		public float TextScale
		{
			// A stored zero falls back to DefaultTextScale, so the getter never returns 0.
			get { if (textScale != 0f) return textScale; return DefaultTextScale; }
			// Zero or negative input is dropped without raising a modification, so setting -1
			// keeps the old scale.
			set { if (value > 0f) { textScale = value; NotifyModified(); } }
		}

		/// <summary>Gets or sets the height of the y-axis.</summary>
		public double YHeight
		{
			get => yHeight;
			set { yHeight = value; NotifyModified(); }
		}

		/// <summary>
		/// The IHasHeight height is the chart's YHeight, so height edits made through that
		/// interface also call NotifyModified.
		/// </summary>
		double IHasHeight.Height { get => YHeight; set { this.YHeight = value; } }

		/// <summary>Gets or sets the summarization function.</summary>
		public Summarization SummarizationFunction
		{
			get => summarizationFunction;
			set { summarizationFunction = value; NotifyModified(); }
		}

		/// <summary>Gets or sets the aggregation type.</summary>
		public Aggregation AggregationType
		{
			get => aggregationType;
			set { aggregationType = value; NotifyModified(); }
		}

		#endregion System Properties

		internal const string BarElementName = "Bar";

		/// <summary>
		/// Set only through BindAssociatedObject; when it is not null the node counts as attached.
		/// </summary>
		private IExportContext2 associatedObject;
		private bool hideAllProperties;
		private readonly DataSourceLink dataSourceLink;
		public StatusChartBar(Vector3 minCorner, Vector3 maxCorner, ChartContext context) : this(minCorner, maxCorner, context, null) { }

		private StatusChartBarType barType = StatusChartBarType.Bar;

		private string title = "Values";

		private string xAxisLabel = "Argument";

		private string yAxisLabel = "Value";

		private string look = "Mixed";

		private float textScale = 0.2f;

		/// <summary>
		/// Active only while RefreshSeries runs a forced recompile, which
		/// InForceRecompileExpressions reports.
		/// </summary>
		private readonly NestingCounter recompileCounter = new NestingCounter(null);

		/// <summary>
		/// The link is created before legacy XML is read, because ReadLegacyXml goes through the
		/// DataSourceLink property and needs the link to exist. A null or empty legacyXml leaves
		/// the link as it was built.
		/// </summary>
		public StatusChartBar(Vector3 minCorner, Vector3 maxCorner, ChartContext context, string legacyXml) : base(minCorner, maxCorner, context)
		{
			dataSourceLink = new DataSourceLink(this, ResourceStrings.StatusChartBarClassName());

			if (!string.IsNullOrEmpty(legacyXml))
				this.DataSourceLink.ReadLegacyXml(legacyXml);
		}

		/// <summary>
		/// Per-view display of a bar: it owns one chart visual and keeps a running count of the
		/// data points it has passed to that visual.
		/// </summary>
		private class BarDisplay : DisplayInstance
		{
			private StatusChartBar bar;

			private IStatusChartDisplay statusChart;

			/// <summary>
			/// Count of points already passed to the chart. UpdateGraphics uses it to choose
			/// between the insert, add and remove calls, and DestroyGraphics resets it to 0.
			/// </summary>
			private int dataPointsActuallyUsed;

			private Vector3 offset;

			public BarDisplay(StatusChartBar bar, IDisplayNode viewManager, ChangeTracker state, Vector3 offset)
			{
				this.bar = bar;
				Offset = offset;
				// Takes the chart visual from the view manager and ties it to the bar, then does
				// one immediate update with unit scale and no run space. If the link yields no
				// points, that update shows the sample point.
				statusChart = viewManager.GetMaterialInfo();
				((IVisualTransform)statusChart).SetEndpoint((IPositionable)bar);
				UpdateGraphics(UpdateReason.Immediate, viewManager, state, Vector3.UNIT_SCALE, null, null, null);
			}

			/// <summary>
			/// Resolves the object definition from a model context or from the run space owner's
			/// element definition. Any other tracker gives null, as does a run space owner whose
			/// run space is null or whose definition is not a Storage.ObjectDefinition.
			/// </summary>
			private Storage.ObjectDefinition GetObjectDefinition(ChangeTracker state)
			{
				if (state is ModelContext modelContext)
					return modelContext.Definition();
				if (state is IRunSpaceOwner runSpaceOwner)
					return runSpaceOwner.ObjectRunSpace?.ElementDefinition.definition as Storage.ObjectDefinition;

				return null;
			}

			public void UpdateGraphics(UpdateReason reason, IDisplayNode viewManager, ChangeTracker source, Vector3 scale, DisplayGroup displayGroup, ObjectRunSpace runSpace, ContextStack contextStack)
			{
				// After DestroyGraphics has cleared the visual, updates do nothing.
				if (statusChart == null)
				{
					return;
				}
				// Position is the configured offset plus the bar's location relative to the run
				// space.
				Vector3 location = Offset + LocationExtensions.RelativeLocation(bar, runSpace);
				((IVisualTransform)statusChart).MoveTo((bar.GetCenter() + location) / scale);

				// Any nonzero aggregation lays the chart out with DateTime arguments based on the
				// run's start time. Otherwise the argument type is Automatic and no start time is
				// passed.
				if (bar.AggregationType != 0)
				{
					statusChart.SetStatusChartLayout(bar.GetWidth() / scale.x, bar.GetLength() / scale.z, bar.Rotation, bar.Title, bar.Look, bar.ShowLegend, false, bar.TextScale, bar.YHeight / scale.y, (StatusChartType)bar.BarType, StatusChartArgumentType.DateTime, GetObjectDefinition(source).Coordinator.GetRunSettings().StartTime, null, null, bar.XAxisLabel, bar.YAxisLabel, bar.SummarizationFunction, bar.AggregationType);
				}
				else
				{
					statusChart.SetStatusChartLayout(bar.GetWidth() / scale.x, bar.GetLength() / scale.z, bar.Rotation, bar.Title, bar.Look, bar.ShowLegend, false, bar.TextScale, bar.YHeight / scale.y, (StatusChartType)bar.BarType, StatusChartArgumentType.Automatic, null, null, null, bar.XAxisLabel, bar.YAxisLabel, bar.SummarizationFunction, bar.AggregationType);
				}

				// At run time an attached bar takes its points from the run space found through
				// the attached object, not the one it was given.
				if (runSpace != null && bar.AttachedObject != null)
				{
					runSpace = ((ModelElement)bar.AttachedObject).FindRunSpace(runSpace) as ObjectRunSpace;
				}

				var list = bar.DataSourceLink.GetDataPoints(runSpace).ToList();
				// With no run space and no points, one sample point is added so the chart has
				// something to draw.
				if (runSpace == null && list.Count == 0)
				{
					list.AddRange(StatusChartBar.SampleDataPoints());
				}

				if (bar.AggregationType != 0)
				{
					// When aggregating, string arguments are left unchanged and reported as
					// runtime warnings, but only when there is a run space to report to. Double
					// arguments are read as hours after the run start, so 2.5 becomes start time
					// plus 2 hours 30 minutes.
					foreach (var item in list)
						if (item.Argument is string)
						{
							if (runSpace != null)
								RuntimeWarningReporter.ReportRuntimeWarning(new ReportFailedException(ResourceStrings.StringArgumentNotSupported()), ResourceStrings.StatusChartBarClassName(), item.ArgumentString, runSpace);
						}
						else
						{
							var numHours = item.Argument as double?;
							if (numHours != null)
							{
								item.Argument = this.GetObjectDefinition(source).Coordinator.GetRunSettings().StartTime + TimeSpan.FromHours(numHours.Value);
							}
						}
				}

				// Brings the chart in line with the list by position. Say 3 points were in use and
				// the list now has 5: indexes 0 to 2 go to InsertDataPoint, and 3 and 4 go to
				// IndexOfDataPoint, which raises the count to 5.
				for (int i = 0; i < list.Count; ++i)
				{
					if (i >= dataPointsActuallyUsed)
					{
						statusChart.IndexOfDataPoint(list[i]);
						dataPointsActuallyUsed++;
					}
					else
					{
						statusChart.InsertDataPoint(i, list[i]);
					}
				}
				// Trims points that are no longer in the list, starting at the highest index.
				// Going from 5 points to 2 removes indexes 4, 3 and 2.
				while (dataPointsActuallyUsed > list.Count)
				{
					statusChart.RemoveDataPoint(dataPointsActuallyUsed - 1);
					dataPointsActuallyUsed--;
				}
			}

			/// <summary>
			/// With a display group, the visual is removed from that group; without one, its
			/// endpoint link is called instead. Clearing the visual and the count makes later
			/// updates do nothing.
			/// </summary>
			public void DestroyGraphics(DisplayGroup displayGroup)
			{
				if (statusChart != null)
				{
					if (displayGroup != null)
						displayGroup.RemoveChild(statusChart);
					else
						((IVisualTransform)statusChart).LinkEndpoint();
					statusChart = null;
					dataPointsActuallyUsed = 0;
				}
			}

			/// <summary>
			/// Yields the single chart visual as the only top-level display.
			/// </summary>
			public IEnumerable<IVisualTransform> TopLevelDisplays
			{
				get
				{
					yield return statusChart;
				}
			}

			public Vector3 Offset { get => this.offset; set => this.offset = value; }

			public IEnumerable<DisplayInstance> ChildDisplays => null;

			public IDisplayContainer Source => bar;

			public IEnumerable<IMaterial> AppliedMaterials => null;
		}

		/// <summary>
		/// Each view gets its own BarDisplay, so every display keeps its own data point count.
		/// </summary>
		public override DisplayInstance CreateDisplayInstance(IDisplayNode viewManager, ChangeTracker displayOwner, VisualAlignment alignment, Vector3 offset)
		{
			return new BarDisplay(this, viewManager, displayOwner, offset);
		}

		protected override string XmlElementName => BarElementName;

		/// <summary>
		/// Writes only values that differ from their defaults. ShowLegend is written only when
		/// false, and YHeight only when nonzero.
		/// </summary>
		protected override void WriteAttributesToXml(XmlWriter writer, SymbolExportWriter context)
		{
			base.WriteAttributesToXml(writer, context);
			if (this.BarType != StatusChartBarType.Bar) XmlFormatter.WriteEnumAttribute(writer, "Type", this.BarType);
			if (!string.IsNullOrEmpty(Title)) XmlFormatter.WriteAttribute(writer, "Title", Title);
			if (!string.IsNullOrEmpty(XAxisLabel)) XmlFormatter.WriteAttribute(writer, "XAxisLabel", XAxisLabel);
			if (!string.IsNullOrEmpty(YAxisLabel)) XmlFormatter.WriteAttribute(writer, "YAxisLabel", YAxisLabel);
			if (!string.IsNullOrEmpty(Look)) XmlFormatter.WriteAttribute(writer, "Look", Look);
			if (TextScale != DefaultTextScale) XmlFormatter.WriteFloatAttribute(writer, "TextScale", TextScale);
			if (!ShowLegend) XmlFormatter.WriteBoolAttribute(writer, "ShowLegend", ShowLegend);
			if (YHeight != 0) XmlFormatter.WriteDoubleAttribute(writer, "YHeight", YHeight, 0);
			if (SummarizationFunction != 0) XmlFormatter.WriteEnumAttribute(writer, "SummarizationFunction", SummarizationFunction);
			if (AggregationType != 0) XmlFormatter.WriteEnumAttribute(writer, "AggregationType", AggregationType);
		}

		/// <summary>
		/// The data source link is written after the base body, inside the same element.
		/// </summary>
		protected override void WriteBodyToXml(XmlWriter writer, SymbolExportWriter context)
		{
			base.WriteBodyToXml(writer, context);
			DataSourceLink.WriteXml(writer);
		}

		/// <summary>
		/// Title, the axis labels and Look are assigned straight from their attributes, and
		/// XmlReader returns null for a missing attribute. The other settings are set only through
		/// the callbacks passed to XmlFormatter.
		/// </summary>
		protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext context)
		{
			base.ReadAttributesFromXml(reader, context);
			XmlFormatter.ReadBoolAttribute<StatusChartBarType>(reader, "Type", v => BarType = v);

			Title = reader.GetAttribute("Title");

			XAxisLabel = reader.GetAttribute("XAxisLabel");

			YAxisLabel = reader.GetAttribute("YAxisLabel");

			Look = reader.GetAttribute("Look");

			XmlFormatter.ReadBoolAttribute(reader, "TextScale", (float v) => TextScale = v);

			XmlFormatter.ReadBoolAttribute(reader, "ShowLegend", (bool v) => ShowLegend = v);

			XmlFormatter.ReadBoolAttribute(reader, "YHeight", (double v) => YHeight = v);

			XmlFormatter.ReadBoolAttribute<Summarization>(reader, "SummarizationFunction", v => this.SummarizationFunction = v);

			XmlFormatter.ReadBoolAttribute<Aggregation>(reader, "AggregationType", v => AggregationType = v);
		}

		/// <summary>
		/// The base class reads first; the data source link gets each body element the base does
		/// not consume. Returning false means neither one recognized it.
		/// </summary>
		protected override bool ReadBodyFromXml(XmlReader reader, XmlReadContext context)
		{
			if (base.ReadBodyFromXml(reader, context))
				return true;
			if (DataSourceLink.ReadXml(reader, context))
				return true;
			return false;
		}

		public IExportContext2 AssociatedObjectInstance => associatedObject;

		/// <summary>
		/// Each binding, including a null one, is followed by a recompile of the data source
		/// expressions.
		/// </summary>
		public void BindAssociatedObject(IExportContext2 instance) { associatedObject = instance; DataSourceLink.RecompileExpressions(); }

		public bool IsAnimated => true;

		public void RefreshSeries(bool forceRecompile = false)
		{
			// A null using target is allowed in C# and disposes nothing, so only a forced refresh
			// opens a recompile scope around the recompile.
			using (!forceRecompile ? null : (IDisposable)recompileCounter.CreateScope()) DataSourceLink.RecompileExpressions();
		}

		public string GetGridObjectClassName()
		{
			return ResourceStrings.StatusChartBarClassName();
		}

		public string GetGridObjectDescription()
		{
			return ResourceStrings.StatusChartBarDescription();
		}

		public string GetGridObjectInstanceName()
		{
			return ResourceStrings.StatusChartBarClassName();
		}

		/// <summary>
		/// Starts with the data source link's own grid items, then adds entries under the Data
		/// category. The associated object entry is read-only because its setter is null, and it is
		/// hidden. The summarization and aggregation entries write back through their property
		/// setters and also pass DataSourceLink.UsesTable as a delegate.
		/// </summary>
		public TreeItemList GetGridPropertyItemList(TreeItemList itemList, Bindings.ObjectDefinition ctx)
		{
			DataSourceLink.AddGridProperties(itemList, ctx);

			TreeItem cc = itemList.FindOrAdd(ResourceStrings.CategoryName_Data);

			if (AssociatedObjectInstance != null)
			{
				var attachedItem = new TreeItem(ResourceStrings.AssociatedObjectDisplayName(), cc, AssociatedObjectInstance.InstanceName, null, PropertyGridFeel.edit, ResourceStrings.AssociatedObjectDescription(), new DelegatedProperty<string>(() => AssociatedObjectInstance.InstanceName, null, null, null, null, null, null, null, null));
				attachedItem.SetHidden(true);
				itemList.Add(attachedItem);
			}
			var definition2 = new TreeItem(ResourceStrings.SummarizationDisplayName(), cc, SummarizationFunction, Summarization.None.ToString(), PropertyGridFeel.list, ResourceStrings.SummarizationDescription(), new DelegatedProperty<Summarization>(() => SummarizationFunction, v => SummarizationFunction = v, null, null, null, () => DataSourceLink.UsesTable(), null, null, null));
			definition2.SetHidden(false);
			itemList.Add(definition2);
			var definition3 = new TreeItem(ResourceStrings.AggregationDisplayName(), cc, AggregationType, Aggregation.None.ToString(), PropertyGridFeel.list, ResourceStrings.AggregationDescription(), new DelegatedProperty<Aggregation>(() => AggregationType, v => AggregationType = v, null, null, null, () => DataSourceLink.UsesTable(), null, null, null));
			definition3.SetHidden(false);
			itemList.Add(definition3);

			// When set, this hides every item in the list, including those added by the data
			// source link and any the caller put there before.
			if (this.hideAllProperties)
			{
				itemList.ForEach(i => i.SetHidden(true));
			}

			return itemList;
		}

		/// <summary>
		/// Builds a new bar through the model context with the same corners and center and binds it
		/// to the given instance. It then copies the listed display settings and the data source,
		/// and finally applies the offset in Hidden mode.
		/// </summary>
		public IDisplayContainer CreateAttachedVersion(ModelContext modelContext, IExportContext2 instance, Vector3 offset)
		{
			StatusChartBar copy = modelContext.CreateStatusChartBar(GetMinCorner(), GetMaxCorner(), false);
			copy.SetCenter(GetCenter());
			copy.BindAssociatedObject(instance);
			copy.Title = Title;
			copy.XAxisLabel = XAxisLabel;
			copy.YAxisLabel = YAxisLabel;
			copy.Look = Look;
			copy.ShowLegend = ShowLegend;
			copy.TextScale = TextScale;
			copy.Rotation = Rotation;
			copy.BarType = BarType;
			copy.YHeight = YHeight;
			DataSourceLink.CopyTo(copy.DataSourceLink);
			CopyRotationSettingsTo(copy);
			copy.Offset(offset, ModeKind.Hidden);
			return copy;
		}

		public bool IsAttached => AssociatedObjectInstance != null;

		/// <summary>
		/// Setting this binds the object, which already recompiles, and then runs a forced refresh
		/// that recompiles again inside the recompile scope.
		/// </summary>
		public IExportContext2 AttachedObject { get => AssociatedObjectInstance; set { this.BindAssociatedObject(value); this.RefreshSeries(true); } }

		public DataSourceLink DataSourceLink => this.dataSourceLink;

		/// <summary>
		/// The single fallback point that UpdateGraphics adds when there is no run space and no
		/// data.
		/// </summary>
		internal static IEnumerable<DataPoint> SampleDataPoints()
		{
			yield return new DataPoint { Argument = "Data", Series = "Series 1", Value = 1d };
		}

		public bool InForceRecompileExpressions => recompileCounter.IsActive;

		/// <summary>
		/// Goes through Context, while the setting setters go through drawingContext. The caller
		/// chooses whether a recalculation is forced.
		/// </summary>
		public void NotifyDataSourceUpdated(bool forceRecalc = true)
		{
			this.Context.NotifyChanged((IDisplayContainer)this, ChangeTracker.ChangeKind.Modified, forceRecalc);
		}

		public string FixedArgumentValue => null;

		/// <summary>True if the display item supports series.</summary>
		public bool SupportsSeries => true;

		/// <summary>True if the display item supports colors.</summary>
		public bool SupportsColor => true;

		/// <summary>
		/// A Partial refresh forces a recompile inside the recompile scope; any other reason
		/// recompiles without it.
		/// </summary>
		public void Refresh(RefreshReason reason)
		{
			this.RefreshSeries(reason == RefreshReason.Partial);
		}

		private void NotifyModified()
		{
			drawingContext.NotifyChanged((IDisplayContainer)this, ChangeTracker.ChangeKind.Modified, true);
		}

		/// <summary>
		/// Wraps each non-null expression of the data source in a reference-update listener whose
		/// callback is OnReferenceChanged, then runs the action on it. Every UpdateForParent method
		/// below forwards its notification this way.
		/// </summary>
		private void ForEachListener(Action<IParentChangeListener> action)
		{
			foreach (IExpressionNode node in this.DataSourceLink.GetExpressions())
			{
				if (node != null)
					action(ReferenceUpdateFactory.Create(node, OnReferenceChanged, null));
			}
		}

		private void OnReferenceChanged(ChangeScope scope)
		{
			// Only a zero scope or Scope2 forces a series refresh; other scopes are ignored.
			if (scope == 0 || scope == ChangeScope.Scope2)
				this.RefreshSeries(true);
		}

		public void UpdateForParentObjectPropertyChange(PropertyDefinition propertyDefinition, ChangeScope propertyContext)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectPropertyChange(propertyDefinition, propertyContext));
		}

		public void UpdateForParentObjectStateChange(StateVariableDefinition stateDefinition, ChangeScope refreshReason)
		{
			// The data source link hears about state changes before the expression listeners do.
			this.DataSourceLink.OnStateChanged(stateDefinition, refreshReason);
			this.ForEachListener(listener => listener.UpdateForParentObjectStateChange(stateDefinition, refreshReason));
		}

		public void UpdateForParentObjectEventChange(Recording.EventDefinition eventDefinition, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectEventChange(eventDefinition, refreshReason));
		}

		public void UpdateForParentObjectMemberElementChange(LogExpressions.ModelElement member, ChangeScope refreshReason)
		{
			// A Scope2 change to the associated object itself forces a refresh before the change
			// is passed on to the expressions.
			if ((object)member == AssociatedObjectInstance && refreshReason == ChangeScope.Scope2)
				this.RefreshSeries(true);
			this.ForEachListener(listener => listener.UpdateForParentObjectMemberElementChange(member, refreshReason));
		}

		public void UpdateForParentObjectListChange(ObjectList listDefinition, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectListChange(listDefinition, refreshReason));
		}

		public void UpdateForParentObjectListTupleChange(ObjectList listDef, TableRow type, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectListTupleChange(listDef, type, refreshReason));
		}

		public void UpdateForParentObjectTableChange(BoundTable tableDefinition, ChangeScope refreshReason)
		{
			// The data source link hears about table changes before the expression listeners do,
			// the same order as for state changes.
			this.DataSourceLink.OnTableChanged(tableDefinition, refreshReason);
			this.ForEachListener(listener => listener.UpdateForParentObjectTableChange(tableDefinition, refreshReason));
		}

		public void UpdateForParentObjectTableColumnChange(BoundTable tableDef, PropertyDefinition colDef, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectTableColumnChange(tableDef, colDef, refreshReason));
		}

		public void UpdateForParentObjectTableKeyChange(BoundTable tDef, TableRow type, PropertyInstance kDef, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectTableKeyChange(tDef, type, kDef, refreshReason));
		}

		public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition scheduleDefinition, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectWorkScheduleChange(scheduleDefinition, refreshReason));
		}

		public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPatternDefinition, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectDayPatternChange(dayPatternDefinition, refreshReason));
		}

		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix changeoverMatrixDefinition, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectChangeoverMatrixChange(changeoverMatrixDefinition, refreshReason));
		}

		public void UpdateForParentObjectLookupTableChange(LookupTable lookupTableDefinition, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectLookupTableChange(lookupTableDefinition, refreshReason));
		}

		public void UpdateForParentObjectRateTableChange(RateTable rateTableDefinition, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectRateTableChange(rateTableDefinition, refreshReason));
		}

		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel neuralNetworkModelDefinition, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectNeuralNetworkModelChange(neuralNetworkModelDefinition, refreshReason));
		}

		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition map, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectTokenDefinitionChange(map, refreshReason));
		}

		public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition libraryDefinition, ChangeScope refreshreason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectLibraryDefinitionChange(libraryDefinition, refreshreason));
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferNodeTypeDef, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectTransferPointChange(transferNodeTypeDef, refreshReason));
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction functionElement, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectExpressionFunctionChange(functionElement, refreshReason));
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter functionElement, ChangeScope refreshReason)
		{
			this.ForEachListener(listener => listener.UpdateForParentObjectInputParameterChange(functionElement, refreshReason));
		}

		public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
		{
			this.ForEachListener(listener => listener.UpdateForParentElementFunctionHasDuplicateName(functionName));
		}

		/// <summary>
		/// Reference collection also runs through the expression listeners, so only objects those
		/// expressions report are collected.
		/// </summary>
		public void CollectReferencedObjects(IReferenceCollector referencedObjects)
		{
			this.ForEachListener(listener => listener.CollectReferencedObjects(referencedObjects));
		}
	}
}
