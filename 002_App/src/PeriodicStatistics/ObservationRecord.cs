/*
 * Represents one observed state of an object over a time span: its value, rate and acceleration in
 * base units, plus any computed log-expression results. A record starts open with an end time of
 * DateTime.MaxValue. The tracking constructor evaluates OnStart expressions, and Finish sets the
 * end time and evaluates OnEnd ones. Once the record is added to an ObservationLog, it holds a
 * back-reference used for offsets from the log's start time and for looking up expressions by
 * column name. Serialize writes the fields and results in the order the log's reader expects.
 */
namespace PeriodicStatistics {
    using System.Reflection;
    using System.ComponentModel;
internal class ObservationRecord : GalteZa.IStateObservationRecord, GalteZa.IRuntimeLogRecord, PropertyGrid.IExpressionEvaluator<LogExpressions.StateObservationExpression>, Allocation.ITimeSpan<ObservationRecord> {
		private System.DateTime startTime;
		/// <summary>
		/// DateTime.MaxValue here marks a record that is still open.
		/// </summary>
		private System.DateTime endTime;
		private readonly string objectType;
		private readonly string objectName;
		private readonly string dataSource;
		private readonly string category;
		private readonly string dataItem;
		private readonly string displayCategory;
		private readonly double valueAmount;
		private readonly double rateAmount;
		private readonly double accelerationAmount;
		private readonly Dorvetec.DorvetecEnums.UnitType units;
		private readonly string stringValue;
		/// <summary>
		/// Set by ObservationLog.InsertItem; null until the record is added to a log.
		/// </summary>
		private ObservationLog log;
		/// <summary>
		/// Per-record results keyed by expression. Copies made by WithStartEndTime share this
		/// store.
		/// </summary>
		private readonly PropertyGrid.LogExpressionResultStore<LogExpressions.StateObservationExpression, StateObservationExpressions> expressions = new PropertyGrid.LogExpressionResultStore<LogExpressions.StateObservationExpression, StateObservationExpressions>();
		
		public ObservationRecord(System.DateTime startTime, System.DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double valueAmount, double rateAmount, double accelerationAmount, Dorvetec.DorvetecEnums.UnitType units, string stringValue, ComponentExtensions.ConversionContext context, string displayCategory) {
			this.startTime = startTime;
			this.endTime = endTime;
			// The text fields pass through the shared conversion context, except displayCategory.
			this.objectType = Support.StringExtensions.ApplyTransform(objectType, context);
			this.objectName = Support.StringExtensions.ApplyTransform(objectName, context);
			this.dataSource = Support.StringExtensions.ApplyTransform(dataSource, context);
			this.category = Support.StringExtensions.ApplyTransform(category, context);
			this.dataItem = Support.StringExtensions.ApplyTransform(dataItem, context);
			this.displayCategory = displayCategory;
			this.valueAmount = valueAmount;
			this.rateAmount = rateAmount;
			this.accelerationAmount = accelerationAmount;
			this.units = units;
			this.stringValue = Support.StringExtensions.ApplyTransform(stringValue, context);
		}
		
		internal ObservationRecord(System.DateTime startTime, System.DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double valueAmount, double rateAmount, double accelerationAmount, Dorvetec.DorvetecEnums.UnitType units, string stringValue, StateObservationExpressions definitions, Storage.ObjectRunSpace runSpace, ComponentExtensions.ConversionContext context, string displayCategory) : 
				this(startTime, endTime, objectType, objectName, dataSource, category, dataItem, valueAmount, rateAmount, accelerationAmount, units, stringValue, context, displayCategory) {
			// Evaluates only OnStart expressions; OnEnd ones wait for Finish.
			this.expressions.EvaluateAll(GalteZa.LogExpressionEvaluationType.OnStart, definitions, runSpace, null, null, null, null);
		}
		
		internal void SetLog(ObservationLog log) {
			this.log = log;
		}
		
		[System.ComponentModel.DisplayName("Start Time")]
[System.Reflection.Obfuscation(Exclude=true)]
		public System.DateTime StartTime {
			get {
				return startTime;
			}
		}
		
		[System.ComponentModel.DisplayName("End Time")]
[System.Reflection.Obfuscation(Exclude=true)]
		public System.Nullable<System.DateTime> DisplayableEndTime {
			get {
				// Open records show a blank end time instead of DateTime.MaxValue.
				if ((endTime != System.DateTime.MaxValue)) {
					return endTime;
				}
				return null;
			}
		}
		
		[System.ComponentModel.Browsable(false)]
[System.Reflection.Obfuscation(Exclude=true)]
		public System.DateTime EndTime {
			get {
				return endTime;
			}
			internal set {
				endTime = value;
			}
		}
		
		[System.ComponentModel.DisplayName("ObjectType")]
[System.Reflection.Obfuscation(Exclude=true)]
		public string ObjectType {
			get {
				return objectType;
			}
		}
		
		[System.ComponentModel.DisplayName("ObjectName")]
[System.Reflection.Obfuscation(Exclude=true)]
		public string ObjectName {
			get {
				return objectName;
			}
		}
		
		[System.ComponentModel.DisplayName("DataSource")]
[System.Reflection.Obfuscation(Exclude=true)]
		public string DataSource {
			get {
				return dataSource;
			}
		}
		
		[System.ComponentModel.DisplayName("Category")]
[System.Reflection.Obfuscation(Exclude=true)]
		public string Category {
			get {
				return category;
			}
		}
		
		[System.ComponentModel.DisplayName("DataItem")]
[System.Reflection.Obfuscation(Exclude=true)]
		public string DataItem {
			get {
				return dataItem;
			}
		}
		
		[System.ComponentModel.DisplayName("DisplayCategory")]
[System.Reflection.Obfuscation(Exclude=true)]
		public string DisplayCategory {
			get {
				return displayCategory;
			}
		}
		
		[Dorvetec.Utils.ColumnOptions(Visible=false)]
[System.Reflection.Obfuscation(Exclude=true)]
		public double StartTimeOffset {
			get {
				// Hours from the log's start time; zero when no log is attached or its start is
				// unset. Example: a log start of 08:00 and a record start of 09:30 give 1.5.
				if (((log == null) || (log.GetStartTime() == System.DateTime.MinValue))) {
					return 0D;
				}
				return (startTime - log.GetStartTime()).TotalHours;
			}
		}
		
		[Dorvetec.Utils.ColumnOptions(Visible=false)]
[System.Reflection.Obfuscation(Exclude=true)]
		public double EndTimeOffset {
			get {
				if (((log == null) || (log.GetStartTime() == System.DateTime.MinValue))) {
					return 0D;
				}
				return (endTime - log.GetStartTime()).TotalHours;
			}
		}
		
		[System.ComponentModel.Browsable(false)]
		public bool HasEndTime {
			get {
				return (endTime != System.DateTime.MaxValue);
			}
		}
		
		public double GetDuration(Descriptors.IStatisticsSettings settings) {
			// Example: 10:00 to 10:45 gives 0.75 hours, which is then converted to the time unit
			// that settings choose. Without settings the raw hours are returned. An open record
			// measures up to DateTime.MaxValue.
			var hours = (endTime - startTime).TotalHours;
			if ((settings != null)) {
				return ComponentExtensions.UnitConversions.FromBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, settings.GetUnitsFor(Dorvetec.DorvetecEnums.UnitType.Time), settings.UnitConversions, hours);
			}
			return hours;
		}
		
		/// <summary>
		/// The tracker calls this when the next observation for the same element arrives or when
		/// the run ends.
		/// </summary>
		internal void Finish(System.DateTime time, StateObservationExpressions definitions, Storage.ObjectRunSpace runSpace) {
			endTime = time;
			this.expressions.EvaluateAll(GalteZa.LogExpressionEvaluationType.OnEnd, definitions, runSpace, null, null, null, null);
		}
		
		/// <summary>
		/// Time and TimeOffset alias the start values for the interface views.
		/// </summary>
		[Dorvetec.Utils.ColumnOptions(Visible=false)]
[System.Reflection.Obfuscation(Exclude=true)]
		public System.DateTime Time {
			get {
				return StartTime;
			}
		}
		
		[Dorvetec.Utils.ColumnOptions(Visible=false)]
[System.Reflection.Obfuscation(Exclude=true)]
		public double TimeOffset {
			get {
				return StartTimeOffset;
			}
		}
		
		[System.ComponentModel.Browsable(false)]
		public double ValueAmount {
			get {
				return valueAmount;
			}
		}
		
		[System.ComponentModel.Browsable(false)]
		public double RateAmount {
			get {
				return rateAmount;
			}
		}
		
		[System.ComponentModel.Browsable(false)]
		public double AccelerationAmount {
			get {
				return accelerationAmount;
			}
		}
		
		[System.ComponentModel.Browsable(false)]
		public Dorvetec.DorvetecEnums.UnitType Units {
			get {
				return units;
			}
		}
		
		[System.ComponentModel.DisplayName("String Value")]
[System.Reflection.Obfuscation(Exclude=true)]
		public string StringValue {
			get {
				return stringValue;
			}
		}
		
		[System.ComponentModel.Browsable(false)]
		public PropertyGrid.LogExpressionResultStore<LogExpressions.StateObservationExpression, StateObservationExpressions> Expressions {
			get {
				return expressions;
			}
		}
		
		/// <summary>
		/// HasEndTime is passed so the store can tell open records from closed ones.
		/// </summary>
		public object GetExpressionValue(LogExpressions.StateObservationExpression expression, Descriptors.IStatisticsSettings settings) {
			return expressions.GetResultValue(expression, settings, HasEndTime);
		}
		
		/// <summary>
		/// Finds the expression by case-insensitive name in the owning session's collection and
		/// returns null for unknown names. The record must already be in a log whose session has an
		/// object definition.
		/// </summary>
		object GalteZa.IRuntimeLogRecord.GetLogExpressionValue(string columnName) {
			if ((columnName == null)) {
				throw new System.ArgumentNullException("columnName");
			}
			LogExpressions.StateObservationExpression expression = log.GetOwner().GetObjectDefinition().GetResourceCollection().Find(candidate => (string.Compare(candidate.GetExpressionName(), columnName, true) == 0));
			if ((expression == null)) {
				return null;
			}
			return expressions.GetResultValue(expression, null, HasEndTime);
		}
		
		internal void Serialize(System.IO.BinaryWriter writer, StateObservationExpressions definitions) {
			// Field order must match what the log's table reader expects: the header, both times
			// in ToBinary form, and the five identity strings, which must be non-null because
			// BinaryWriter rejects null strings. After them come the three amounts, the units as
			// an int, the flag-prefixed optional strings and finally the expression results.
			writer.Write(257);
			writer.Write(startTime.ToBinary());
			writer.Write(endTime.ToBinary());
			writer.Write(objectType);
			writer.Write(objectName);
			writer.Write(dataSource);
			writer.Write(category);
			writer.Write(dataItem);
			writer.Write(valueAmount);
			writer.Write(rateAmount);
			writer.Write(accelerationAmount);
			writer.Write(((int)(units)));
			System.Boolean hasStringValue = stringValue != null;
			writer.Write(hasStringValue);
			if (hasStringValue) {
				writer.Write(stringValue);
			}
			System.Boolean hasDisplayCategory = displayCategory != null;
			writer.Write(hasDisplayCategory);
			if (hasDisplayCategory) {
				writer.Write(displayCategory);
			}
			this.expressions.WriteResults(writer, definitions);
		}
		
		double GalteZa.IStateObservationRecord.Value {
			get {
				return ValueAmount;
			}
		}
		
		double GalteZa.IStateObservationRecord.Rate {
			get {
				return RateAmount;
			}
		}
		
		double GalteZa.IStateObservationRecord.Acceleration {
			get {
				return AccelerationAmount;
			}
		}
		
		/// <summary>
		/// MemberwiseClone makes a shallow copy. The copy keeps the same log reference and shares
		/// the expressions store, so results stored through either record appear in both.
		/// </summary>
		public ObservationRecord WithStartEndTime(System.DateTime start, System.DateTime end) {
			var copy = ((ObservationRecord)(this.MemberwiseClone()));
			copy.startTime = start;
			copy.endTime = end;
			return copy;
		}
	}
}
