/*
 * Collects observations for one tally statistic during a model run and reports summary figures
 * from them. Initialize must run with initialIteration before anything else: it resolves units,
 * the results data source, category and data item, and the recording and stop flags, then creates
 * the ObservationTally; initialReset then sets the tally's confidence interval type.
 * RecordObservation feeds each value into the tally and into any child tallies registered through
 * AddChildStatistic, optionally forwards it to the run context, and can stop the model. The
 * read-only figures and GetReportedStatistics read from the tally, and Clear drops it until the
 * next initializing call.
 */
#pragma warning disable 1591 
namespace Storage
{
#region Element: TallyStatistic

	using global::System;
	using global::System.Collections.Generic;
	using global::Dorvetec.DorvetecEnums;
	using global::Hosting;
	using global::App.Experiments;
	using global::Steps2;
	using global::Resources2;
	using global::Descriptors;
	using global::Schedules;
	using global::Localization;
	using ElementRunSpace = global::LogExpressions.ElementRunSpace;

    internal class StatisticRunSpace : LogExpressions.ElementRunSpace, IResultsDescriptor
    {
	    /// <summary>
	    /// Marks a confidence setting that takes the interval type from the run's own confidence
	    /// level instead of from this element; Initialize checks for it only when at most one
	    /// replication is required.
	    /// </summary>
	    private const StatisticConfidenceIntervalType UseRunConfidenceLevel = StatisticConfidenceIntervalType.Default;

	    /// <summary>
	    /// Null when the element passed to the constructor is not a StatisticElement, since it is
	    /// obtained with as.
	    /// </summary>
	    private readonly StatisticElement m_elementDefinition;
	    /// <summary>
	    /// Created only in Initialize on the initial iteration and set back to null by Clear; while
	    /// it is null, RecordObservation ignores input and the figures below return 0 or NaN.
	    /// </summary>
	    private ObservationTally m_tally;
	    /// <summary>
	    /// Extra tallies that receive every observation this element records; the list is created
	    /// lazily on the first AddChildStatistic.
	    /// </summary>
	    private List<ObservationTally> m_localStatistics;
	    private bool m_isRecording;
	    private bool m_stopOnCondition;
	    /// <summary>
	    /// Kept apart from the tally: RecordObservation never writes it, only SetLastValue does,
	    /// and Initialize resets it to NaN on each initial reset.
	    /// </summary>
	    private double m_lastValue;
	    private UnitType m_unitType;
	    private string m_objectType;
	    private string m_objectName;
	    private string m_dataSource;
	    private string m_dataSourceKey;
	    private string m_category;
	    private string m_dataItem;
	    private bool m_defaultedTheDataItem;

	    public StatisticRunSpace(ObjectRunSpace parent, ModelRun run, LogExpressions.ModelElement element) : base(parent, run, element)
	    {
			    m_elementDefinition = ElementDefinition as StatisticElement;
	    }

		/// <summary>
		/// Duplicates are not checked, so a tally added twice is fed each observation twice.
		/// </summary>
		internal void AddChildStatistic(ObservationTally statistic)
	    {
			if (m_localStatistics == null)
				m_localStatistics = new List<ObservationTally>();

			m_localStatistics.Add(statistic);
	    }

	    /// <summary>
	    /// List.Remove drops only the first matching entry, so one call undoes one
	    /// AddChildStatistic for a tally added twice; with no list yet it does nothing.
	    /// </summary>
	    internal void RemoveChildStatistic(ObservationTally statistic)
	    {
		    // Remove from the local list.
		    if (null != m_localStatistics)
			    m_localStatistics.Remove(statistic);
	    }

	    public bool IsRecording
	    {
		    get { return m_isRecording; }
		    private set { m_isRecording = value; }
	    }

		/// <summary>
		/// All the work, including the stop check, is skipped while no tally exists, that is before
		/// the initial Initialize or after Clear. The value reaches the run context stamped with
		/// the model's current hours converted to a date, together with the names resolved in
		/// Initialize.
		/// </summary>
		public void RecordObservation(Definitions.TokenRunSpace2 token, double value)
	    {
			if (m_tally == null)
				return;

			// Record the data
			m_tally.AddObservation(value);

			// Now record this to any local scope statistics.
			if (m_localStatistics != null)
			{
				foreach (ObservationTally statistic in m_localStatistics)
				{
					statistic.AddObservation(value);
				}
			}

			if (IsRecording)
			{
				GetRunContext().RecordTallyObservation(token, this, GetModelContext().HoursToDateTime(GetModelContext().CurrentHours()), ResultsDataItem, ResultsObjectName, ResultsObjectType, ResultsFullDataSource, ResultsCategory, value, UnitType);
			}

			// The stop check runs after the value is stored, so the observation that triggers the
			// stop is already counted. It applies only when Initialize found a value for the
			// stopping expression, and then fires when that expression evaluates above zero, e.g.
			// 0.5 stops the model but 0 or -1 do not.
			if (m_stopOnCondition && m_elementDefinition.ReportOnEndProperty.Evaluate(this, ParentRunSpace) > 0d)
			{
				// Should we trace?
				if (TraceFlag)
				{
					string message = string.Format(ResourceStrings.TraceTallyStatisticElementStoppingConditionDetected(), HierarchicalName);
					traceMethod(null, ScopeKind.Scope0, message);
				}
				GetModelContext().Stop(null);
			}
	    }

	    /// <summary>
	    /// Returns 0 rather than NaN when there is no tally, so GetReportedStatistics then picks
	    /// the empty state.
	    /// </summary>
	    public double ObservationCount
		{
		    get
		    {
			    if (m_tally == null)
					return 0.0;

			    return m_tally.Count();
		    }
	    }

	    public double Minimum
		{
		    get
		    {
			    if (m_tally == null)
					return double.NaN;

			    return m_tally.Minimum();
		    }
	    }

	    public double Maximum
		{
		    get
		    {
			    if (m_tally == null)
					return double.NaN;

			    return m_tally.Maximum();
		    }
	    }

	    public double Average
		{
		    get
		    {
			    if (m_tally == null)
					return double.NaN;

			    return m_tally.Average();
		    }
	    }

	    public double LastObservation
		{
		    get
		    {
			    if (m_tally == null)
					return double.NaN;

			    return m_tally.LastValue();
		    }
	    }

	    public double HalfWidth
		{
		    get
		    {
			    if (m_tally == null)
					return double.NaN;

			    return m_tally.ConfidenceHalfWidth();
		    }
	    }

	    /// <summary>
	    /// With no tally, the enum's default value is returned.
	    /// </summary>
	    public StatisticConfidenceIntervalType ConfidenceIntervalType
		{
		    get
		    {
			    if (m_tally == null)
					return default(StatisticConfidenceIntervalType);

			    return m_tally.IntervalType();
		    }
	    }

	    public double LastValue
	    {
		    get 
		    {
				return m_lastValue;
		    }
	    }

	    public void SetLastValue(double value)
	    {
		    m_lastValue = value;
	    }

		public override UnitType DynamicUnits
	    {
		    get { return UnitType; }
	    }

	    /// <summary>
	    /// Nothing is reported unless ShouldReportStatistics allows it. The state is Mode1 when at
	    /// least one observation exists and Mode0 otherwise, e.g. a count of 0 sends all five
	    /// figures with Mode0. The observation count is reported with the default unit type, while
	    /// minimum, maximum, average and half width carry the element's UnitType.
	    /// </summary>
	    public override void GetReportedStatistics(IStatisticsArchive results)
	    {
		    if (ShouldReportStatistics())
		    {
				StatisticsMode state = ObservationCount > 0 ? StatisticsMode.Mode1 : StatisticsMode.Mode0;
				results.ReportStatistic(ResultsDataItem, SummaryStatisticNames.Observations, ResultsCategory, this, ObservationCount, ResultsDataSource, state, default(UnitType));
				results.ReportStatistic(ResultsDataItem, SummaryStatisticNames.Minimum, ResultsCategory, this, Minimum, ResultsDataSource, state, UnitType);
				results.ReportStatistic(ResultsDataItem, SummaryStatisticNames.Maximum, ResultsCategory, this, Maximum, ResultsDataSource, state, UnitType);
				results.ReportStatistic(ResultsDataItem, SummaryStatisticNames.Average, ResultsCategory, this, Average, ResultsDataSource, state, UnitType);
				results.ReportStatistic(ResultsDataItem, SummaryStatisticNames.HalfWidth, ResultsCategory, this, HalfWidth, ResultsDataSource, state, UnitType);
		    }
	    }

	    /// <summary>
	    /// The base class initializes first. Both flags can be true in one call. The
	    /// initial-iteration block has to come before the reset block because the reset uses the
	    /// tally that block creates, so a reset with no earlier initial iteration would dereference
	    /// a null tally.
	    /// </summary>
	    public override void Initialize(bool initialIteration, bool initialReset)
	    {
		    base.Initialize(initialIteration, initialReset);
			if (initialIteration)
			{
				// Evaluate properties.
				UnitType = (UnitType)m_elementDefinition.UnitsProperty.GetEnumValue(this, ParentRunSpace);
				// Each text has surrounding double quotes, spaces and tabs trimmed, e.g. a text of
				// "Queue1" in quotes with a trailing space becomes Queue1. An empty result falls
				// back to the element's Name.
				string rsKey = m_elementDefinition.DataSourceExpression.GetExpressionText(this, ParentRunSpace).Trim('\"',' ','\t');
				if (String.IsNullOrEmpty(rsKey))
					rsKey = Name;
				ResultsDataSource = rsKey;

				// An empty category falls back to FlowStatisticNames.UserSpecified.
				string rsCat = m_elementDefinition.CategoryExpression.GetExpressionText(this, ParentRunSpace).Trim('\"',' ','\t');
				if (String.IsNullOrEmpty(rsCat))
					rsCat = FlowStatisticNames.UserSpecified;
				ResultsCategory = rsCat;

				string rsItem = m_elementDefinition.DataItemExpression.GetExpressionText(this, ParentRunSpace).Trim('\"',' ','\t');
				// The flag records whether the data item was blank before the
				// ElementStatisticNames.TallyValue fallback is applied, so a defaulted name can be
				// told apart from one set in the model.
				IsDefaultedResultsDataItem = String.IsNullOrEmpty(rsItem);
				if (IsDefaultedResultsDataItem) 
					rsItem = ElementStatisticNames.TallyValue;
				ResultsDataItem = rsItem;

				// from the data source key, find data filters
				StatisticsSourceInfo dsInfo = GetStatisticsDataSourceInfo(ResultsDataSource);
				ResultsObjectType = dsInfo.SourceCategory;
				ResultsObjectName = dsInfo.SourceDescription;
				ResultsFullDataSource = dsInfo.SourceName;

				// IsRecording controls only whether observations are forwarded to the run context;
				// the tally and the child tallies are filled either way.
				IsRecording = m_elementDefinition.ScopeProperty.ResolveBooleanValue(this, ParentRunSpace);
				// The result is compared with exactly 1, so any other result leaves the stopping
				// check off for the whole run.
				m_stopOnCondition = m_elementDefinition.ReportOnEndProperty.HasValueFor(this, ParentRunSpace) == 1d;

				// A fresh tally is created on each initial iteration and replaces any earlier one;
				// child tallies registered through AddChildStatistic are kept.
				m_tally = new ObservationTally(this);
		    }
			if (initialReset)
			{
				// Determine confidence percent...
				StatisticConfidenceIntervalType confInterval = (StatisticConfidenceIntervalType)m_elementDefinition.ConfidenceProperty.GetEnumValue(this, ParentRunSpace);
				// Traced cases: with more than one replication required, the interval type is
				// always the enum default. With one replication and the element set to
				// UseRunConfidenceLevel, it takes the run's ConfidenceLevel(). With zero
				// replications and that setting, it takes the enum default. Any other setting is
				// kept as is when at most one replication is required. ParentRunSpace is cast to
				// ElementRunSpace to reach the run context, so a parent of another type throws
				// InvalidCastException here.
				if (((ElementRunSpace)ParentRunSpace).GetRunContext().ReplicationsRequired() <= 1)
				{
					if (confInterval == UseRunConfidenceLevel)
					{
						// Use the replication confidence interval setting
						if (((ElementRunSpace)ParentRunSpace).GetRunContext().ReplicationsRequired() == 0)
							confInterval = default(StatisticConfidenceIntervalType);
						else
							confInterval = ((ElementRunSpace)ParentRunSpace).GetRunContext().ConfidenceLevel();
					}
				}
				else
				{
					confInterval = default(StatisticConfidenceIntervalType);
				}
				m_tally.Initialize(confInterval);
				// Resets the separate last-value field to NaN, so no value from before the reset
				// is reported through LastValue.
				SetLastValue(double.NaN);
			}
	    }

		/// <summary>
		/// Drops the tally and the child list before the base clear. After this, observations are
		/// ignored until Initialize runs again with initialIteration, and child tallies must be
		/// registered again.
		/// </summary>
		public override void Clear(DisplayMode mode)
	    {
		    m_tally = null;
		    m_localStatistics = null;

		    base.Clear(mode);
	    }

		#region Statistic Specific Members

		/// <summary>
		/// Resolved once in Initialize on the initial iteration; DynamicUnits and the reported
		/// minimum, maximum, average and half width read it.
		/// </summary>
		public UnitType UnitType
		{
			get { return m_unitType; }
			private set { m_unitType = value; }
		}

		public string ResultsObjectType
		{
			get { return m_objectType; }
			private set { m_objectType = value; }
		}

		public string ResultsObjectName
		{
			get { return m_objectName; }
			private set { m_objectName = value; }
		}

		public string ResultsDataSource
		{
			get { return m_dataSource; }
			private set { m_dataSource = value; }
		}

		public string ResultsFullDataSource
		{
			get { return m_dataSourceKey; }
			private set { m_dataSourceKey = value; }
		}

		public string ResultsCategory
		{
			get { return m_category; }
			private set { m_category = value; }
		}

		public string ResultsDataItem
		{
			get { return m_dataItem; }
			private set { m_dataItem = value; }
		}

		public string LoggingDisplayCategory
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// True when the evaluated data item text was empty and the TallyValue name was used in its
		/// place.
		/// </summary>
		public bool IsDefaultedResultsDataItem
		{
			get { return m_defaultedTheDataItem;  }
			private set  {  m_defaultedTheDataItem = value;  }
		}

		#endregion
    }
#endregion
}
#pragma warning restore 1591 
