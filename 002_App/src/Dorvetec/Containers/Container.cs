/*
 * Keeps per-statistic observations and derives their summary figures, counts how often model steps
 * are hit, stores statistic records in a binary form led by a string table or as XML, and
 * discovers and caches step definitions per service container. StatisticsReturnValueSummary
 * gathers Observation values under a lock. It recomputes minimum, maximum, average, deviation and
 * half width on the first read after a change, then converts them to display units through its
 * IStatisticsSettings. StatisticsReturnValueStore holds a read-only BindingList that is filled
 * from an attached stream only when Records() is first called. StepDefinition scans derived types
 * through reflection, filters them by excluded types and attributes, and keeps the resulting list
 * and name map in container slots. SingletonStepDefinition keeps one shared instance per step type
 * per container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using ComponentExtensions;
using Descriptors;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using Support;
using DecimalConverter = Descriptors.DecimalConverter;

namespace Dorvetec.Containers
{
    /// <summary>
    /// Summary row for one statistic, identified by a StatisticIdentifier. Observations are
    /// appended with AddObservation. Each summary getter calls DoSummary first, which rebuilds the
    /// cached figures only when an observation has arrived since the last rebuild, and then
    /// converts the result from base units.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude=true)]
    internal class StatisticsReturnValueSummary : IStatisticsReturnValueSummary, IComparable<IStatisticsReturnValueSummary>, IScenarioResult, IComparable<StatisticsReturnValueSummary>
    {
        /// <summary>
        /// Holds every observation added, NaN values included; DoSummary skips NaN values when it
        /// computes figures. Guarded by _observationsLock.
        /// </summary>
        private readonly List<Observation> _observations = new List<Observation>(10);

        private readonly object _observationsLock = new object();
        /// <summary>
        /// Whether any usable observation is flagged. AddObservation updates it as values arrive,
        /// and DoSummary recomputes it from all observations.
        /// </summary>
        private bool _bInteresting = true;
        /// <summary>
        /// Starts true so that figures set directly by the single-value constructor are returned as
        /// they are until an observation arrives. AddObservation clears it to force a rebuild.
        /// </summary>
        private bool _bSummaryValid = true;

        private StatisticIdentifier _identifier;
        private double _average;
        private double _minimum;
        private double _maximum;
        private double _halfWidth;
        private double _stddev;
        private IStatisticsSettings _calculationContext;

        internal StatisticIdentifier Identifier => _identifier;

        #region IStatisticsReturnValueSummary
        [DisplayName("Scenario")]
        public string ScenarioName => _identifier.ScenarioName;

        [DisplayName("Object Type")]
        public string ObjectType => _identifier.ObjectType;

        [DisplayName("Object Name")]
        public string ObjectName => _identifier.ObjectName;

        [DisplayName("Display Name")]
        public string DisplayName => _identifier.DisplayName;

        [DisplayName("Data Source")]
        public string DataSource => _identifier.DataSource;

        [DisplayName("Time Period")]
        public string TimePeriod => _identifier.TimePeriod;

        [DisplayName("Category")]
        public string StatisticCategory => _identifier.StatisticCategory;

        /// <summary>
        /// When a unit type is set, the unit name from UnitConversions.UnitName is appended in
        /// parentheses after the statistic type; with the default unit type the bare statistic type
        /// is returned.
        /// </summary>
        [DisplayName("Statistic")]
        public string StatisticType => UnitType == default(UnitType) ? _identifier.StatisticType : $"{_identifier.StatisticType} ({UnitConversions.UnitName(UnitType, GetUnitsFor(UnitType))})";

        [DisplayName("Data Item")]
        public string DataItem => _identifier.DataItem;

        /// <summary>
        /// Each of these getters refreshes the summary first, so reading any one of them after
        /// AddObservation rebuilds all five cached figures at once.
        /// </summary>
        [DisplayName("Average")]
        public double Average { get { DoSummary(); return CorrectedForUnits(_average); } }

        [DisplayName("Minimum")]
        public double Minimum { get { DoSummary(); return CorrectedForUnits(_minimum); } }

        [DisplayName("Maximum")]
        public double Maximum { get { DoSummary(); return CorrectedForUnits(_maximum); } }

        [DisplayName("Half Width")]
        public double HalfWidth { get { DoSummary(); return CorrectedForUnits(_halfWidth); } }

        [DisplayName("Std. Dev.")]
        public double StandardDeviation { get { DoSummary(); return CorrectedForUnits(_stddev); } }

        /// <summary>
        /// Converts a base-unit figure into the units chosen in the calculation context. Nothing is
        /// converted when no unit type is set, and NaN or infinite values pass through unchanged,
        /// so the NaN markers for missing figures survive.
        /// </summary>
        private double CorrectedForUnits(double val)
        {
            return UnitType == default(UnitType) || double.IsNaN(val) || double.IsInfinity(val)
                ? val
                : UnitConversions.FromBaseUnits(UnitType, GetUnitsFor(UnitType), _calculationContext?.UnitConversions, val);
        }

        [Browsable(false)]
        public UnitType UnitType
        {
            get;
            set;
        }

        public string StatisticTypeForDisplay => StatisticType;

        /// <summary>
        /// An empty or whitespace time period is shown as Run, meaning the statistic covers the
        /// whole run.
        /// </summary>
        public string TimePeriodForDisplay => string.IsNullOrWhiteSpace(TimePeriod) ? "Run" : TimePeriod;

        /// <summary>
        /// The decimal forms read the unit-corrected double getters, so they also trigger a summary
        /// rebuild when one is due.
        /// </summary>
        public decimal AverageForDisplay => DecimalConverter.ToDecimal(Average);

        public decimal MinimumForDisplay => DecimalConverter.ToDecimal(Minimum);

        public decimal MaximumForDisplay => DecimalConverter.ToDecimal(Maximum);

        public decimal HalfWidthForDisplay => DecimalConverter.ToDecimal(HalfWidth);

        public decimal StandardDeviationForDisplay => DecimalConverter.ToDecimal(StandardDeviation);
        #endregion

        internal IStatisticsSettings CalculationContext => _calculationContext;

        public void SetStatisticCalculationContext(IStatisticsSettings context)
        {
            _calculationContext = context;
        }

        /// <summary>
        /// Without a calculation context the unit selection falls back to 0.
        /// </summary>
        private int GetUnitsFor(UnitType unitType)
        {

            return _calculationContext?.GetUnitsFor(unitType) ?? 0;
        }

        /// <summary>
        /// Defaults to the ninety-percent level when no calculation context is set.
        /// </summary>
        private StatisticConfidenceIntervalType ConfidenceLevel => _calculationContext?.ConfidenceLevel ?? StatisticConfidenceIntervalType.Ninety;


        public StatisticsReturnValueSummary(StatisticIdentifier identifier)
        {
            _identifier = identifier;
        }

        /// <summary>
        /// Builds a summary for one known value without any observations: average, minimum and
        /// maximum all equal the value, and the spread figures are NaN because a single value has
        /// no spread. Since _bSummaryValid starts true, these figures stand until the first
        /// AddObservation.
        /// </summary>
        public StatisticsReturnValueSummary(StatisticIdentifier identifier, double value, UnitType unitType, IStatisticsSettings statisticsCalculationContext)
        {
            _identifier = identifier;
            UnitType = unitType;

            _average = value;
            _minimum = value;
            _maximum = value;
            _halfWidth = double.NaN;
            _stddev = double.NaN;
            _calculationContext = statisticsCalculationContext;
        }

        /// <summary>
        /// Builds an empty summary bound to a scenario; its figures come only from observations
        /// added later.
        /// </summary>
        public StatisticsReturnValueSummary(StatisticIdentifier identifier, UnitType unitType, IStatisticsSettings statisticsCalculationContext, IScenario scenario)
        {
            _identifier = identifier;
            UnitType = unitType;
            _calculationContext = statisticsCalculationContext;
            Scenario = scenario;
        }

        public StatisticsReturnValueSummary()
        {
        }

        public override string ToString()
        {
            // Minimum, average and maximum are printed with at most four decimals, so 2.345678
            // prints as 2.3457 and 3.0 prints as 3.
            return $"{ScenarioName}, {ObjectType}, {DisplayName}, {ObjectName}, {DataSource}, {TimePeriodForDisplay}, {StatisticCategory}, {StatisticType} {DataItem}, {Minimum:0.####}/{Average:0.####}/{Maximum:0.####}";
        }

        #region IScenarioResult
        [Browsable(false)]
        public IScenario Scenario { get; private set; }
        #endregion

        /// <summary>
        /// Appends an observation under the lock and marks the summary stale. The interesting flag
        /// is kept current without a full rebuild. The first observation sets the flag from its own
        /// IsFlagged, or clears it when its value is NaN, and any later flagged non-NaN observation
        /// sets it. For example, a NaN first followed by a flagged 5 ends true, while a single
        /// unflagged 3 ends false.
        /// </summary>
        public void AddObservation(Observation observation)
        {
            lock (_observationsLock)
            {
                if (!double.IsNaN(observation.Value))
                {
                    if (_observations.Count == 0)
                    {
                        _bInteresting = observation.IsFlagged;
                    }

                    if (observation.IsFlagged)
                    {
                        _bInteresting = true;
                    }
                }
                else if (_observations.Count == 0)
                {
                    _bInteresting = false;
                }

                _observations.Add(observation);
                InvalidateSummary();
            }
        }

        /// <summary>
        /// Runs the action on each stored observation while holding the lock, so other threads
        /// cannot add observations during the walk.
        /// </summary>
        public void ForEachObservation(Action<Observation> action)
        {
            lock(_observationsLock)
            {
                _observations.ForEach(action);
            }
        }

        /// <summary>
        /// Reflects the last AddObservation or DoSummary; only DoSummary counts flags across all
        /// non-NaN observations.
        /// </summary>
        public bool IsInteresting => _bInteresting;
        private void InvalidateSummary()
        {
            _bSummaryValid = false;
        }

        /// <summary>
        /// Recomputes the cached figures from all observations when they are stale. NaN values are
        /// left out of minimum, maximum, sum and count, and the interesting flag is rebuilt from
        /// flagged non-NaN values. For example, values 2, NaN and 4 give a count of 2, a sum of 6,
        /// an average of 3, a minimum of 2 and a maximum of 4.
        /// </summary>
        private void DoSummary()
        {
            // Fast path: nothing has been added since the last rebuild.
            if (_bSummaryValid) return;

            lock (_observationsLock)
            {
                // These starting values are replaced by the first non-NaN value, or by NaN when
                // there is none.
                _minimum = double.MaxValue;
                _maximum = double.MinValue;
                double sum = 0;
                int observationCount = 0;
                _bInteresting = false;
                bool first = true;

                foreach (var observation in _observations)
                {
                    double observationValue = observation.Value;

                    if (!double.IsNaN(observationValue))
                    {
                        if (first)
                        {
                            _maximum = observationValue;
                            _minimum = observationValue;
                            first = false;
                        }
                        else
                        {
                            if (observationValue > _maximum)
                                _maximum = observationValue;
                            if (observationValue < _minimum)
                                _minimum = observationValue;
                        }

                        sum += observationValue;
                        observationCount++;

                        if (observation.IsFlagged)
                            _bInteresting = true;
                    }
                }

                // No usable values: every figure becomes NaN, which CorrectedForUnits passes
                // through unchanged.
                if (observationCount == 0)
                {
                    _average = double.NaN;
                    _minimum = double.NaN;
                    _maximum = double.NaN;
                    _halfWidth = double.NaN;
                    _stddev = double.NaN;
                }
                else if (observationCount == 1)
                {
                    // A single value is its own average, minimum and maximum; deviation and half
                    // width are undefined and stay NaN.
                    _average = sum;
                    _minimum = _average;
                    _maximum = _average;
                    _halfWidth = double.NaN;
                    _stddev = double.NaN;
                }
                else
                {
                    // With two or more values, the average is the sum divided by the non-NaN
                    // count. ConfidenceStatistics receives the observation values, that count, the
                    // average and the confidence level. Its standard deviation becomes _stddev and
                    // its standard error becomes the half width.
                    _average = sum / observationCount;
                    var confidenceInterval = ConfidenceStatistics.ComputeStatistics(_observations.Select(obs => obs.Value), observationCount, _average, ConfidenceLevel);
                    _stddev = confidenceInterval.StandardDeviation;
                    _halfWidth = confidenceInterval.StandardError;
                }


                // Set only after all the figures above have been written.
                _bSummaryValid = true;
            }
        }




        #region IComparable<StatisticsReturnValueSummary>
        /// <summary>
        /// Orders summaries by identifier alone; the computed figures play no part in the order.
        /// </summary>
        public int CompareTo(StatisticsReturnValueSummary other)
        {
            return Identifier.CompareTo(other.Identifier);
        }

        public int CompareTo(IStatisticsReturnValueSummary other)
        {
            // Casts the interface argument to the concrete type and reuses the identifier
            // comparison.
            return CompareTo(other as StatisticsReturnValueSummary);
        }
        #endregion

    }

}
namespace Descriptors
{
    /// <summary>
    /// Counts how many times each model step is hit and renders the counts as CSV text with a
    /// header row.
    /// </summary>
    internal class HitCountReport
    {
        private Dictionary<Tables.ModelStep, int> _hitCounts = new Dictionary<Tables.ModelStep, int>();
        /// <summary>
        /// TryGetValue leaves val at 0 for a step not seen before, so the first hit stores 1 and
        /// each later hit adds one.
        /// </summary>
        public void RecordHit(Tables.ModelStep step)
        {
            int val = 0;
            _hitCounts.TryGetValue(step, out val);
            val++;
            _hitCounts[step] = val;
        }

        /// <summary>
        /// Builds one row per step, ordered by parent object name, then process instance name, then
        /// step instance name. Each row reads count, object, process, step, for example
        /// 3,Obj1,Proc1,Step1 for a step hit three times.
        /// </summary>
        public string BuildReport()
        {
            List<HitEntry> stepValues = new List<HitEntry>();

            foreach (KeyValuePair<Tables.ModelStep, int> stepAndValue in _hitCounts)
            {
                stepValues.Add(new HitEntry { Step = stepAndValue.Key, Hits = stepAndValue.Value });
            }

            // Steps under the same parent are compared by container instance name, and only steps
            // in the same container fall through to their own instance names. Steps under
            // different parents are ordered by parent Name; these are culture-sensitive string
            // comparisons.
            stepValues.Sort((lhs, rhs) =>
            {
                if (lhs.Step.Container.Parent == rhs.Step.Container.Parent)
                {
                    if (lhs.Step.Container == rhs.Step.Container)
                    {
                        return lhs.Step.InstanceName.CompareTo(rhs.Step.InstanceName);
                    }

                    return lhs.Step.Container.InstanceName.CompareTo(rhs.Step.Container.InstanceName);
                }

                return lhs.Step.Container.Parent.Name.CompareTo(rhs.Step.Container.Parent.Name);
            });

            StringBuilder result = new StringBuilder();
            result.AppendLine($"HitCount,Object,Process,Step");
            foreach (HitEntry stepValue in stepValues)
            {
                result.AppendLine($"{stepValue.Hits},{stepValue.Step.Container.Parent.Name},{stepValue.Step.Container.InstanceName},{stepValue.Step.InstanceName}");
            }
            return result.ToString();
        }

        /// <summary>
        /// Pairs a step with its count so that the two can be sorted together.
        /// </summary>
        private struct HitEntry
        {
            public Tables.ModelStep Step;
            public int Hits;
        }
    }
}
namespace Descriptors
{
    /// <summary>
    /// Keeps statistic records for one settings object. Records can come from an attached stream,
    /// which stays unread until Records() is first called, or from XML. Save writes them in a
    /// binary format that starts with a shared string table.
    /// </summary>
    internal class StatisticsReturnValueStore
    {
        private readonly IStatisticsSettings _settings;
        /// <summary>
        /// Created on first use by Records(); null until then.
        /// </summary>
        private BindingList<Dorvetec.Containers.StatisticsReturnValue> _records;
        /// <summary>
        /// A stream attached but not yet read. While it is set, Save copies it out unchanged and
        /// HasContent reports content.
        /// </summary>
        private Stream _pendingStream;

        private const string StatisticsElementName = "Statistics";

        public StatisticsReturnValueStore(IStatisticsSettings parent)
        {
            _settings = parent;
        }

        /// <summary>
        /// Counts an unread attached stream as content without reading it.
        /// </summary>
        public bool HasContent() => (_records != null && _records.Count > 0) || _pendingStream != null;

        /// <summary>
        /// Creates the read-only list on the first call, then reads any attached stream into it, so
        /// callers always see loaded records. Changes to the list raise ListChanged events for
        /// bound views.
        /// </summary>
        public BindingList<Dorvetec.Containers.StatisticsReturnValue> Records()
        {
            if (_records == null)
            {
                _records = new BindingList<Dorvetec.Containers.StatisticsReturnValue>();
                _records.AllowNew = false;
                _records.AllowEdit = false;
                _records.AllowRemove = false;
                _records.RaiseListChangedEvents = true;
            }

            LoadPendingStream();

            return _records;
        }

        /// <summary>
        /// Disposes an unread stream so that it is never loaded, then empties any list already
        /// loaded.
        /// </summary>
        public void ClearAll()
        {
            DisposePendingStream();
            _records?.Clear();
        }

        /// <summary>
        /// After reading, the stream is disposed and cleared, so it is read only once.
        /// </summary>
        private void LoadPendingStream()
        {
            if (_pendingStream != null)
            {
                ReadFromStream(_pendingStream);
                DisposePendingStream();
            }
        }

        private void DisposePendingStream()
        {
            if (_pendingStream != null)
            {
                _pendingStream.Dispose();
                _pendingStream = null;
            }
        }

        /// <summary>
        /// Gives each new non-null string the next index; repeated strings and nulls leave the
        /// counter alone. For example, DataItem "A", DataSource "B" and ObjectName "A" map A to 1
        /// and B to 2, and the counter ends at 3.
        /// </summary>
        private void AddToIndex(string name, Dictionary<string, int> stringIndex, ref int indexCounter)
        {
            if (name != null && !stringIndex.ContainsKey(name))
            {
                stringIndex[name] = indexCounter;
                indexCounter++;
            }
        }

        /// <summary>
        /// Writes the string table length, each table entry, the record count and then each record
        /// encoded against the table. When an attached stream is still unread, its bytes are copied
        /// through unchanged instead.
        /// </summary>
        public void Save(Stream ay)
        {
            if (_pendingStream != null)
            {
                // CopyTo starts at the stream's current position; rewinding afterwards lets a
                // later Save or load read the stream from the start.
                _pendingStream.CopyTo(ay);
                _pendingStream.Position = 0;
                return;
            }

            Dictionary<string, int> stringIndex = new Dictionary<string, int>();
            int indexCounter = 1; // 0 will be the null we use for empty strings.
            int statisticCount = 0;
            foreach (Dorvetec.Containers.StatisticsReturnValue statistic in Records())
            {
                AddToIndex(statistic.DataItem, stringIndex, ref indexCounter);
                AddToIndex(statistic.DataSource, stringIndex, ref indexCounter);
                AddToIndex(statistic.ObjectName, stringIndex, ref indexCounter);
                AddToIndex(statistic.ObjectType, stringIndex, ref indexCounter);
                AddToIndex(statistic.ScenarioName, stringIndex, ref indexCounter);
                AddToIndex(statistic.StatisticCategory, stringIndex, ref indexCounter);
                AddToIndex(statistic.StatisticType, stringIndex, ref indexCounter);
                AddToIndex(statistic.TimePeriod, stringIndex, ref indexCounter);
                AddToIndex(StatisticIdentifier.Encode(statistic.StatisticType, statistic.TimePeriod, statistic.DisplayName), stringIndex, ref indexCounter);
                statisticCount++;
            }

            // One slot larger than the table so that index 0 stays null, and a null entry is
            // written as an empty string.
            string[] reverseIndex = new string[stringIndex.Count + 1];
            foreach (KeyValuePair<string, int> indexEntry in stringIndex)
            {
                reverseIndex[indexEntry.Value] = indexEntry.Key;
            }

            BinaryWriter writer = new BinaryWriter(ay);
            writer.Write(reverseIndex.Length);
            foreach (string value in reverseIndex)
            {
                writer.Write(value ?? string.Empty);
            }

            writer.Write(statisticCount);
            // A second pass over the same records in the same order as the counting pass, so the
            // count written above matches the records that follow.
            foreach (Dorvetec.Containers.StatisticsReturnValue statistic in Records())
            {
                statistic.WriteToByteStream(writer, stringIndex);
            }
        }

        /// <summary>
        /// Ownership of the stream passes to this store, which disposes it after reading it or on
        /// ClearAll.
        /// </summary>
        public void AttachStream(Stream value)
        {
            _pendingStream = value;
        }

        /// <summary>
        /// Reverses Save: it rebuilds the string table in both directions, then reads the stated
        /// number of records. It is called only from Records(), after the list exists.
        /// </summary>
        private void ReadFromStream(Stream value)
        {
            BinaryReader reader = new BinaryReader(value);
            int size = reader.ReadInt32();
            string[] reverseIndex = new string[size];
            Dictionary<string, int> stringIndex = new Dictionary<string, int>(size);
            for (int i = 0; i < size; i++)
            {
                reverseIndex[i] = reader.ReadString();
                // Entry 0, written as an empty string, maps the empty string to index 0.
                stringIndex[reverseIndex[i]] = i;
            }

            int valueCount = reader.ReadInt32();
            for (int i = 0; i < valueCount; i++)
            {
                _records.Add(Dorvetec.Containers.StatisticsReturnValue.CreateFromByteStream(reader, reverseIndex, stringIndex, _settings));
            }
        }

        /// <summary>
        /// Writes every record already in the list inside one Statistics element. It reads _records
        /// directly rather than through Records().
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(StatisticsElementName);
            foreach (Dorvetec.Containers.StatisticsReturnValue value in _records)
            {
                value.WriteToXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the Statistics element and hands each body element to ReadStatistic; no attribute
        /// handler is needed.
        /// </summary>
        public bool ReadXml(XmlReader reader, global::Xml.XmlReadContext context)
        {
            return global::Xml.XmlFormatter.ReadSimpleElement(reader, StatisticsElementName, (global::Xml.XmlFormatter.ReadAttributesHandler)null, new global::Xml.XmlFormatter.ReadBodyHandler(ReadStatistic));
        }

        /// <summary>
        /// Adds the parsed record through Records(), which creates the list if needed. Returns
        /// false when the element does not yield a record.
        /// </summary>
        private bool ReadStatistic(XmlReader reader)
        {
            Dorvetec.Containers.StatisticsReturnValue result = Dorvetec.Containers.StatisticsReturnValue.CreateFromXml(reader);
            if (result != null)
            {
                Records().Add(result);
                return true;
            }

            return false;
        }
    }
}
namespace Descriptors
{
    /// <summary>
    /// One recorded value: an index, the value (NaN means no usable value) and whether it is
    /// flagged. The constructor's time and interesting arguments fill ObservationIndex and
    /// IsFlagged.
    /// </summary>
    internal struct Observation
    {
        public readonly int ObservationIndex;
        public readonly double Value;
        public readonly bool IsFlagged;

        public Observation(int time, double value, bool interesting)
        {
            ObservationIndex = time;
            Value = value;
            IsFlagged = interesting;
        }
    }
}
namespace Descriptors
{
    /// <summary>
    /// Constants naming the root categories of step definitions
    /// </summary>
    internal class StepCategories
    {
        public const string CommonStepsCategory = "Common Steps";
        public const string RegularCategory = "Regular";

        public const string EntityCategory = "Entity";
        public const string TransporterCategory = "Transporter";
        public const string NodeCategory = "Node";
        public const string LinkCategory = "Link";
        public const string AgentCategory = "Agent";
        public const string UserDefinedCategory = "User Defined";
        public const string ScriptedCategory = "Scripted";
    }
}
namespace Dorvetec.Containers
{
    /// <summary>
    /// Defines Category to define display category with logic
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [System.Reflection.Obfuscation(Exclude=true)]
    internal class StepCategoryAttribute : Attribute
    {
        private string _category;
        /// <summary>
        /// The step type this step is paired with. IsPairedWith compares it with the exact runtime
        /// type of the other step.
        /// </summary>
        private Type _pairedStep;

        /// <summary>
        /// Category only: the paired step stays null, so HasPairedStep reports false for a type
        /// with this attribute.
        /// </summary>
        public StepCategoryAttribute(string category)
            : this(category, null)
        {
        }

        public StepCategoryAttribute(string category, Type pairedStep)
        {
            _category = category;
            _pairedStep = pairedStep;
        }

        public string Category => _category;

        public Type PairedStep => _pairedStep;
    }
}
namespace Dorvetec.Containers
{
    /// <summary>
    /// Marks a step type that BuildStepList leaves out. BuildStepsByName still includes such a
    /// type, so it can still be found by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [System.Reflection.Obfuscation(Exclude=true)]
    internal class StepNotUsedAttribute : Attribute
    {
        public StepNotUsedAttribute()
        {
        }
    }
}
namespace Tables
{
    /// <summary>
    /// Factory definition for a model step. It carries entry and exit connectors and builds named
    /// instances through its Parent. Its static helpers find all step types by reflection and cache
    /// them per service container.
    /// </summary>
    internal class StepDefinition : Bindings.ObjectDefinition
    {
        /// <summary>
        /// 2 for a plain step, 3 when an alternate exit is defined.
        /// </summary>
        private System.Int32 _exitCount;
        private readonly StepDefinition _parent;
        private LogExpressions.EntryPointPropertyDefinition _entryConnector;
        private ModelElements.ExcludedProperty _exitConnector;
        private ModelElements.ExcludedProperty _altExitConnector;
        public System.Int32 ExitCount() => _exitCount;
        private void SetExitCount(System.Int32 value) => _exitCount = value;
        public virtual StepDefinition Parent => _parent;
        public override System.Boolean IsJustAFactory => true;
        public LogExpressions.EntryPointPropertyDefinition EntryConnector() => _entryConnector;
        public void SetEntryConnector(LogExpressions.EntryPointPropertyDefinition value) => _entryConnector = value;
        public ModelElements.ExcludedProperty ExitConnector() => _exitConnector;
        public void SetExitConnector(ModelElements.ExcludedProperty value) => _exitConnector = value;
        public ModelElements.ExcludedProperty AltExitConnector
        {
            get => _altExitConnector;
            set => _altExitConnector = value;
        }
        /// <summary>
        /// altExit supplies the alternate exit's name, display name and description, in that order.
        /// Without it the step has the entry and exit connectors and an exit count of 2. With it
        /// the extra connector raises the count to 3.
        /// </summary>
        public StepDefinition(System.String name, Constraints.ServiceContainer type, (System.String, System.String, System.String)? altExit = null) : base(name, type)
        {
            this.SetEntryConnector(new LogExpressions.EntryPointPropertyDefinition("Entry") {DisplayName = Localization.ResourceStrings.StepEntryDisplayName(), Description = Localization.ResourceStrings.StepEntryDescription()});
            this.SetExitConnector(new ModelElements.ExcludedProperty("Exit") {DisplayName = Localization.ResourceStrings.StepExitDisplayName(), Description = Localization.ResourceStrings.StepExitDescription()});
            if (!altExit.HasValue)
            {
                this.SetExitCount(2);
                return;
            }
            this.AltExitConnector = new ModelElements.ExcludedProperty(altExit.Value.Item1) {DisplayName = altExit.Value.Item2, Description = altExit.Value.Item3};
            this.SetExitCount(3);
        }
        /// <summary>
        /// Creates an instance through CreateInstance, which defers to Parent, and attaches it to
        /// the given process element. The result must be a ModelStep, or the cast throws.
        /// </summary>
        public virtual ModelStep CreateNamedStep(System.String instanceName, global::Definitions.ProcessElement parent)
        {
            var instance = (ModelStep) CreateInstance(instanceName);
            instance.Container = parent;
            return instance;
        }
        public override System.String GetGridObjectClassName() => System.String.Format(Localization.ResourceStrings.StepDefinitionClassName(), Name);
        /// <summary>
        /// Adds each displayable property to the list, under a group found or created from the
        /// item's source key.
        /// </summary>
        public override PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList items, Bindings.ObjectDefinition model)
        {
            foreach (Properties2.PropertyDefinition property in propertyGroup.GetProperties())
            {
                if (property.CanDisplayInPropertyGrid)
                {
                    var item = property.GetGridItemProperties(propertyGroup);
                    item.SetParent(items.FindOrAdd(item.SourceKey()));
                    items.Add(item);
                }
            }
            return items;
        }
        public LogExpressions.EntryPointPropertyDefinition GetEntryConnector() => EntryConnector();
        public ModelElements.ExcludedProperty GetExitConnector() => ExitConnector();
        /// <summary>
        /// Held in static fields so that the same factory delegate is handed to GetOrCreateSlot on
        /// each lookup.
        /// </summary>
        private static readonly System.Func<Constraints.ServiceContainer, System.Collections.Generic.List<StepDefinition>> StepListFactory = serviceContainer => BuildStepList(serviceContainer);
        private static readonly System.Func<Constraints.ServiceContainer, System.Collections.Generic.Dictionary<System.String, StepDefinition>> StepsByNameFactory = serviceContainer => BuildStepsByName(serviceContainer);
        /// <summary>
        /// Reads the category from a StepCategoryAttribute declared directly on the step's runtime
        /// type and falls back to "Steps"; inherited attributes are not consulted.
        /// </summary>
        public static System.String GetCategory(StepDefinition step)
        {
            System.String categoryCode = "Steps";
            System.Object[] attribs = step.GetType().GetCustomAttributes(typeof(StepCategoryAttribute), false);
            if (attribs != null && attribs.Length >= 1 && attribs[0] is StepCategoryAttribute)
                categoryCode = ((StepCategoryAttribute)(attribs[0])).Category;
            
            return categoryCode;
        }

        /// <summary>
        /// A type marked directly with StepNotUsedAttribute is unused; every other type counts as
        /// used.
        /// </summary>
        public static System.Boolean IsStepTypeUsed(System.Type stepType)
        {
            System.Object[] attribs = stepType.GetCustomAttributes(typeof(StepNotUsedAttribute), false);
            if (attribs is {Length: not 0})
                return false;

            return true;
        }

        public static System.Boolean HasPairedStep(StepDefinition step)
        {
            System.Object[] attribs = step.GetType().GetCustomAttributes(typeof(StepCategoryAttribute), false);
            if (attribs is {Length: not 0} && ((StepCategoryAttribute)(attribs[0]) ).PairedStep != null)
                return true;

            return false;
        }

        /// <summary>
        /// Requires an exact type match: a subclass of the paired type does not count.
        /// </summary>
        public static System.Boolean IsPairedWith(StepDefinition step, StepDefinition possiblePairedStep)
        {
            System.Object[] attribs = step.GetType().GetCustomAttributes(typeof(StepCategoryAttribute), false);
            if (attribs is {Length: not 0} && ((StepCategoryAttribute)(attribs[0]) ).PairedStep == possiblePairedStep.GetType())
                return true;
            return false;
        }

        /// <summary>
        /// Sorts by name before storing in Slot3, so LoadStepList hands back a name-ordered list.
        /// </summary>
        public static void StoreStepList(Constraints.ServiceContainer type, System.Collections.Generic.List<StepDefinition> list)
        {
            SortSteps(list);
            type.SetSlot(Constraints.ServiceContainer.ServiceSlot.Slot3, list);
        }

        /// <summary>
        /// Uses string.CompareTo, which compares by the current culture.
        /// </summary>
        private static void SortSteps(System.Collections.Generic.List<StepDefinition> steps) => steps.Sort((a, b) => a.Name.CompareTo(b.Name));
        public static System.Collections.Generic.List<StepDefinition> LoadStepList(Constraints.ServiceContainer type) => type.GetOrCreateSlot<System.Collections.Generic.List<StepDefinition>>(Constraints.ServiceContainer.ServiceSlot.Slot3, StepListFactory);
        /// <summary>
        /// Requires each step type to have an instance constructor that takes only the service
        /// container; non-public constructors are accepted.
        /// </summary>
        protected static StepDefinition CreateStepOfType(System.Type type, Constraints.ServiceContainer ownerType) => (StepDefinition) System.Activator.CreateInstance(type, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Object[] {ownerType}, null);
        /// <summary>
        /// Creates each qualifying derived step type and lists its Parent rather than the instance
        /// itself, so singleton step types contribute their shared instance. The six named special
        /// types and types marked unused are skipped, and instances whose Parent is null are
        /// dropped.
        /// </summary>
        private static System.Collections.Generic.List<StepDefinition> BuildStepList(Constraints.ServiceContainer type)
        {
            System.Collections.Generic.List<StepDefinition> steps = new System.Collections.Generic.List<StepDefinition>();
            global::Xml.AssemblyTracker.ForEachDerivedType<StepDefinition>(TypeFound);
            SortSteps(steps);
            return steps;
            void TypeFound(System.Type stepType)
            {
                if (stepType != typeof(global::AddInLoading.BeginStep) && stepType != typeof(global::Steps.EndStep) && stepType != typeof(global::Resources2.StepDefinition) && stepType != typeof(global::PropertyGrid.DefaultStepDefinition) && stepType != typeof(global::PropertyGrid.BranchedStepDefinition) && stepType != typeof(global::Visuals.ScriptItem) && IsStepTypeUsed(stepType))
                {
                    StepDefinition step = CreateStepOfType(stepType, type);
                    if (step.Parent != null)
                        steps.Add(step.Parent);
                }
            }
        }

        public static System.Collections.Generic.Dictionary<System.String, StepDefinition> GetStepsByName(Constraints.ServiceContainer type) => type.GetOrCreateSlot<System.Collections.Generic.Dictionary<System.String, StepDefinition>>(Constraints.ServiceContainer.ServiceSlot.Slot4, StepsByNameFactory);
        /// <summary>
        /// Runs the same scan as BuildStepList but without the unused check, and keys each entry by
        /// step Name. Dictionary.Add throws when two step types share a Name. A step named SetRow
        /// is also registered under SetTable, so both names resolve to the same definition.
        /// </summary>
        private static System.Collections.Generic.Dictionary<System.String, StepDefinition> BuildStepsByName(Constraints.ServiceContainer type)
        {
            System.Collections.Generic.Dictionary<System.String, StepDefinition> steps = new System.Collections.Generic.Dictionary<System.String, StepDefinition>();
            global::Xml.AssemblyTracker.ForEachDerivedType<StepDefinition>(TypeFound);
            return steps;
            void TypeFound(System.Type stepType)
            {
                if (stepType != typeof(global::AddInLoading.BeginStep) && stepType != typeof(global::Steps.EndStep) && stepType != typeof(global::Resources2.StepDefinition) && stepType != typeof(global::PropertyGrid.DefaultStepDefinition) && stepType != typeof(global::PropertyGrid.BranchedStepDefinition) && stepType != typeof(global::Visuals.ScriptItem))
                {
                    StepDefinition step = CreateStepOfType(stepType, type);
                    if (step.Parent != null)
                    {
                        steps.Add(step.Name, step.Parent);
                        if (step.Name == "SetRow")
                        {
                            steps.Add("SetTable", step.Parent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a step reference in this order: a script item for the parent object, then the
        /// built-in name map, then a user-defined step with a matching GUID. The guid argument
        /// serves as the name key in the second lookup. A string that is not a valid GUID makes the
        /// Guid constructor throw; that is caught and traced, and the method returns null.
        /// </summary>
        public static StepDefinition FindStepDefinition(System.String guid, Constraints.ServiceContainer type, global::Storage.ObjectDefinition parentObjDef)
        {
            if (global::Textures.ScriptItemLookup.TryFind(guid, parentObjDef, out global::Visuals.ScriptItem result))
                return result;

            if (GetStepsByName(type).TryGetValue(guid, out StepDefinition step) && !(step is null))
                return step;

            try
            {
                if (step is null && global::Resources2.StepDefinition.LoadStepList(type) != null)
                {
                    var definition = global::Resources2.StepDefinition.LoadStepList(type).GetDefinitionFor(new System.Guid(guid));

                    if (definition is not null)
                    {
                        return new global::Resources2.StepDefinition(definition, type).Parent;
                    }
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.TraceError($"Exception attempting to find user defined step for '{(guid ?? string.Empty)}'. Message: {e.Message}, Stack trace: {e.StackTrace}");
            }

            return null;
        }

        /// <summary>
        /// Instances always come from the Parent definition.
        /// </summary>
        public override Bindings.ObjectInstance CreateInstance(System.String instanceName) => Parent.CreateInstance(instanceName);
        /// <summary>
        /// Yields the two step display categories, in this order.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<System.String> AdditionalDisplayCategoriesInOrder
        {
            get
            {
                yield return Localization.ResourceStrings.FirstStepDisplayCategory();
                yield return Localization.ResourceStrings.SecondStepDisplayCategory();
            }
        }

        /// <summary>
        /// Spreadsheet views treat step instances as ModelStep.
        /// </summary>
        protected override System.Type AdditionalPropertiesForSpreadsheetInstanceType => typeof(ModelStep);
    }
}
namespace Definitions
{
    /// <summary>
    /// Step definition for which one shared instance of each T is kept per service container; T
    /// names the deriving class itself.
    /// </summary>
    internal abstract class SingletonStepDefinition<T> : Tables.StepDefinition where T : SingletonStepDefinition<T>
    {
        protected SingletonStepDefinition(System.String name, Constraints.ServiceContainer type, (System.String, System.String, System.String)? altExit = null) : base(name, type, altExit)
        {
        }
        /// <summary>
        /// Loads the container's step list (every step type, built once and cached in Slot3) and
        /// returns the shared instance of T from it.
        /// </summary>
        public static new T LoadStepList(Constraints.ServiceContainer type)
        {
            Tables.StepDefinition.LoadStepList(type);
            return GetSharedInstance(type);
        }
        /// <summary>
        /// Looks T up in a per-container type map held in Slot14 and creates the instance on the
        /// first request. The lock on the map makes concurrent first requests get the same
        /// instance.
        /// </summary>
        private static T GetSharedInstance(Constraints.ServiceContainer type)
        {
            var map = type.GetOrCreateSlot<System.Collections.Generic.Dictionary<System.Type, Tables.StepDefinition>>(Constraints.ServiceContainer.ServiceSlot.Slot14, CacheFactory);

            lock (map)
            {
                if (!map.TryGetValue(typeof(T), out var st))
                {
                    // BuildStepList creates its own extra instance of T and then reads its Parent,
                    // which lands here, so the instance stored here is the one that gets listed.
                    st = (Tables.StepDefinition)(object)Tables.StepDefinition.CreateStepOfType(typeof(T), type);
                    map[typeof(T)] = st;
                }

                return (T)(object)st;
            }
        }
        /// <summary>
        /// Parent resolves to the cached singleton, so every instance of T reports the same parent.
        /// It does not load the step list, which lists steps through Parent.
        /// </summary>
        public override Tables.StepDefinition Parent => (Tables.StepDefinition)GetSharedInstance(Context);
        /// <summary>
        /// Creates the empty type map the first time Slot14 is requested.
        /// </summary>
        private static readonly System.Func<Constraints.ServiceContainer, System.Collections.Generic.Dictionary<System.Type, Tables.StepDefinition>> CacheFactory = serviceContainer => new System.Collections.Generic.Dictionary<System.Type, Tables.StepDefinition>();
    }
}
