/*
 * Holds the run-time state of one OutputStatistic element. Initialize reads the unit type and
 * three reporting labels from the instance's properties. GetReportedStatistics then reports the
 * expression's current value under those labels as a final value. Because the Value function also
 * calls EvaluateExpression, reports and expression lookups give the same result at a given moment.
 * The labels and UnitType are set only when Initialize runs with inputsChanged true, so that call
 * must come before reporting. The run space also keeps a lazily created list of observers, which
 * Clear drops.
 */
namespace App.Inventory
{
	using System;
	using System.Collections.Generic;
	using App.Experiments;
	using Descriptors;
	using Localization;
	using LogExpressions;
	using Schedules;
	using Dorvetec.DorvetecEnums;
	using Steps2;
	using Storage;
	internal class OutputStatisticRunSpace : ElementRunSpace, IResultsDescriptor
	{
		private readonly OutputStatisticInstance _instance;
		/// <summary>
		/// Null until the first AddObserver, and null again after Clear.
		/// </summary>
		private List<TimeSinceLastRecord> _observers;

		public OutputStatisticRunSpace(ObjectRunSpace parent, ModelRun run, ModelElement element) : base(parent, run, element)
		{
			_instance = ElementDefinition as OutputStatisticInstance;
		}

		public double EvaluateExpression()
		{
			// Evaluated in the context of this run space and its parent, and recomputed on every
			// call rather than cached.
			return (double)_instance.ValueExpression().Evaluate(this, ParentRunSpace);
		}

		internal void AddObserver(TimeSinceLastRecord observer)
		{
			if (_observers == null)
			{
				_observers = new List<TimeSinceLastRecord>();
			}
			_observers.Add(observer);
		}

		internal void RemoveObserver(TimeSinceLastRecord observer)
		{
			// Removing before any add, or after Clear, does nothing. List.Remove takes out only
			// the first match, so an observer added twice is still listed once after one removal.
			if (_observers != null)
			{
				_observers.Remove(observer);
			}
		}

		public override Dorvetec.DorvetecEnums.UnitType DynamicUnits
		{
			get
			{
				return UnitType;
			}
		}

		public override void GetReportedStatistics(IStatisticsArchive archive)
		{
			// Nothing is archived when ShouldReportStatistics is false. Otherwise the value is
			// evaluated at report time and tagged with the labels and unit type set in Initialize.
			if (ShouldReportStatistics())
			{
				archive.ReportStatistic(ResultsDataItem, SummaryStatisticNames.FinalValue, ResultsCategory, (IStatisticsSourceProvider)this, EvaluateExpression(), ResultsDataSource, StatisticsMode.Mode1, UnitType);
			}
		}

		public override void Initialize(bool inputsChanged, bool structureChanged)
		{
			base.Initialize(inputsChanged, structureChanged);
			// A call with inputsChanged false keeps the labels and unit type from the previous
			// initialization.
			if (inputsChanged)
			{
				UnitType = (Dorvetec.DorvetecEnums.UnitType)_instance.UnitTypeProperty().GetEnumValue(this, ParentRunSpace);
				// Trimming strips leading and trailing double quotes, spaces and tabs, so text
				// typed as "Line A" with quotes becomes Line A; inner quotes remain. If nothing is
				// left, the element's own Name is used.
				ResultsDataSource = _instance.DataSourceProperty().GetExpressionText(this, ParentRunSpace).Trim(new char[] { '"', ' ', '\t' });
				if (string.IsNullOrEmpty(ResultsDataSource))
				{
					ResultsDataSource = Name;
				}
				ResultsCategory = _instance.CategoryProperty().GetExpressionText(this, ParentRunSpace).Trim(new char[] { '"', ' ', '\t' });
				if (string.IsNullOrEmpty(ResultsCategory))
				{
					ResultsCategory = FlowStatisticNames.UserSpecified;
				}
				ResultsDataItem = _instance.DataItemProperty().GetExpressionText(this, ParentRunSpace).Trim(new char[] { '"', ' ', '\t' });
				// Records whether the data item was left blank before it is replaced by the
				// default output-value name, so callers can tell a defaulted label from one the
				// user supplied.
				IsDefaultedResultsDataItem = string.IsNullOrEmpty(ResultsDataItem);
				if (IsDefaultedResultsDataItem)
				{
					ResultsDataItem = ElementStatisticNames.OutputValue;
				}
				// The source info is derived from the resolved data source, so a blank data source
				// yields info for the element's Name.
				StatisticsSourceInfo sourceInfo = GetStatisticsDataSourceInfo(ResultsDataSource);
				ResultsObjectType = sourceInfo.SourceCategory;
				ResultsObjectName = sourceInfo.SourceDescription;
				ResultsFullDataSource = sourceInfo.SourceName;
			}
		}

		public override void Clear(DisplayMode mode)
		{
			// Discards the observer list before the base clear; the next AddObserver starts a
			// fresh list.
			_observers = null;
			base.Clear(mode);
		}

		private Dorvetec.DorvetecEnums.UnitType _unitType;
		public Dorvetec.DorvetecEnums.UnitType UnitType
		{
			get
			{
				return _unitType;
			}
			private set
			{
				_unitType = value;
			}
		}
	
		private string _resultsObjectType;
		public string ResultsObjectType
		{
			get
			{
				return _resultsObjectType;
			}
			private set
			{
				_resultsObjectType = value;
			}
		}
	
		private string _resultsObjectName;
		public string ResultsObjectName
		{
			get
			{
				return _resultsObjectName;
			}
			private set
			{
				_resultsObjectName = value;
			}
		}
	
		private string _resultsDataSource;
		public string ResultsDataSource
		{
			get
			{
				return _resultsDataSource;
			}
			private set
			{
				_resultsDataSource = value;
			}
		}
	
		private string _resultsFullDataSource;
		public string ResultsFullDataSource
		{
			get
			{
				return _resultsFullDataSource;
			}
			private set
			{
				_resultsFullDataSource = value;
			}
		}
	
		private string _resultsCategory;
		public string ResultsCategory
		{
			get
			{
				return _resultsCategory;
			}
			private set
			{
				_resultsCategory = value;
			}
		}
	
		private string _resultsDataItem;
		public string ResultsDataItem
		{
			get
			{
				return _resultsDataItem;
			}
			private set
			{
				_resultsDataItem = value;
			}
		}
	
		public string LoggingDisplayCategory
		{
			get
			{
				return String.Empty;
			}
		}
	
		private bool _isDefaultedResultsDataItem;
		public bool IsDefaultedResultsDataItem
		{
			get
			{
				return _isDefaultedResultsDataItem;
			}
			private set
			{
				_isDefaultedResultsDataItem = value;
			}
		}
	}
}
