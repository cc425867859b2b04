/*
 * A chart node placed in a model that plots values from its data sources over time, either as a
 * line time series or as one of the other status chart types. The outer class holds the chart
 * settings. It writes each setting to XML only when the setting is set or differs from its
 * default, and reads the settings back with adjustments for older file versions. It also passes
 * parent-object change notifications on to its data source expressions and recompiles them when
 * needed. Every public setter asks the drawing context for a redraw. The nested PlotDisplay pulls
 * data points from the DataSourceLink for a run space and converts numeric arguments to dates. It
 * merges the points into a history and pushes them to either the time series display or the status
 * chart display, destroying the other one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using DorvetecTypes;
using GalteZa;
using GalteZa.Extensions;
using EvlaRex;
using EvlaRex.StatusObjects.DataSource;
using Experimentation;
using GalteZa.Graphics;
using App.Geometry;
using App.Tools;
using Behaviors;
using Bindings;
using Buffers;
using Calendars;
using ComponentExtensions;
using Decorations;
using Definitions;
using Expressions;
using Expressions2;
using Hosting;
using Localization;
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
using LogExpressions;
using EventDefinition = Recording.EventDefinition;

namespace Nodes
{
	internal class StatusChartPlot : RotationAwareRectangle, IChartDisplayOwner, IGridObject, IAnimatedObject, AttachableObject, IParentChangeListener, INotifyPropertyChanged, IHasHeight, DataSourceOwner
	{
		internal const string DefaultElementName = "Plot";
		public const EvlaRex.StatusChartPlotType DefaultPlotType = EvlaRex.StatusChartPlotType.Line;

		public const string DefaultTitle = "Plot";
		public const string DefaultXAxisLabel = "Time";
		public const string DefaultYAxisLabel = "Value";
		public const int DefaultRange = 1;
		public const EvlaRex.Summarization DefaultSummarization = EvlaRex.Summarization.None;
		private EvlaRex.Summarization summarization;

		public const EvlaRex.Aggregation DefaultAggregation = EvlaRex.Aggregation.None;
		private EvlaRex.Aggregation aggregation;

		public const int DefaultRangeUnit = 0;
		private int rangeUnit;
		public const string DefaultLook = "Chameleon;Office";

		public const float DefaultTextScale = 0.3f;
		/// <summary>
		/// Scope counter for forced recompiles. RecompileIfNeeded(true) opens a scope on it, and
		/// InForceRecompileExpressions reads its IsActive.
		/// </summary>
		private readonly NestingCounter recompileCounter = new NestingCounter(null);
		public const double DefaultHeight = 0.0;
		private double yHeight;

		private EvlaRex.StatusChartPlotType plotType = EvlaRex.StatusChartPlotType.Line;
		private string title = "Plot";
		private string xAxisLabel = "Time";
		private string yAxisLabel = "Value";
		private int range = 1;
		private string look = "Chameleon;Office";
		private float textScale = DefaultTextScale;
		/// <summary>
		/// Object this plot is attached to. Null means the plot is free-standing (IsAttached is
		/// false), and the associated-object grid item is not added.
		/// </summary>
		private IExportContext2 associatedObjectInstance;
		/// <summary>
		/// Owns the plot's data sources and expressions. It is created once in the constructor and
		/// is used for grid properties, XML, recompiles, change forwarding and data points.
		/// </summary>
		private readonly DataSourceLink propertyManager;

		public StatusChartPlot(Vector3 y, Vector3 z, ChartContext aa) : base(y, z, aa)
		{
			this.propertyManager = new DataSourceLink(this, ResourceStrings.StatusChartPlotName());
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string GetGridObjectClassName() => ResourceStrings.StatusChartPlotName();

		public string GetGridObjectDescription() => ResourceStrings.StatusChartPlotDescription();

		public string GetGridObjectInstanceName() => ResourceStrings.StatusChartPlotName();

		/// <summary>
		/// Builds the property grid. The data source properties come first, then the plot category.
		/// Summarization and aggregation appear only when the drawing context is a
		/// NetworkModelView, and CanSummarize and CanAggregate are passed into their
		/// DelegatedProperty.
		/// </summary>
		public TreeItemList GetGridPropertyItemList(TreeItemList y, Bindings.ObjectDefinition z)
		{
			GetPropertyManager().AddGridProperties(y, z);
			TreeItem aa = y.FindOrAdd(ResourceStrings.PlotPropertiesCategory());
			// The associated object item is added but hidden. Its value is read through
			// GetAssociatedInstanceName, which needs AssociatedObjectInstance to be non-null, and
			// this branch ensures that.
			if (AssociatedObjectInstance != null)
			{
				TreeItem ab = new TreeItem(ResourceStrings.AssociatedObjectDisplayName(), aa, AssociatedObjectInstance.InstanceName, null, Dorvetec.PropertyGridFeel.none, ResourceStrings.AssociatedObjectDescription(), new DelegatedProperty<string>(this.GetAssociatedInstanceName, null, null, null, null, null, null, null, null));
				ab.SetHidden(true);
				y.Add(ab);
			}

			if (this.drawingContext is NetworkModelView)
			{
				TreeItem ai = new TreeItem(ResourceStrings.SummarizationDisplayName(), aa, this.GetSummarization(), EvlaRex.Summarization.None.ToString(), Dorvetec.PropertyGridFeel.list, ResourceStrings.SummarizationDescription(), new DelegatedProperty<EvlaRex.Summarization>(this.GetSummarizationForGrid, new Action<EvlaRex.Summarization>(this.SetSummarizationFromGrid), null, null, null, this.CanSummarize, null, null, null));
				ai.SetHidden(false);
				TreeItem ac = ai;
				y.Add(ac);
				TreeItem am = new TreeItem(ResourceStrings.AggregationDisplayName(), aa, this.GetAggregation(), EvlaRex.Aggregation.None.ToString(), Dorvetec.PropertyGridFeel.list, ResourceStrings.AggregationDescription(), new DelegatedProperty<EvlaRex.Aggregation>(this.GetAggregationForGrid, new Action<EvlaRex.Aggregation>(this.SetAggregationFromGrid), null, null, null, this.CanAggregate, null, null, null));
				am.SetHidden(false);
				ac = am;
				y.Add(ac);
			}

			return y;
		}

		public override DisplayInstance CreateDisplayInstance(IDisplayNode y, ChangeTracker z, VisualAlignment aa, Vector3 ab)
		{
			return new PlotDisplay(this, y, z, ab);
		}

		protected override string XmlElementName => "Plot";

		/// <summary>
		/// Writes only non-default values. Type is skipped for Line, TextScale is skipped for 0.3,
		/// YHeight is skipped for 0, and summarization and aggregation are skipped for None. A
		/// missing attribute therefore means the default when read back.
		/// </summary>
		protected override void WriteAttributesToXml(XmlWriter y, SymbolExportWriter z)
		{
			base.WriteAttributesToXml(y, z);
			if (this.GetPlotType() != EvlaRex.StatusChartPlotType.Line)
			{
				var x = this.GetPlotType();
				XmlFormatter.WriteEnumAttribute<EvlaRex.StatusChartPlotType>(y, "Type", x);
			}

			// Strings are written whenever they are non-empty, including when they equal the
			// defaults. XmlReader.GetAttribute returns null for an absent attribute, so an empty
			// title comes back as null rather than "Plot".
			if (!String.IsNullOrEmpty(GetTitle()))
			{
				XmlFormatter.WriteAttribute(y, "Title", GetTitle());
			}

			if (!String.IsNullOrEmpty(GetXAxisLabel()))
			{
				XmlFormatter.WriteAttribute(y, "XAxisLabel", GetXAxisLabel());
			}

			if (!String.IsNullOrEmpty(GetYAxisLabel()))
			{
				XmlFormatter.WriteAttribute(y, "YAxisLabel", GetYAxisLabel());
			}

			if (!String.IsNullOrEmpty(GetLook()))
			{
				XmlFormatter.WriteAttribute(y, "Look", GetLook());
			}

			if (GetTextScale() != DefaultTextScale)
			{
				XmlFormatter.WriteFloatAttribute(y, "TextScale", GetTextScale());
			}

			if (GetYHeight() != DefaultHeight)
			{
				XmlFormatter.WriteDoubleAttribute(y, "YHeight", GetYHeight(), DefaultHeight);
			}

			if (GetSummarization() != EvlaRex.Summarization.None)
			{
				XmlFormatter.WriteEnumAttribute<EvlaRex.Summarization>(y, "SummarizationFunction", GetSummarization());
			}

			if (this.GetAggregation() != EvlaRex.Aggregation.None)
			{
				XmlFormatter.WriteEnumAttribute<EvlaRex.Aggregation>(y, "AggregationType", GetAggregation());
			}
		}

		/// <summary>
		/// The Range child element stores the time unit by name as its Type attribute, with the
		/// integer range as its text. Data source XML from the property manager follows it.
		/// </summary>
		protected override void WriteBodyToXml(XmlWriter y, SymbolExportWriter z)
		{
			base.WriteBodyToXml(y, z);
			y.WriteStartElement("Range");
			XmlFormatter.WriteAttribute(y, "Type", ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.Time, GetRangeUnit()));
			y.WriteValue(GetRange());
			y.WriteEndElement();
			GetPropertyManager().WriteXml(y);
		}

		/// <summary>
		/// Base attributes are read first, then this plot's. Version adjustments run before the
		/// matching attribute is read, so a value present in the file always wins.
		/// </summary>
		protected override void ReadAttributesFromXml(XmlReader y, XmlReadContext z)
		{
			base.ReadAttributesFromXml(y, z);
			// Files older than version 241 default to Legacy when no Type attribute is present.
			// Newer files keep the Line default, because the writer omits Type for Line.
			if (z.GetFileVersion() < 241)
			{
				this.SetPlotType(EvlaRex.StatusChartPlotType.Legacy);
			}

			XmlFormatter.ReadBoolAttribute<EvlaRex.StatusChartPlotType>(y, "Type", SetPlotTypeFromXml);
			this.SetTitle(y.GetAttribute("Title"));
			this.SetXAxisLabel(y.GetAttribute("XAxisLabel"));
			this.SetYAxisLabel(y.GetAttribute("YAxisLabel"));
			this.SetLook(y.GetAttribute("Look"));
			if (z.GetFileVersion() < 5)
			{
				this.SetTextScale(1.0f);
			}

			// Files older than version 208 start with a text scale of 0.5 unless a TextScale
			// attribute follows.
			if (z.GetFileVersion() < 208)
			{
				this.SetTextScale(0.5f);
			}

			XmlFormatter.ReadBoolAttribute(y, "TextScale", (float value) => SetTextScaleFromXml(value));
			// YHeight is read through SetYHeightFromXml, which sets the field directly without the
			// redraw request that SetYHeight sends.
			XmlFormatter.ReadBoolAttribute(y, "YHeight", (float value) => SetYHeightFromXml(value));
			XmlFormatter.ReadBoolAttribute<EvlaRex.Summarization>(y, "SummarizationFunction", SetSummarizationFromXml);
			XmlFormatter.ReadBoolAttribute<EvlaRex.Aggregation>(y, "AggregationType", SetAggregationFromXml);
		}

		/// <summary>
		/// Returns true when one child element was consumed. The checks run in order: base class,
		/// Range, the property manager's data source elements, then PlotLines. Returning false
		/// leaves the element to the caller.
		/// </summary>
		protected override bool ReadBodyFromXml(XmlReader y, XmlReadContext z)
		{
			if (base.ReadBodyFromXml(y, z))
			{
				return true;
			}

			if (XmlFormatter.ReadSimpleElement(y, "Range", (XmlReader x) =>
			{
				// The unit is changed only when a non-empty Type is present, and the lookup goes
				// through UnitConversions for time units.
				var aa = x.GetAttribute("Type");
				if (!string.IsNullOrEmpty(aa))
				{
					this.SetRangeUnit(ComponentExtensions.UnitConversions.FindUnitId(Dorvetec.DorvetecEnums.UnitType.Time, aa, false));
				}
			}, (XmlReader x) => XmlFormatter.ReadBinaryData(y, delegate(string text)
			{
				int num = 0;
				// Non-numeric range text leaves the range unchanged. A parsed value still passes
				// through SetRange, which raises anything below 1 to 1.
				if (int.TryParse(text, out num))
				{
					this.SetRange(num);
				}
			})))
			{
				return true;
			}

			if (GetPropertyManager().ReadXml(y, z))
			{
				return true;
			}

			// Each PlotLine becomes a new data source. Its Expression becomes the value
			// expression, and a non-blank Label becomes the series expression wrapped in double
			// quotes, so Temp is stored as the expression "Temp".
			if (XmlFormatter.ReadSimpleElement(y, "PlotLines", null, (XmlReader x) => XmlFormatter.ReadSimpleElement(y, "PlotLine", delegate(XmlReader line)
			{
				var aa = line.GetAttribute("Expression");
				var ab = line.GetAttribute("Label");
				var ac = GetPropertyManager().AddDataSource();
				ac.GetValueExpression().SetExpressionText(aa);
				if (!string.IsNullOrWhiteSpace(ab))
				{
					ac.GetSeriesExpression().SetExpressionText("\"" + ab + "\"");
				}
			}, null)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// With y false, the using statement gets null, which C# allows and does not dispose. The
		/// recompile then runs outside any recompileCounter scope.
		/// </summary>
		public void RecompileIfNeeded(bool y = false)
		{
			using (y ? (IDisposable)recompileCounter.CreateScope() : null)
			{
				GetPropertyManager().RecompileExpressions();
			}
		}

		public StatusChartPlotType GetPlotType()
		{
			return this.plotType;
		}

		/// <summary>
		/// Summarization and aggregation change notifications are raised because CanSummarize and
		/// CanAggregate depend on the plot type. This lets the grid re-query whether those items
		/// are editable.
		/// </summary>
		public void SetPlotType(StatusChartPlotType y)
		{
			this.plotType = y;
			this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Redraw, true);
			this.RaisePropertyChanged(ResourceStrings.SummarizationDisplayName());
			this.RaisePropertyChanged(ResourceStrings.AggregationDisplayName());
		}

		public string GetTitle()
		{
			return this.title;
		}

		public void SetTitle(string y)
		{
			this.title = y;
			this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Redraw, true);
		}

		public string GetXAxisLabel()
		{
			return this.xAxisLabel;
		}

		public void SetXAxisLabel(string y)
		{
			this.xAxisLabel = y;
			this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Redraw, true);
		}

		public string GetYAxisLabel()
		{
			return this.yAxisLabel;
		}

		public void SetYAxisLabel(string y)
		{
			this.yAxisLabel = y;
			this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Redraw, true);
		}

		public int GetRange()
		{
			return this.range;
		}

		/// <summary>
		/// Range is kept at 1 or more, so 0 or -5 are stored as 1.
		/// </summary>
		public void SetRange(int y)
		{
			this.range = Math.Max(1, y);
			this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Redraw, true);
		}

		public EvlaRex.Summarization GetSummarization()
		{
			return this.summarization;
		}

		public void SetSummarization(EvlaRex.Summarization y)
		{
			this.summarization = y;
			this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Redraw, true);
		}

		public EvlaRex.Aggregation GetAggregation()
		{
			return this.aggregation;
		}

		public void SetAggregation(EvlaRex.Aggregation y)
		{
			this.aggregation = y;
			this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Redraw, true);
		}

		public int GetRangeUnit()
		{
			return this.rangeUnit;
		}

		public void SetRangeUnit(int y)
		{
			this.rangeUnit = y;
			this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Redraw, true);
		}

		/// <summary>
		/// Converts range plus unit id into a span. The ids map as 0 hours, 1 minutes, 2 seconds, 3
		/// days and 4 weeks, and any other id falls back to hours. For example, range 3 with unit 4
		/// gives 21 days. UpdateStatusChart uses this span to slide its time window.
		/// </summary>
		internal TimeSpan GetRangeTimeSpan()
		{
			TimeSpan y;
			switch (GetRangeUnit())
			{
				case 2:
					y = TimeSpan.FromSeconds(GetRange());
					break;

				case 1:
					y = TimeSpan.FromMinutes(GetRange());
					break;

				case 0:
					y = TimeSpan.FromHours(GetRange());
					break;

				case 3:
					y = TimeSpan.FromDays(GetRange());
					break;

				case 4:
					y = TimeSpan.FromDays(GetRange() * 7);
					break;

				default:
					y = TimeSpan.FromHours(GetRange());
					break;
			}

			return y;
		}

		public string GetLook()
		{
			return this.look;
		}

		public void SetLook(string y)
		{
			this.look = y;
			this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Redraw, true);
		}

		/// <summary>
		/// A stored zero reads back as the 0.3 default. SetTextScale ignores zero and negative
		/// values, so only the field initializer or a direct write could leave any other value.
		/// </summary>
		public float GetTextScale()
		{
			if (this.textScale != 0.0f)
			{
				return this.textScale;
			}

			return DefaultTextScale;
		}

		public void SetTextScale(float y)
		{
			if (y > 0.0f)
			{
				this.textScale = y;
				this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Redraw, true);
			}
		}

		public double GetYHeight()
		{
			return this.yHeight;
		}

		public void SetYHeight(double y)
		{
			this.yHeight = y;
			this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Redraw, true);
		}


		/// <summary>
		/// The IHasHeight height is the YHeight value, so setting it goes through SetYHeight and
		/// redraws.
		/// </summary>
		double IHasHeight.Height
		{
			get
			{
				var hx = this.GetYHeight();
				return hx;
			}
			set
			{
				var hx = value;
				this.SetYHeight(hx);
			}
		}

		/// <summary>
		/// Start time comes from the model context's run settings when the context is a
		/// ModelContext. Otherwise it comes from the run space's model context when there is a run
		/// space owner with a run space. If neither applies, it is DateTime.MinValue.
		/// </summary>
		protected DateTime GetStartTime()
		{
			var y = this.Context as ModelContext;
			if (y != null)
			{
				return y.Definition().Coordinator.GetRunSettings().StartTime;
			}

			var z = this.Context as IRunSpaceOwner;
			if (z != null && z.ObjectRunSpace != null)
			{
				return z.ObjectRunSpace.GetModelContext().StartTime();
			}

			return DateTime.MinValue;
		}

		public IExportContext2 AssociatedObjectInstance => this.associatedObjectInstance;

		/// <summary>
		/// Changing the attached object resets the property manager. The AttachedObject setter
		/// additionally forces a recompile afterwards.
		/// </summary>
		public void SetAssociatedObjectInstance(IExportContext2 y)
		{
			this.associatedObjectInstance = y;
			this.GetPropertyManager().Reset();
		}

		public DataSourceLink GetPropertyManager()
		{
			return this.propertyManager;
		}

		public bool InForceRecompileExpressions => this.recompileCounter.IsActive;

		/// <summary>
		/// Asks Context, not drawingContext, for a redraw, and passes y along as the final flag.
		/// </summary>
		public void NotifyDataSourceUpdated(bool y = true)
		{
			this.Context.NotifyChanged(this, ChangeTracker.ChangeKind.Redraw, y);
		}

		public string FixedArgumentValue => "Run.TimeNow";

		public bool SupportsSeries => true;

		/// <summary>
		/// Per-point color is supported for every plot type except Line.
		/// </summary>
		public bool SupportsColor => GetPlotType() != StatusChartPlotType.Line;

		public bool IsAnimated => true;

		/// <summary>
		/// Creates a copy of this plot through the model context, attached to z and shifted by aa.
		/// SetAssociatedObjectInstance runs before CopyTo, so the Reset it triggers happens before
		/// the data sources are copied in. The copy takes the corners, center, rotation, title,
		/// text scale, axis labels, range, unit, look and height.
		/// </summary>
		public IDisplayContainer CreateAttachedVersion(ModelContext y, IExportContext2 z, Vector3 aa)
		{
			StatusChartPlot ab = y.CreateStatusChartPlot(GetMinCorner(), GetMaxCorner(), false);
			ab.SetCenter(GetCenter());
			ab.SetAssociatedObjectInstance(z);
			ab.SetTitle(GetTitle());
			ab.SetTextScale(GetTextScale());
			ab.SetXAxisLabel(GetXAxisLabel());
			ab.SetYAxisLabel(GetYAxisLabel());
			ab.SetRange(GetRange());
			ab.SetRangeUnit(GetRangeUnit());
			ab.SetLook(GetLook());
			ab.Rotation = Rotation;
			ab.SetYHeight(GetYHeight());
			GetPropertyManager().CopyTo(ab.GetPropertyManager());
			this.CopyRotationSettingsTo(ab);
			ab.Offset(aa, ModeKind.Hidden);
			return ab;
		}

		public bool IsAttached => AssociatedObjectInstance != null;

		public IExportContext2 AttachedObject
		{
			get
			{
				return this.AssociatedObjectInstance;
			}
			set
			{
				this.SetAssociatedObjectInstance(value);
				this.RecompileIfNeeded(true);
			}
		}

		private void RaisePropertyChanged(string y)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(y));
			}
		}

		/// <summary>
		/// A partial refresh forces a recompile inside the counter scope; any other reason
		/// recompiles without it.
		/// </summary>
		public void Refresh(RefreshReason y)
		{
			this.RecompileIfNeeded(y == RefreshReason.Partial);
		}

		/// <summary>
		/// Wraps each non-null expression from the property manager with ReferenceUpdateFactory,
		/// using OnExpressionChanged as the callback, and applies the given action to that wrapper.
		/// Every UpdateForParent method below fans out through here.
		/// </summary>
		private void NotifyExpressionListeners(Action<IParentChangeListener> y)
		{
			foreach (IExpressionNode aa in this.GetPropertyManager().GetExpressions())
			{
				if (aa != null)
				{
					y(ReferenceUpdateFactory.Create(aa, new Action<ChangeScope>(this.OnExpressionChanged), null));
				}
			}
		}

		public void UpdateForParentObjectPropertyChange(PropertyDefinition y, ChangeScope z)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectPropertyChange(y, z));
		}

		/// <summary>
		/// Data sources are told about the state change before the expressions are.
		/// </summary>
		public void UpdateForParentObjectStateChange(StateVariableDefinition y, ChangeScope z)
		{
			this.GetPropertyManager().OnStateChanged(y, z);
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectStateChange(y, z));
		}

		public void UpdateForParentObjectEventChange(Recording.EventDefinition y, ChangeScope z)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectEventChange(y, z));
		}

		/// <summary>
		/// When the changed element is the attached object itself and the scope is Scope2,
		/// expressions are force-recompiled before the change is passed on.
		/// </summary>
		public void UpdateForParentObjectMemberElementChange(LogExpressions.ModelElement y, ChangeScope z)
		{
			if (y == this.AssociatedObjectInstance && z == ChangeScope.Scope2)
			{
				this.RecompileIfNeeded(true);
			}

			this.NotifyExpressionListeners(x => x.UpdateForParentObjectMemberElementChange(y, z));
		}

		public void UpdateForParentObjectListChange(ObjectList y, ChangeScope z)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectListChange(y, z));
		}

		public void UpdateForParentObjectListTupleChange(ObjectList y, TableRow z, ChangeScope aa)
		{
			this.NotifyExpressionListeners(ab => ab.UpdateForParentObjectListTupleChange(y, z, aa));
		}

		/// <summary>
		/// As with state changes, the property manager sees table changes before the expressions
		/// do.
		/// </summary>
		public void UpdateForParentObjectTableChange(BoundTable y, ChangeScope z)
		{
			this.GetPropertyManager().OnTableChanged(y, z);
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectTableChange(y, z));
		}

		public void UpdateForParentObjectTableColumnChange(BoundTable y, PropertyDefinition z, ChangeScope aa)
		{
			this.NotifyExpressionListeners(ab => ab.UpdateForParentObjectTableColumnChange(y, z, aa));
		}

		public void UpdateForParentObjectTableKeyChange(BoundTable y, TableRow z, PropertyInstance aa, ChangeScope ab)
		{
			this.NotifyExpressionListeners(ac => ac.UpdateForParentObjectTableKeyChange(y, z, aa, ab));
		}

		public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition y, ChangeScope z)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectWorkScheduleChange(y, z));
		}

		public void UpdateForParentObjectDayPatternChange(DayPattern2 y, ChangeScope z)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectDayPatternChange(y, z));
		}

		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix y, ChangeScope z)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectChangeoverMatrixChange(y, z));
		}

		public void UpdateForParentObjectLookupTableChange(LookupTable y, ChangeScope z)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectLookupTableChange(y, z));
		}

		public void UpdateForParentObjectRateTableChange(RateTable y, ChangeScope z)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectRateTableChange(y, z));
		}

		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel y, ChangeScope z)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectNeuralNetworkModelChange(y, z));
		}

		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition y, ChangeScope z)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectTokenDefinitionChange(y, z));
		}

		public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition y, ChangeScope z)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectLibraryDefinitionChange(y, z));
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNodeElement y, ChangeScope z)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectTransferPointChange(y, z));
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction y, ChangeScope z)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectExpressionFunctionChange(y, z));
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter y, ChangeScope z)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentObjectInputParameterChange(y, z));
		}

		public void UpdateForParentElementFunctionHasDuplicateName(string y)
		{
			this.NotifyExpressionListeners(x => x.UpdateForParentElementFunctionHasDuplicateName(y));
		}

		public void CollectReferencedObjects(IReferenceCollector y)
		{
			this.NotifyExpressionListeners(x => x.CollectReferencedObjects(y));
		}

		/// <summary>
		/// Only reachable through the hidden grid item, which is created only when
		/// AssociatedObjectInstance is set.
		/// </summary>
		private string GetAssociatedInstanceName()
		{
			return this.AssociatedObjectInstance.InstanceName;
		}

		private EvlaRex.Summarization GetSummarizationForGrid()
		{
			return this.GetSummarization();
		}

		private void SetSummarizationFromGrid(EvlaRex.Summarization y)
		{
			this.SetSummarization(y);
		}

		/// <summary>
		/// Summarization is editable only when some data source has a time-based argument and the
		/// plot is not a Line plot. CanAggregate uses the same test.
		/// </summary>
		private bool CanSummarize()
		{
			return this.GetPropertyManager().HasTimeBasedArgument() && GetPlotType() != EvlaRex.StatusChartPlotType.Line;
		}

		private EvlaRex.Aggregation GetAggregationForGrid()
		{
			return this.GetAggregation();
		}

		private void SetAggregationFromGrid(EvlaRex.Aggregation y)
		{
			this.SetAggregation(y);
		}

		private bool CanAggregate()
		{
			return this.GetPropertyManager().HasTimeBasedArgument() && GetPlotType() != EvlaRex.StatusChartPlotType.Line;
		}

		private void SetPlotTypeFromXml(StatusChartPlotType y)
		{
			this.SetPlotType(y);
		}

		private void SetTextScaleFromXml(float y)
		{
			this.SetTextScale(y);
		}

		private void SetYHeightFromXml(float y)
		{
			this.yHeight = y;
		}

		private void SetSummarizationFromXml(EvlaRex.Summarization y)
		{
			this.SetSummarization(y);
		}

		private void SetAggregationFromXml(EvlaRex.Aggregation y)
		{
			this.SetAggregation(y);
		}

		/// <summary>
		/// Scope1 and Scope2 changes to an expression force a recompile; other scopes are ignored.
		/// </summary>
		private void OnExpressionChanged(ChangeScope y)
		{
			if (y == ChangeScope.Scope1 || y == ChangeScope.Scope2)
			{
				this.RecompileIfNeeded(true);
			}
		}

		/// <summary>
		/// Per-node renderer for a plot. At most one of its two displays exists after an update:
		/// the time series for Line plots, the status chart for other types.
		/// </summary>
		private class PlotDisplay : DisplayInstance
		{
			private StatusChartPlot plot;
			private ITimeSeriesDisplay timeSeriesDisplay;
			private IStatusChartDisplay statusChartDisplay;
			/// <summary>
			/// Number of points the status chart currently holds. UpdateStatusChart uses it to
			/// decide between insert, append and remove, and it resets to 0 when that display is
			/// destroyed.
			/// </summary>
			private int statusChartPointCount;
			/// <summary>
			/// Maps a series name to the index used with the time series display. Indices are
			/// handed out in first-seen order from nextSeriesIndex.
			/// </summary>
			private readonly Dictionary<string, int> seriesIndices = new Dictionary<string, int>();
			private int timeSeriesPointCount;
			private readonly NetworkModelView networkView;
			/// <summary>
			/// Point history for the current run space. With a network view and a run space, the
			/// same list is stored as extra data under that run space and plot, so it survives
			/// across updates for that run.
			/// </summary>
			private List<DataPoint> dataPoints = new List<DataPoint>();
			/// <summary>
			/// Whether the previous UpdateGraphics call was Deferred. It is used to detect the
			/// first deferred update and the switch back out of deferred mode.
			/// </summary>
			private bool wasDeferredUpdate;
			private int nextSeriesIndex;

			/// <summary>
			/// The status chart display is fetched first, so the Immediate update in the
			/// constructor passes UpdateGraphics' null check.
			/// </summary>
			public PlotDisplay(StatusChartPlot y, IDisplayNode z, ChangeTracker aa, Vector3 ab)
			{
				this.plot = y;
				this.Offset = ab;
				this.statusChartDisplay = z.GetMaterialInfo();
				((IVisualTransform)this.statusChartDisplay).SetEndpoint(this.plot);
				this.networkView = aa as NetworkModelView;
				this.UpdateGraphics(UpdateReason.Immediate, z, aa, Vector3.UNIT_SCALE, null, null, null);
			}

			private Dictionary<string, int> GetSeriesIndices()
			{
				return this.seriesIndices;
			}

			private int GetNextSeriesIndex()
			{
				return this.nextSeriesIndex;
			}

			private void SetNextSeriesIndex(int y)
			{
				this.nextSeriesIndex = y;
			}

			/// <summary>
			/// Series are removed from the highest index down, then the map and next index are
			/// reset so new series start again at 0.
			/// </summary>
			private void ClearSeries()
			{
				foreach (int y in from x in this.GetSeriesIndices().Values
								  orderby x descending
								  select x)
				{
					this.timeSeriesDisplay.RemoveSeries(y);
				}

				this.GetSeriesIndices().Clear();
				this.SetNextSeriesIndex(0);
			}

			/// <summary>
			/// Scans backwards through at most z entries of aa and returns the newest and
			/// second-newest points whose Series matches y's. For example, with [A1, B1, A2, B2]
			/// and series A, it returns (A2, A1). The second item is null when only one match lies
			/// in the window.
			/// </summary>
			private static ValueTuple <DataPoint, DataPoint> FindLastTwoInSeries(DataPoint y, int z, List <DataPoint> aa)
			{
				DataPoint dataPoint = null;
				DataPoint dataPoint2 = null;
				int num = 0;
				int num2 = aa.Count - 1;
				while (num2 >= 0 && num < z)
				{
					DataPoint dataPoint3 = aa[num2];
					if (dataPoint3.Series == y.Series)
					{
						if (dataPoint == null)
						{
							dataPoint = dataPoint3;
						}
						else if (dataPoint2 == null)
						{
							dataPoint2 = dataPoint3;
							break;
						}
					}

					num2--;
					num++;
				}

				return new ValueTuple <DataPoint, DataPoint>(dataPoint, dataPoint2);
			}

			/// <summary>
			/// The model definition comes from a ModelContext, or from the run space owner's
			/// element definition. Otherwise the result is null.
			/// </summary>
			private Storage.ObjectDefinition GetParentModel(ChangeTracker y)
			{
				ModelContext vl = y as ModelContext;
				if (vl != null)
				{
					return vl.Definition();
				}

				IRunSpaceOwner ls = y as IRunSpaceOwner;
				if (ls != null)
				{
					return (Storage.ObjectDefinition)ls.ObjectRunSpace?.ElementDefinition.definition;
				}

				return null;
			}

			/// <summary>
			/// Point flow: fetch or create the history, read fresh points, normalise their
			/// arguments to dates, merge them into the history, then draw. The method returns early
			/// only when neither display exists.
			/// </summary>
			public void UpdateGraphics(UpdateReason y, IDisplayNode z, ChangeTracker aa, Vector3 ab, DisplayGroup ac, ObjectRunSpace runSpace, ContextStack ad)
			{
				if (this.timeSeriesDisplay == null && this.statusChartDisplay == null)
				{
					return;
				}

				Vector3 ae = Offset + LocationExtensions.RelativeLocation(this.plot, runSpace);
				// With an attached object, the run space is narrowed to the one that object finds
				// from the given run space.
				if (runSpace != null && this.plot.AttachedObject != null)
				{
					runSpace = ((ModelElement) this.plot.AttachedObject).FindRunSpace(runSpace) as ObjectRunSpace;
				}

				bool flag = false;
				// flag marks that a non-empty history was already stored for this run space.
				if (runSpace != null && this.networkView != null)
				{
					this.dataPoints = (List <DataPoint>) this.networkView.GetExtraData(runSpace, this.plot);
					if (this.dataPoints == null)
					{
						this.dataPoints = new List <DataPoint>();
						this.networkView.SetExtraData(runSpace, this.plot, this.dataPoints);
					}
					else if (this.dataPoints?.Count > 0)
					{
						flag = true;
					}
				}

				if (this.dataPoints == null)
				{
					this.dataPoints = new List <DataPoint>();
				}

				List <DataPoint> list = new List <DataPoint>(this.plot.GetPropertyManager().GetDataPoints(runSpace));
				// With aggregation set, numeric arguments are read as hours after the model start,
				// so 2.5 becomes start plus 2 h 30 min. String arguments raise a runtime warning
				// when a run space exists. Points converted here are DateTime by the next loop, so
				// they are not converted twice.
				if (this.plot.GetAggregation() != EvlaRex.Aggregation.None)
				{
					foreach (DataPoint dataPoint in list)
					{
						if (dataPoint.Argument is string)
						{
							if (runSpace != null)
							{
								RuntimeWarningReporter.ReportRuntimeWarning(new ReportFailedException(ResourceStrings.StringArgumentNotSupported()), ResourceStrings.StatusPlotArgumentWarning(), dataPoint.ArgumentString, runSpace);
							}
						}
						else if (dataPoint.Argument is double)
						{
							double num = (double) dataPoint.Argument;
							dataPoint.Argument = this.GetParentModel(aa).Coordinator.GetRunSettings().StartTime + TimeSpan.FromHours(num);
						}
					}
				}

				foreach (DataPoint dataPoint2 in list)
				{
					// Without an argument expression, each point is stamped with the run's current
					// time. With no run space, the plot start time is used instead.
					if (this.plot.GetPropertyManager().ArgumentExpression == null)
					{
						dataPoint2.Argument = ((runSpace != null) ? runSpace.GetModelContext().CurrentTime() : this.plot.GetStartTime());
					}
					else if (dataPoint2.Argument is string)
					{
						if (runSpace != null)
						{
							RuntimeWarningReporter.ReportRuntimeWarning(new ReportFailedException(ResourceStrings.StringArgumentNotSupported()), ResourceStrings.StatusPlotArgumentWarning(), dataPoint2.ArgumentString, runSpace);
						}
					}
					else if (dataPoint2.Argument is double)
					{
						double num2 = (double) dataPoint2.Argument;
						dataPoint2.Argument = this.GetParentModel(aa).Coordinator.GetRunSettings().StartTime + TimeSpan.FromHours(num2);
					}
				}

				// flag2 marks the first deferred update after a non-deferred one.
				bool flag2 = y == UpdateReason.Deferred && !this.wasDeferredUpdate;
				// The history is discarded on Immediate updates, on a first deferred update with
				// no stored history, and whenever an argument expression drives the x values.
				if ((y == UpdateReason.Immediate || (flag2 && !flag) || this.plot.GetPropertyManager().ArgumentExpression != null) && this.dataPoints.Count > 0)
				{
					this.dataPoints.Clear();
				}

				foreach (DataPoint dp in list)
				{
					if (!double.IsNaN(dp.Value))
					{
						ValueTuple <DataPoint, DataPoint> valueTuple = PlotDisplay.FindLastTwoInSeries(dp, 10, this.dataPoints);
						DataPoint item = valueTuple.Item1;
						DataPoint item2 = valueTuple.Item2;
						// When the two newest points in the series already share the new value,
						// the newest is moved to the new argument instead of adding a point. For
						// example, 5@t1 and 5@t2 followed by 5@t3 leaves 5@t1 and 5@t3. NaN values
						// are skipped.
						if (item != null && item2 != null && item2.Value == item.Value && dp.Value == item.Value)
						{
							item.Argument = dp.Argument;
						}
						else
						{
							this.dataPoints.Add(dp);
						}
					}
				}

				// Line plots get this update's fresh points plus flag2. Other types get the merged
				// history.
				if (this.plot.GetPlotType() == EvlaRex.StatusChartPlotType.Line)
				{
					this.UpdateTimeSeries(y, z, ab, ac, runSpace, ae, list, aa, flag2);
				}
				else
				{
					this.UpdateStatusChart(y, z, ab, ac, runSpace, ae, this.dataPoints);
				}

				// Recorded last, because UpdateTimeSeries reads the previous value of
				// wasDeferredUpdate.
				this.wasDeferredUpdate = (y == UpdateReason.Deferred);
			}

			/// <summary>
			/// Replaces any status chart with a time series display and lays it out from the plot
			/// settings. It reconciles the series, then adds points.
			/// </summary>
			private void UpdateTimeSeries(UpdateReason y, IDisplayNode z, Vector3 aa, DisplayGroup ab, ObjectRunSpace ac, Vector3 ad, List <DataPoint> ae, ChangeTracker af, bool ag)
			{
				this.DestroyStatusChartDisplay(ab);
				bool flag = false;
				// flag marks that the display is new, which later makes the whole history get
				// drawn into it.
				if (this.timeSeriesDisplay == null)
				{
					this.timeSeriesDisplay = z.GetBoundingRegion();
					((IVisualTransform)this.timeSeriesDisplay).SetEndpoint(this.plot);
					flag = true;
				}

				((IVisualTransform)this.timeSeriesDisplay).MoveTo((this.plot.GetCenter() + ad) / aa);
				// With aggregation, the axis start time is read from af, which must be both a
				// NetworkModelView and a ModelContext for these casts to succeed. Otherwise the
				// plot's own start time is used.
				if (this.plot.GetAggregation() != EvlaRex.Aggregation.None)
				{
					this.timeSeriesDisplay.SetTimeSeriesLayout(this.plot.GetWidth() / aa.x, this.plot.GetLength() / aa.z, this.plot.Rotation, this.plot.GetTitle(), this.plot.GetXAxisLabel(), this.plot.GetYAxisLabel(), this.plot.GetRange(), this.plot.GetRangeUnit(), ((ModelContext)(NetworkModelView)af).Definition().Coordinator.GetRunSettings().StartTime, this.plot.GetLook(), (double) this.plot.GetTextScale(), this.plot.GetSummarization(), this.plot.GetAggregation());
				}
				else
				{
					this.timeSeriesDisplay.SetTimeSeriesLayout(this.plot.GetWidth() / aa.x, this.plot.GetLength() / aa.z, this.plot.Rotation, this.plot.GetTitle(), this.plot.GetXAxisLabel(), this.plot.GetYAxisLabel(), this.plot.GetRange(), this.plot.GetRangeUnit(), this.plot.GetStartTime(), this.plot.GetLook(), (double) this.plot.GetTextScale(), this.plot.GetSummarization(), this.plot.GetAggregation());
				}

				bool flag2 = y == UpdateReason.Deferred && !this.wasDeferredUpdate;
				// Without a run space, or on the first deferred update, series are cleared only
				// when the set of incoming series names differs from the mapped ones. With a run
				// space and an argument expression, they are always cleared.
				if (ac == null || flag2)
				{
					if (!(from x in ae
						  select x.Series).OrderBy(x => x).Distinct().SequenceEqual(this.GetSeriesIndices().Keys.OrderBy(x => x).Distinct()))
					{
						this.ClearSeries();
					}
				}
				else if (this.plot.GetPropertyManager().ArgumentExpression != null)
				{
					this.ClearSeries();
				}

				// Leaving deferred mode clears the display's series before this update's points are
				// added.
				if (this.wasDeferredUpdate && y != UpdateReason.Deferred)
				{
					this.timeSeriesDisplay.ClearSeries();
				}

				// A new display, an argument expression or a first deferred update gets the full
				// history; otherwise only this update's points are added.
				if (flag || this.plot.GetPropertyManager().ArgumentExpression != null || ag)
				{
					this.AddSeriesPoints(ac, 0, this.dataPoints);
				}
				else
				{
					this.AddSeriesPoints(ac, 0, ae);
				}
			}

			/// <summary>
			/// Adds points from index z onward. A blank series name becomes Series1, and an unseen
			/// name gets the next free index. The x position is hours since the run start, so a
			/// point 90 minutes in is placed at 1.5. Without a run space, only the label text is
			/// set.
			/// </summary>
			private void AddSeriesPoints(ObjectRunSpace y, int z, List <DataPoint> aa)
			{
				for (int ab = z; ab < aa.Count; ab++)
				{
					DataPoint dataPoint = aa[ab];
					if (!double.IsNaN(dataPoint.Value))
					{
						string text = dataPoint.Series;
						if (string.IsNullOrWhiteSpace(text))
						{
							text = "Series1";
						}

						int x;
						if (!this.GetSeriesIndices().TryGetValue(text, out x))
						{
							x = this.GetNextSeriesIndex();
							this.GetSeriesIndices()[text] = x;
							int y2 = this.GetNextSeriesIndex();
							this.SetNextSeriesIndex(y2 + 1);
						}

						IVisualLabel ke = this.timeSeriesDisplay.GetSeries(x);
						ke.SetText(text);
						if (y != null)
						{
							ke.SetOffset((dataPoint.ArgumentDateTime - y.GetModelContext().StartTime()).TotalHours, dataPoint.Value);
							this.timeSeriesPointCount++;
						}
					}
				}
			}

			/// <summary>
			/// Replaces any time series with a status chart, computes the axis start, applies the
			/// layout, then syncs the display's points with ae by position.
			/// </summary>
			private void UpdateStatusChart(UpdateReason y, IDisplayNode z, Vector3 aa, DisplayGroup ab, ObjectRunSpace ac, Vector3 ad, List <DataPoint> ae)
			{
				this.DestroyTimeSeriesDisplay(ab);
				if (this.statusChartDisplay == null)
				{
					this.statusChartDisplay = z.GetMaterialInfo();
					((IVisualTransform)this.statusChartDisplay).SetEndpoint(this.plot);
				}

				DateTime? dateTime = new DateTime?(this.plot.GetStartTime());
				DateTime? dateTime2 = default(DateTime?);
				// dateTime2 ends up as the last point in list order whose argument is not
				// DateTime.MinValue, not the largest one.
				foreach (DataPoint dataPoint in ae)
				{
					DateTime argumentDateTime = dataPoint.ArgumentDateTime;
					if (argumentDateTime != DateTime.MinValue)
					{
						dateTime2 = new DateTime?(argumentDateTime);
					}
				}

				if (dateTime2 != null)
				{
					DateTime dateTime3 = this.plot.GetStartTime();
					DateTime dateTime4 = dateTime3 + this.plot.GetRangeTimeSpan();
					dateTime = new DateTime?(dateTime3);
					// Past the window end, the start moves forward in quarter-range steps, rounded
					// up. With a 1-hour range starting 00:00 and a point at 01:20, the overshoot
					// is 20 min and the step 15 min, giving 2 steps and a start of 00:30. The step
					// check guards the division.
					if (dateTime2.Value > dateTime4)
					{
						long num = this.plot.GetRangeTimeSpan().Ticks / 4L;
						if (num > 0L)
						{
							long num2 = (dateTime2.Value.Ticks - dateTime4.Ticks + num - 1L) / num;
							dateTime = new DateTime?(dateTime3 + TimeSpan.FromTicks(num2 * num));
						}
					}
				}

				((IVisualTransform)this.statusChartDisplay).MoveTo((this.plot.GetCenter() + ad) / aa);
				this.statusChartDisplay.SetStatusChartLayout(this.plot.GetWidth() / aa.x, this.plot.GetLength() / aa.z, this.plot.Rotation, this.plot.GetTitle(), this.plot.GetLook(), true, true, (double) this.plot.GetTextScale(), this.plot.GetYHeight() / aa.y, (EvlaRex.StatusChartType) this.plot.GetPlotType(), EvlaRex.StatusChartArgumentType.DateTime, dateTime, new int?(this.plot.GetRange()), new int?(this.plot.GetRangeUnit()), this.plot.GetXAxisLabel(), this.plot.GetYAxisLabel(), this.plot.GetSummarization(), this.plot.GetAggregation());
				// Positions the display already holds go through InsertDataPoint with their index.
				// Positions past the count go through IndexOfDataPoint and raise the count. Extra
				// points are then removed from the end until the counts match.
				for (int i = 0; i < ae.Count; i++)
				{
					if (i >= this.statusChartPointCount)
					{
						this.statusChartDisplay.IndexOfDataPoint(ae[i]);
						this.statusChartPointCount++;
					}
					else
					{
						this.statusChartDisplay.InsertDataPoint(i, ae[i]);
					}
				}

				while (this.statusChartPointCount > ae.Count)
				{
					this.statusChartDisplay.RemoveDataPoint(this.statusChartPointCount - 1);
					this.statusChartPointCount--;
				}
			}

			/// <summary>
			/// An existing time series display is removed from the group when one is given,
			/// otherwise through LinkEndpoint. The reference and point count are then cleared.
			/// </summary>
			private void DestroyTimeSeriesDisplay(DisplayGroup y)
			{
				if (this.timeSeriesDisplay != null)
				{
					if (y != null)
					{
						y.RemoveChild(this.timeSeriesDisplay);
					}
					else
					{
						((IVisualTransform)this.timeSeriesDisplay).LinkEndpoint();
					}

					this.timeSeriesDisplay = null;
					this.timeSeriesPointCount = 0;
				}
			}

			/// <summary>
			/// Same teardown as DestroyTimeSeriesDisplay, applied to the status chart and its point
			/// count.
			/// </summary>
			private void DestroyStatusChartDisplay(DisplayGroup y)
			{
				if (this.statusChartDisplay != null)
				{
					if (y != null)
					{
						y.RemoveChild(this.statusChartDisplay);
					}
					else
					{
						((IVisualTransform)this.statusChartDisplay).LinkEndpoint();
					}

					this.statusChartDisplay = null;
					this.statusChartPointCount = 0;
				}
			}

			public void DestroyGraphics(DisplayGroup y)
			{
				this.DestroyTimeSeriesDisplay(y);
				this.DestroyStatusChartDisplay(y);
			}

			/// <summary>
			/// Yields whichever of the two displays currently exist, time series first.
			/// </summary>
			public IEnumerable<IVisualTransform> TopLevelDisplays
			{
				get
				{
					if (this.timeSeriesDisplay != null)
					{
						yield return this.timeSeriesDisplay;
					}

					if (this.statusChartDisplay != null)
					{
						yield return this.statusChartDisplay;
					}

					yield break;
				}
			}

			public Vector3 Offset { get; set; }


			public IEnumerable<DisplayInstance> ChildDisplays
			{
				get
				{
					return null;
				}
			}

			public IDisplayContainer Source => this.plot;

			public IEnumerable<IMaterial> AppliedMaterials => null;
		}
	}
}
