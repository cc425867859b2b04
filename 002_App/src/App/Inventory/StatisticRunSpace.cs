/*
 * Turns a source statistic into per-period results. During setup it resolves one of three kinds of
 * source: an output statistic watched by a TimeSinceLastRecord, a state statistic watched by a
 * TimeWeightedStatistic, or a statistic that gets an ObservationTally child. It attaches the
 * matching observer and subscribes to a TimeSeriesSampler's position-advanced and sample-recorded
 * events. On each recorded sample it merges the observer's figures into an ObservationSnapshot
 * keyed by the sampler's current index, and optionally sends a record to the run context; on each
 * position advance it restarts the observer. The snapshots are read back through the Snapshot
 * accessors and archived by GetReportedStatistics, and Clear detaches what Initialize attached.
 */
namespace App.Inventory {
    internal class StatisticRunSpace : LogExpressions.ElementRunSpace {
        /// <summary>
        /// The definition, taken in the constructor with an as-cast. It is null if the definition
        /// is not a StatisticElement.
        /// </summary>
        private readonly StatisticElement element;
        /// <summary>
        /// The kind of statistic, resolved during setup. Every per-type switch in this class
        /// branches on it, and setup creates only the observer that matches it.
        /// </summary>
        private Dorvetec.DorvetecEnums.StatisticElementType elementType;
        public Dorvetec.DorvetecEnums.StatisticElementType GetElementType() {
            return elementType;
        }
        private void SetElementType(Dorvetec.DorvetecEnums.StatisticElementType value) {
            elementType = value;
        }
        /// <summary>
        /// The resolved source, seen through its results description. It is null until setup finds
        /// a source and again after Clear; while it is null, most readers below return NaN or a
        /// neutral value.
        /// </summary>
        private Steps2.IResultsDescriptor resultsSource;
        /// <summary>
        /// Per-type observers. Setup creates at most one of them, for the type in elementType, and
        /// attaches it to resultsSource so it accumulates that source's values.
        /// </summary>
        private Steps2.TimeSinceLastRecord tallyObserver;
        private Steps2.ObservationTally counterTally;
        private Steps2.TimeWeightedStatistic timeWeightedStatistic;
        /// <summary>
        /// The sampler that drives the periods. Its current index is the observation number, and
        /// its events call OnPositionAdvanced and OnSampleRecorded.
        /// </summary>
        private Steps2.TimeSeriesSampler statisticCollector;
        public Steps2.TimeSeriesSampler GetStatisticCollector() {
            return statisticCollector;
        }
        private void SetStatisticCollector(Steps2.TimeSeriesSampler value) {
            statisticCollector = value;
        }
        /// <summary>
        /// Returns the sampler's current index, or 0 when no sampler is set, either before setup or
        /// after Clear. A result of 0 also makes FormatValue return an empty label.
        /// </summary>
        public int GetObservationCount() {
            if ((this.GetStatisticCollector() == null)) {
                return 0;
            }
            return this.GetStatisticCollector().CurrentIndex();
        }
        private string valuePrefix;
        public string GetValuePrefix() {
            return valuePrefix;
        }
        private void SetValuePrefix(string value) {
            valuePrefix = value;
        }
        private string valueFormat;
        public string GetValueFormat() {
            return valueFormat;
        }
        private void SetValueFormat(string value) {
            valueFormat = value;
        }
        /// <summary>
        /// Builds a period label from the prefix and a zero-padded number. For example, the prefix
        /// "Week " and the format "D2" turn 3 into "Week 03". Zero or negative numbers give an
        /// empty string, so period 0 has no label.
        /// </summary>
        public string FormatValue(int number) {
            if ((number <= 0)) {
                return string.Empty;
            }
            return string.Format((this.GetValuePrefix() + ("{0:" + (this.GetValueFormat() + "}"))), number);
        }
        /// <summary>
        /// The label of the period in progress. It is set when a period starts and cleared once
        /// that period's sample is handled, and it is passed to the run context's records.
        /// </summary>
        private string observationLabel;
        public string GetObservationLabel() {
            return observationLabel;
        }
        private void SetObservationLabel(string value) {
            observationLabel = value;
        }
        /// <summary>
        /// Merged figures per period number, keyed by the sampler index at the time the sample was
        /// recorded. The dictionary is emptied on reset and on Clear.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, ObservationSnapshot> snapshots = new System.Collections.Generic.Dictionary<int, ObservationSnapshot>();
        /// <summary>
        /// One period's merged figures. The fields are readonly, so OnSampleRecorded builds a new
        /// value and stores it back rather than editing one in place. Sum and Mean serve Tally;
        /// Average, Minimum and Maximum serve TimeWeighted and Counter; Count serves Counter;
        /// Samples and TotalWeight are the weights for the running averages.
        /// </summary>
        private struct ObservationSnapshot {
            public readonly double Average;
            public readonly double Minimum;
            public readonly double Maximum;
            public readonly double Count;
            public readonly double Sum;
            public readonly double Mean;
            public readonly int Samples;
            public readonly double TotalWeight;
            public ObservationSnapshot(double average, double minimum, double maximum, double count, double sum, double mean, int samples, double totalWeight) {
                this.Average = average;
                this.Minimum = minimum;
                this.Maximum = maximum;
                this.Count = count;
                this.Sum = sum;
                this.Mean = mean;
                this.Samples = samples;
                this.TotalWeight = totalWeight;
            }
        }
        public StatisticRunSpace(Storage.ObjectRunSpace runSpace, App.Experiments.ModelRun modelRun, LogExpressions.ModelElement definition) : base(runSpace, modelRun, definition) {
            element = (object)this.ElementDefinition as StatisticElement;
        }
        /// <summary>
        /// Returns the start of the current observation window in model hours: the later of the
        /// sampler's accumulated time and the observer's own start from GetCollectorSpread. The
        /// result is NaN without a sampler. Math.Max returns NaN if either input is NaN, so the
        /// result is also NaN when there is no source.
        /// </summary>
        public double GetLastObservationTime() {
            if ((this.GetStatisticCollector() == null)) {
                return double.NaN;
            }
            return System.Math.Max(this.GetStatisticCollector().AccumulatedTime(), this.GetCollectorSpread());
        }
        /// <summary>
        /// Returns the sampler's current value, or NaN when no sampler is set.
        /// </summary>
        public double GetCollectorEndTime() {
            if ((this.GetStatisticCollector() == null)) {
                return double.NaN;
            }
            return this.GetStatisticCollector().CurrentValue();
        }
        /// <summary>
        /// Controls whether OnSampleRecorded also writes one record per sample to the run context.
        /// Setup resolves it from the element's defaulted-results-data-item expression.
        /// </summary>
        private bool reporting;
        public bool IsReporting() {
            return reporting;
        }
        private void SetReporting(bool value) {
            reporting = value;
        }
        /// <summary>
        /// Runs when the sampler moves to a new position. It restarts the observer for the current
        /// type so the next period accumulates on its own, then labels the new period from the
        /// updated index. The TimeWeighted branch also captures the update time and records a
        /// snapshot, so the new period starts from the present state.
        /// </summary>
        private void OnPositionAdvanced(object sender, System.EventArgs args) {
            switch (this.GetElementType()) {
                case Dorvetec.DorvetecEnums.StatisticElementType.Tally:
                    this.tallyObserver.Reset();
                    this.tallyObserver.MarkPrevious();
                    break;
                case Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted:
                    this.timeWeightedStatistic.Initialize(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.BatchMeans);
                    this.timeWeightedStatistic.CaptureUpdateTime();
                    this.timeWeightedStatistic.RecordSnapshot(Dorvetec.Engine.Statistics.RecordStateSnapshotReason.Unspecified);
                    break;
                case Dorvetec.DorvetecEnums.StatisticElementType.Counter:
                    this.counterTally.Initialize(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.BatchMeans);
                    break;
            }
            this.SetObservationLabel(this.FormatValue(this.GetObservationCount()));
        }
        /// <summary>
        /// Folds the observer's figures for the window just ended into the snapshot for the current
        /// index, creating the snapshot if it is absent. A first visit copies the observer's
        /// figures; later visits combine them with the stored ones, using the stored Samples,
        /// TotalWeight or Count as weights.
        /// </summary>
        private void OnSampleRecorded(object sender, System.EventArgs args) {
            // Defaults for an index that has no snapshot yet: NaN for the figures and zero for the
            // weights.
            bool isFirst = true;
            double average = double.NaN;
            double minimum = double.NaN;
            double maximum = double.NaN;
            double count = double.NaN;
            double sum = double.NaN;
            double mean = double.NaN;
            int samples = 0;
            double totalWeight = 0;
            ObservationSnapshot snapshot;
            if (this.snapshots.TryGetValue(this.GetObservationCount(), out snapshot)) {
                isFirst = false;
                average = snapshot.Average;
                minimum = snapshot.Minimum;
                maximum = snapshot.Maximum;
                count = snapshot.Count;
                sum = snapshot.Sum;
                mean = snapshot.Mean;
                samples = snapshot.Samples;
                totalWeight = snapshot.TotalWeight;
            }
            // The length of this sample's window in model hours. It weights the TimeWeighted
            // average and is added to TotalWeight. If the window start is NaN, this is NaN too.
            double elapsed = (this.GetModelContext().CurrentHours() - this.GetLastObservationTime());
            switch (this.GetElementType()) {
                case Dorvetec.DorvetecEnums.StatisticElementType.Tally:
                    if (isFirst) {
                        // On a first visit, the sum and the mean both start at the observer's
                        // change since its last mark.
                        sum = this.tallyObserver.ChangeSinceLast();
                        mean = this.tallyObserver.ChangeSinceLast();
                    }
                    else {
                        sum = (sum + this.tallyObserver.ChangeSinceLast());
                        // Running mean over samples. For example, a mean of 4 after 2 samples plus
                        // a new change of 7 gives (4*2+7)/3 = 5.
                        mean = (((mean * samples) 
                                    + this.tallyObserver.ChangeSinceLast()) 
                                    / (samples + 1));
                    }
                    break;
                case Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted:
                    if (isFirst) {
                        average = this.timeWeightedStatistic.TimeWeightedAverage();
                        minimum = this.timeWeightedStatistic.MinimumValue();
                        maximum = this.timeWeightedStatistic.MaximumValue();
                    }
                    else {
                        // Average weighted by window length. For example, an average of 10 over 2
                        // hours plus a new average of 16 over 1 hour gives (20+16)/3 = 12.
                        average = (((average * totalWeight) 
                                    + (this.timeWeightedStatistic.TimeWeightedAverage() * elapsed)) 
                                    / (totalWeight + elapsed));
                        // The minimum and maximum only widen, so they end up as the extremes over
                        // every window merged into this period.
                        if ((this.timeWeightedStatistic.MinimumValue() < minimum)) {
                            minimum = this.timeWeightedStatistic.MinimumValue();
                        }
                        if ((this.timeWeightedStatistic.MaximumValue() > maximum)) {
                            maximum = this.timeWeightedStatistic.MaximumValue();
                        }
                    }
                    break;
                case Dorvetec.DorvetecEnums.StatisticElementType.Counter:
                    // A stored count of zero carries no weight, so the new figures replace the
                    // stored ones outright instead of being merged.
                    if ((isFirst 
                                || (count == 0.0))) {
                        average = this.counterTally.Average();
                        minimum = this.counterTally.Minimum();
                        maximum = this.counterTally.Maximum();
                        count = this.counterTally.Count();
                    }
                    else {
                        // Samples with no new observations are skipped, which also keeps zero out
                        // of the divisor below.
                        if ((this.counterTally.Count() > 0)) {
                            // Count-weighted average. For example, an average of 5 over 4
                            // observations plus an average of 8 over 2 gives (20+16)/6 = 6.
                            average = (((average * count) 
                                        + (this.counterTally.Average() * this.counterTally.Count())) 
                                        / (count + this.counterTally.Count()));
                            if ((this.counterTally.Minimum() < minimum)) {
                                minimum = this.counterTally.Minimum();
                            }
                            if ((this.counterTally.Maximum() > maximum)) {
                                maximum = this.counterTally.Maximum();
                            }
                            count = (count + this.counterTally.Count());
                        }
                    }
                    break;
            }
            // Samples and TotalWeight grow on every call, whatever the type, and the new snapshot
            // replaces the stored one.
            samples = (samples + 1);
            totalWeight = (totalWeight + elapsed);
            snapshot = new ObservationSnapshot(average, minimum, maximum, count, sum, mean, samples, totalWeight);
            // Uses Add on a first visit and the indexer otherwise, because Add throws on a key
            // that already exists.
            if (isFirst) {
                this.snapshots.Add(this.GetObservationCount(), snapshot);
            }
            else {
                this.snapshots[this.GetObservationCount()] = snapshot;
            }
            // When reporting is on, writes a record for the window from the last observation time
            // to now. The per-type figures come straight from the observer, not from the merged
            // snapshot.
            if (this.IsReporting()) {
                System.DateTime startTime = this.GetModelContext().HoursToDateTime(this.GetLastObservationTime());
                System.DateTime endTime = this.GetModelContext().HoursToDateTime(this.GetModelContext().CurrentHours());
                switch (this.GetElementType()) {
                    case Dorvetec.DorvetecEnums.StatisticElementType.Tally:
                        this.GetRunContext().RecordPeriodicStatistic(GetObservationLabel(), startTime, endTime, resultsSource.ResultsObjectType, resultsSource.ResultsObjectName, resultsSource.ResultsFullDataSource, resultsSource.ResultsCategory, resultsSource.ResultsDataItem, tallyObserver.PreviousValue(), tallyObserver.CurrentTime(), resultsSource.UnitType);
                        break;
                    case Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted:
                        this.GetRunContext().RecordPeriodicStatisticDetail(GetObservationLabel(), startTime, endTime, resultsSource.ResultsObjectType, resultsSource.ResultsObjectName, resultsSource.ResultsFullDataSource, resultsSource.ResultsCategory, resultsSource.ResultsDataItem, timeWeightedStatistic.LastUpdateTime(), timeWeightedStatistic.CurrentTime(), timeWeightedStatistic.TimeWeightedAverage(), timeWeightedStatistic.MinimumValue(), timeWeightedStatistic.MaximumValue(), resultsSource.UnitType);
                        break;
                    case Dorvetec.DorvetecEnums.StatisticElementType.Counter:
                        this.GetRunContext().RecordPeriodicTally(GetObservationLabel(), startTime, endTime, resultsSource.ResultsObjectType, resultsSource.ResultsObjectName, resultsSource.ResultsFullDataSource, resultsSource.ResultsCategory, resultsSource.ResultsDataItem, counterTally.Count(), counterTally.Average(), counterTally.Minimum(), counterTally.Maximum(), resultsSource.UnitType);
                        break;
                }
            }
            // Clears the label once the period's sample is handled. OnPositionAdvanced or
            // Initialize sets the next one.
            this.SetObservationLabel(string.Empty);
        }
        /// <summary>
        /// These current-value readers return NaN when there is no source or the sampler is still
        /// at index 0, and also for element types they do not cover.
        /// </summary>
        public double GetMinimumValue() {
            if (((this.resultsSource == null) 
                        || (this.GetObservationCount() == 0))) {
                return double.NaN;
            }
            switch (this.GetElementType()) {
                case Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted:
                    return this.timeWeightedStatistic.TimeWeightedAverage();
                case Dorvetec.DorvetecEnums.StatisticElementType.Counter:
                    return this.counterTally.Average();
                default:
                    return double.NaN;
            }
        }
        public double GetMaximumValue() {
            if (((this.resultsSource == null) 
                        || (this.GetObservationCount() == 0))) {
                return double.NaN;
            }
            switch (this.GetElementType()) {
                case Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted:
                    return this.timeWeightedStatistic.MinimumValue();
                case Dorvetec.DorvetecEnums.StatisticElementType.Counter:
                    return this.counterTally.Minimum();
                default:
                    return double.NaN;
            }
        }
        public double GetTotalValue() {
            if (((this.resultsSource == null) 
                        || (this.GetObservationCount() == 0))) {
                return double.NaN;
            }
            switch (this.GetElementType()) {
                case Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted:
                    return this.timeWeightedStatistic.MaximumValue();
                case Dorvetec.DorvetecEnums.StatisticElementType.Counter:
                    return this.counterTally.Maximum();
                default:
                    return double.NaN;
            }
        }
        /// <summary>
        /// Gives a value only for Counter: the number of observations the tally holds.
        /// </summary>
        public double GetCountValue() {
            if (((this.resultsSource == null) 
                        || (this.GetObservationCount() == 0))) {
                return double.NaN;
            }
            switch (this.GetElementType()) {
                case Dorvetec.DorvetecEnums.StatisticElementType.Counter:
                    return this.counterTally.Count();
                default:
                    return double.NaN;
            }
        }
        /// <summary>
        /// Gives a value only for Tally: the observer's change since its last mark.
        /// </summary>
        public double GetSumValue() {
            if (((this.resultsSource == null) 
                        || (this.GetObservationCount() == 0))) {
                return double.NaN;
            }
            switch (this.GetElementType()) {
                case Dorvetec.DorvetecEnums.StatisticElementType.Tally:
                    return this.tallyObserver.ChangeSinceLast();
                default:
                    return double.NaN;
            }
        }
        /// <summary>
        /// The snapshot readers look up a stored period by number. They return NaN if the element
        /// type does not keep that figure or the period has no snapshot. Average, Minimum and
        /// Maximum are kept for TimeWeighted and Counter.
        /// </summary>
        public double SnapshotAverage(int period) {
            if (((this.GetElementType() == Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted) 
                        || (this.GetElementType() == Dorvetec.DorvetecEnums.StatisticElementType.Counter))) {
                ObservationSnapshot snapshot;
                if (this.snapshots.TryGetValue(period, out snapshot)) {
                    return snapshot.Average;
                }
            }
            return double.NaN;
        }
        public double SnapshotMinimum(int period) {
            if (((this.GetElementType() == Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted) 
                        || (this.GetElementType() == Dorvetec.DorvetecEnums.StatisticElementType.Counter))) {
                ObservationSnapshot snapshot;
                if (this.snapshots.TryGetValue(period, out snapshot)) {
                    return snapshot.Minimum;
                }
            }
            return double.NaN;
        }
        public double SnapshotMaximum(int period) {
            if (((this.GetElementType() == Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted) 
                        || (this.GetElementType() == Dorvetec.DorvetecEnums.StatisticElementType.Counter))) {
                ObservationSnapshot snapshot;
                if (this.snapshots.TryGetValue(period, out snapshot)) {
                    return snapshot.Maximum;
                }
            }
            return double.NaN;
        }
        /// <summary>
        /// Count is kept only for Counter.
        /// </summary>
        public double SnapshotCount(int period) {
            ObservationSnapshot snapshot;
            if (((this.GetElementType() == Dorvetec.DorvetecEnums.StatisticElementType.Counter) 
                        && this.snapshots.TryGetValue(period, out snapshot))) {
                return snapshot.Count;
            }
            return double.NaN;
        }
        /// <summary>
        /// Sum and Mean are kept only for Tally.
        /// </summary>
        public double SnapshotSum(int period) {
            ObservationSnapshot snapshot;
            if (((this.GetElementType() == Dorvetec.DorvetecEnums.StatisticElementType.Tally) 
                        && this.snapshots.TryGetValue(period, out snapshot))) {
                return snapshot.Sum;
            }
            return double.NaN;
        }
        public double SnapshotMean(int period) {
            ObservationSnapshot snapshot;
            if (((this.GetElementType() == Dorvetec.DorvetecEnums.StatisticElementType.Tally) 
                        && this.snapshots.TryGetValue(period, out snapshot))) {
                return snapshot.Mean;
            }
            return double.NaN;
        }
        /// <summary>
        /// Returns the per-type start reference used by GetLastObservationTime. It is NaN without a
        /// source or for a type outside the three handled.
        /// </summary>
        public double GetCollectorSpread() {
            if ((this.resultsSource == null)) {
                return double.NaN;
            }
            switch (this.GetElementType()) {
                case Dorvetec.DorvetecEnums.StatisticElementType.Tally:
                    return this.tallyObserver.RecordedValue();
                case Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted:
                    return this.timeWeightedStatistic.LastResetTime();
                case Dorvetec.DorvetecEnums.StatisticElementType.Counter:
                    return this.counterTally.StartTime();
            }
            return double.NaN;
        }
        /// <summary>
        /// The units follow the source, and are None while no source is resolved.
        /// </summary>
        public override Dorvetec.DorvetecEnums.UnitType DynamicUnits {
            get {
                if ((this.resultsSource == null)) {
                    return Dorvetec.DorvetecEnums.UnitType.None;
                }
                return this.resultsSource.UnitType;
            }
        }
        /// <summary>
        /// Writes every stored snapshot to the archive under its period label. Nothing is written
        /// without a source or when ShouldReportStatistics is false.
        /// </summary>
        public override void GetReportedStatistics(Descriptors.IStatisticsArchive archive) {
            if (((this.resultsSource != null) 
                        && this.ShouldReportStatistics())) {
                string dataItem = this.resultsSource.ResultsDataItem;
                string category = this.resultsSource.ResultsCategory;
                string dataSource = this.resultsSource.ResultsDataSource;
                Dorvetec.DorvetecEnums.UnitType unitType = this.resultsSource.UnitType;
                // The source is passed as the statistics provider for every entry. The
                // output-statistic check yields null when the source is a different kind.
                LogExpressions.ElementRunSpace source = (object)this.resultsSource as LogExpressions.ElementRunSpace;
                OutputStatisticRunSpace outputStatistic = (object)source as OutputStatisticRunSpace;
                // A defaulted output statistic reports under the output-value-change data item
                // instead of its own.
                if (((outputStatistic != null) 
                            && outputStatistic.IsDefaultedResultsDataItem)) {
                    dataItem = global::Schedules.ElementStatisticNames.OutputValueChange;
                }
                foreach (System.Collections.Generic.KeyValuePair<int, ObservationSnapshot> entry in this.snapshots) {
                    int period = entry.Key;
                    // A period of 0 or below gets an empty label from FormatValue.
                    string periodLabel = this.FormatValue(period);
                    ObservationSnapshot snapshot = entry.Value;
                    switch (this.GetElementType()) {
                        case Dorvetec.DorvetecEnums.StatisticElementType.Tally:
                            // Tally archives Sum as Total and Mean as Average.
                            archive.ReportStatistic(dataItem, global::Schedules.SummaryStatisticNames.Total, category, periodLabel, (Descriptors.IStatisticsSourceProvider)source, snapshot.Sum, dataSource, Descriptors.StatisticsMode.Mode1, unitType);
                            archive.ReportStatistic(dataItem, global::Schedules.SummaryStatisticNames.Average, category, periodLabel, (Descriptors.IStatisticsSourceProvider)source, snapshot.Mean, dataSource, Descriptors.StatisticsMode.Mode1, unitType);
                            break;
                        case Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted:
                            archive.ReportStatistic(dataItem, global::Schedules.SummaryStatisticNames.Average, category, periodLabel, (Descriptors.IStatisticsSourceProvider)source, snapshot.Average, dataSource, Descriptors.StatisticsMode.Mode1, unitType);
                            archive.ReportStatistic(dataItem, global::Schedules.SummaryStatisticNames.Minimum, category, periodLabel, (Descriptors.IStatisticsSourceProvider)source, snapshot.Minimum, dataSource, Descriptors.StatisticsMode.Mode1, unitType);
                            archive.ReportStatistic(dataItem, global::Schedules.SummaryStatisticNames.Maximum, category, periodLabel, (Descriptors.IStatisticsSourceProvider)source, snapshot.Maximum, dataSource, Descriptors.StatisticsMode.Mode1, unitType);
                            break;
                        case Dorvetec.DorvetecEnums.StatisticElementType.Counter:
                            archive.ReportStatistic(dataItem, global::Schedules.SummaryStatisticNames.Average, category, periodLabel, (Descriptors.IStatisticsSourceProvider)source, snapshot.Average, dataSource, Descriptors.StatisticsMode.Mode1, unitType);
                            archive.ReportStatistic(dataItem, global::Schedules.SummaryStatisticNames.Minimum, category, periodLabel, (Descriptors.IStatisticsSourceProvider)source, snapshot.Minimum, dataSource, Descriptors.StatisticsMode.Mode1, unitType);
                            archive.ReportStatistic(dataItem, global::Schedules.SummaryStatisticNames.Maximum, category, periodLabel, (Descriptors.IStatisticsSourceProvider)source, snapshot.Maximum, dataSource, Descriptors.StatisticsMode.Mode1, unitType);
                            // The observation count is reported with no units, because it is a
                            // count rather than a quantity in the source's units.
                            archive.ReportStatistic(dataItem, global::Schedules.SummaryStatisticNames.Observations, category, periodLabel, (Descriptors.IStatisticsSourceProvider)source, snapshot.Count, dataSource, Descriptors.StatisticsMode.Mode1, Dorvetec.DorvetecEnums.UnitType.None);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// With setup set, resolves the type, source, observer, sampler and label format; with
        /// reset set, clears the snapshots and restarts the observer. Both flags may be set in one
        /// call, and the setup part runs first so the reset part sees the new source.
        /// </summary>
        public override void Initialize(bool setup, bool reset) {
            base.Initialize(setup, reset);
            if (setup) {
                // The type is read from the element's enum expression and selects the branch in
                // every later switch.
                this.SetElementType((Dorvetec.DorvetecEnums.StatisticElementType)(object)this.element.GetStatisticTypeExpr().GetEnumValue((Calendars.ExecutionContext)this, this.ParentRunSpace));
                switch (this.GetElementType()) {
                    case Dorvetec.DorvetecEnums.StatisticElementType.Tally:
                        // Each branch evaluates the source property for its own type and attaches
                        // a new observer to it. A null result leaves resultsSource null, which
                        // skips the rest of setup and the reset block.
                        this.resultsSource = (OutputStatisticRunSpace)(object)(LogExpressions.ElementRunSpace)this.element.GetTallyResultsSource().Evaluate(this, this.ParentRunSpace);
                        if ((this.resultsSource != null)) {
                            OutputStatisticRunSpace outputStatistic = (object)this.resultsSource as OutputStatisticRunSpace;
                            this.tallyObserver = new Steps2.TimeSinceLastRecord(outputStatistic);
                            outputStatistic.AddObserver(this.tallyObserver);
                        }
                        break;
                    case Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted:
                        this.resultsSource = (StateStatisticRunSpace)(object)(LogExpressions.ElementRunSpace)this.element.GetTimePersistentResultsSource().Evaluate(this, this.ParentRunSpace);
                        if ((this.resultsSource != null)) {
                            StateStatisticRunSpace stateStatistic = (object)this.resultsSource as StateStatisticRunSpace;
                            this.timeWeightedStatistic = new Steps2.TimeWeightedStatistic(stateStatistic);
                            stateStatistic.AddObserver(this.timeWeightedStatistic);
                        }
                        break;
                    case Dorvetec.DorvetecEnums.StatisticElementType.Counter:
                        this.resultsSource = (Storage.StatisticRunSpace)(object)(LogExpressions.ElementRunSpace)this.element.GetCountResultsSource().Evaluate(this, this.ParentRunSpace);
                        if ((this.resultsSource != null)) {
                            Storage.StatisticRunSpace counterStatistic = (object)this.resultsSource as Storage.StatisticRunSpace;
                            this.counterTally = new Steps2.ObservationTally(counterStatistic);
                            counterStatistic.AddChildStatistic(this.counterTally);
                        }
                        break;
                }
                if ((this.resultsSource != null)) {
                    // The anchor is 0 when periods count from the initial simulation start;
                    // otherwise it is the evaluated anchor-time expression.
                    double anchorTime = (((Dorvetec.DorvetecEnums.AnchorDateType)(object)this.element.GetAnchorDateTypeExpr().GetEnumValue((Calendars.ExecutionContext)this, this.ParentRunSpace) 
                                == Dorvetec.DorvetecEnums.AnchorDateType.InitialSimulationStart) 
                                ? 0 : ((double)(this.element.GetAnchorTimeExpr().Evaluate(this, this.ParentRunSpace))));
                    // Each row of the repeat group becomes one HistogramBin, and the list is
                    // presized to the row count.
                    int rowCount = this.element.GetObservationCountSource().GetRowCount((Calendars.ExecutionContext)this, this.ParentRunSpace, (LogExpressions.ElementRunSpace)this);
                    System.Collections.Generic.List<Steps2.HistogramBin> bins = new System.Collections.Generic.List<Steps2.HistogramBin>(rowCount);
                    for (int row = 0; (row < rowCount); row = (row + 1)) {
                        using (AllocationModel.ResolutionScope scope = this.element.GetObservationCountSource().CreateRowScope(row, (Calendars.ExecutionContext)this, this.ParentRunSpace, (LogExpressions.ElementRunSpace)this, Descriptors.StatisticsOption.Option0)) {
                            // Negative values are clamped to 0. The count is capped at
                            // int.MaxValue before the cast, because converting a double beyond the
                            // int range gives an unspecified value in unchecked code. A value of
                            // 3.7, for example, truncates to 3.
                            double rawCount = System.Math.Max(((double)(scope.CreateHandle<ModelElements.UnitizedNumericProperty>(0).Resolve((Calendars.ExecutionContext)this, this.ParentRunSpace, row))), 0);
                            int count = (((rawCount > int.MaxValue)) ? int.MaxValue : ((int)(rawCount)));
                            // The four further columns are clamped at 0 in the same way and passed
                            // to the bin in column order.
                            double value1 = System.Math.Max(((double)(scope.CreateHandle<ModelElements.UnitizedNumericProperty>(1).Resolve((Calendars.ExecutionContext)this, this.ParentRunSpace, row))), 0);
                            double value2 = System.Math.Max(((double)(scope.CreateHandle<ModelElements.UnitizedNumericProperty>(2).Resolve((Calendars.ExecutionContext)this, this.ParentRunSpace, row))), 0);
                            double value3 = System.Math.Max(((double)(scope.CreateHandle<ModelElements.UnitizedNumericProperty>(3).Resolve((Calendars.ExecutionContext)this, this.ParentRunSpace, row))), 0);
                            double value4 = System.Math.Max(((double)(scope.CreateHandle<ModelElements.UnitizedNumericProperty>(4).Resolve((Calendars.ExecutionContext)this, this.ParentRunSpace, row))), 0);
                            bins.Add(new Steps2.HistogramBin(count, value1, value2, value3, value4));
                        }
                    }
                    bool usePeriodicSnapshots = this.element.GetUsePeriodicSnapshotsExpr().ResolveBooleanValue(this, this.ParentRunSpace);
                    // The sampler is obtained through the run context's sampler cache from the
                    // anchor, the bins and the snapshot flag.
                    this.SetStatisticCollector(this.GetRunContext().GetSamplerCache().GetOrCreate(anchorTime, bins, usePeriodicSnapshots));
                    // The handlers are attached only once the sampler is set, and Clear removes
                    // the same pair.
                    this.GetStatisticCollector().AddPositionAdvanced(new System.EventHandler(this.OnPositionAdvanced));
                    this.GetStatisticCollector().AddSampleRecorded(new System.EventHandler(this.OnSampleRecorded));
                    // If observations already exist but the site objects are not yet initialized,
                    // OnSiteInitialized finishes starting the observer later. The reset block
                    // below skips that same step in this case.
                    if (((this.GetObservationCount() > 0) 
                                && !this.GetRunContext().SiteObjectsRunSpace().IsInitialized())) {
                        this.GetRunContext().SiteObjectsRunSpace().AddInitializedHandler(new System.EventHandler(this.OnSiteInitialized));
                    }
                    // The label text is trimmed of surrounding quotes, spaces and tabs to form the
                    // prefix.
                    this.SetValuePrefix(this.element.GetLabelExpr().GetExpressionText(this, this.ParentRunSpace).Trim(new char[] {
                                    '"',
                                    ' ',
                                    '\t'}));
                    string formatPrefix = "D";
                    // The pad width is the digit count of the sampler's total, capped at 4. A
                    // total of 12 gives "D2"; a total of 25000 gives "D4".
                    int digits = this.GetStatisticCollector().TotalCount();
                    digits = System.Math.Min(digits.ToString("D").Length, 4);
                    this.SetValueFormat((formatPrefix + digits.ToString()));
                    this.SetObservationLabel(this.FormatValue(this.GetObservationCount()));
                    this.SetReporting(this.element.GetDefaultedResultsDataItemExpr().ResolveBooleanValue(this, this.ParentRunSpace));
                }
            }
            // The reset part acts only when a source exists. It drops all snapshots and, if the
            // sampler is past index 0, restarts the observer as OnPositionAdvanced does.
            if ((reset && (this.resultsSource != null))) {
                this.snapshots.Clear();
                if ((this.GetObservationCount() > 0)) {
                    switch (this.GetElementType()) {
                        case Dorvetec.DorvetecEnums.StatisticElementType.Tally:
                            this.tallyObserver.Reset();
                            // During setup with the site objects not yet initialized, marking is
                            // left to OnSiteInitialized, which setup registers whenever this
                            // branch is taken.
                            if ((setup && !this.GetRunContext().SiteObjectsRunSpace().IsInitialized())) {
                                break;
                            }
                            this.tallyObserver.MarkPrevious();
                            break;
                        case Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted:
                            this.timeWeightedStatistic.Initialize(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.BatchMeans);
                            if ((setup && !this.GetRunContext().SiteObjectsRunSpace().IsInitialized())) {
                                break;
                            }
                            this.timeWeightedStatistic.CaptureUpdateTime();
                            this.timeWeightedStatistic.RecordSnapshot(Dorvetec.Engine.Statistics.RecordStateSnapshotReason.Unspecified);
                            break;
                        case Dorvetec.DorvetecEnums.StatisticElementType.Counter:
                            this.counterTally.Initialize(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.BatchMeans);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Completes the observer start deferred during setup, once the site objects are ready.
        /// Counter needs no extra step.
        /// </summary>
        private void OnSiteInitialized(object sender, System.EventArgs args) {
            switch (this.GetElementType()) {
                case Dorvetec.DorvetecEnums.StatisticElementType.Tally:
                    this.tallyObserver.MarkPrevious();
                    break;
                case Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted:
                    this.timeWeightedStatistic.CaptureUpdateTime();
                    this.timeWeightedStatistic.RecordSnapshot(Dorvetec.Engine.Statistics.RecordStateSnapshotReason.Unspecified);
                    break;
                case Dorvetec.DorvetecEnums.StatisticElementType.Counter:
                    break;
            }
        }
        /// <summary>
        /// Undoes setup: detaches the observer from the source, drops the source and snapshots,
        /// unhooks the sampler events and drops the sampler, so GetObservationCount returns 0
        /// afterwards. With no source, only the base clear runs.
        /// </summary>
        public override void Clear(Localization.DisplayMode mode) {
            if ((this.resultsSource != null)) {
                switch (this.GetElementType()) {
                    case Dorvetec.DorvetecEnums.StatisticElementType.Tally:
                        ((object)this.resultsSource as OutputStatisticRunSpace).RemoveObserver(this.tallyObserver);
                        this.tallyObserver = null;
                        break;
                    case Dorvetec.DorvetecEnums.StatisticElementType.TimeWeighted:
                        ((object)this.resultsSource as StateStatisticRunSpace).RemoveObserver(this.timeWeightedStatistic);
                        break;
                    case Dorvetec.DorvetecEnums.StatisticElementType.Counter:
                        ((object)this.resultsSource as Storage.StatisticRunSpace).RemoveChildStatistic(this.counterTally);
                        this.counterTally = null;
                        break;
                }
                this.resultsSource = null;
                this.snapshots.Clear();
                this.GetStatisticCollector().RemovePositionAdvanced(new System.EventHandler(this.OnPositionAdvanced));
                this.GetStatisticCollector().RemoveSampleRecorded(new System.EventHandler(this.OnSampleRecorded));
                this.SetStatisticCollector(null);
            }
            base.Clear(mode);
        }
    }
}
