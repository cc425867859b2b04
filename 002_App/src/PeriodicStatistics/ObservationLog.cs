/*
 * Holds a model session's observation records as a bindable list and keeps its columns in step
 * with the session's state-observation expressions. The constructor subscribes to the expression
 * collection and its publisher. As a result, when expressions are edited, inserted or removed,
 * each record's stored results are updated and descriptor events are raised for bound views.
 * GetItemProperties builds the column set from the record's reflected properties, an elapsed-time
 * column, unit-converted value, rate and acceleration pairs, and one column per expression.
 * Serialize and Deserialize move the start time, the expression names and the records through a
 * binary stream. The export members delegate to the definition's flag table.
 */
namespace PeriodicStatistics {
    using Dorvetec;
    using System.Linq;
    using GalteZa;
    using System.Reflection;
    using System.ComponentModel;
internal class ObservationLog : System.ComponentModel.BindingList<ObservationRecord>, GalteZa.IStateObservationLog, GalteZa.IDorvetecCollection<GalteZa.IStateObservationRecord>, System.Collections.Generic.IEnumerable<GalteZa.IStateObservationRecord>, System.Collections.IEnumerable, GalteZa.IExportableLog, GalteZa.IRuntimeLog<GalteZa.IStateObservationRecord>, System.ComponentModel.ITypedList {
		
		/// <summary>
		/// This is null when the log is built by the parameterless constructor.
		/// RuntimeLogExpressions, ExportBindings and the export methods need a non-null session.
		/// </summary>
		private readonly App.Experiments.ModelSession session;
		
		/// <summary>
		/// Stays DateTime.MinValue until an experiment is added or Deserialize reads a start time.
		/// Records treat MinValue as "no start" and report zero offsets.
		/// </summary>
		private System.DateTime startTime;
		
		[System.Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
		public ObservationLog() : 
				this(null, false) {
		}
		
		/// <summary>
		/// The start-time handler is attached whenever a session exists. Expression tracking also
		/// needs an object definition and can be turned off by request; without it, later
		/// expression edits leave the columns and stored results untouched.
		/// </summary>
		public ObservationLog(App.Experiments.ModelSession session, bool skipExpressionTracking = false) {
			this.session = session;
			if ((this.session != null)) {
				this.session.AddExperimentAddedHandler(new System.EventHandler(UpdateStartTime));
			}
			if ((!(skipExpressionTracking || ((this.session == null) || (this.session.GetObjectDefinition() == null))))) {
				this.session.GetObjectDefinition().GetResourceCollection().ListChanged += new System.ComponentModel.ListChangedEventHandler(OnExpressionsListChanged);
				this.session.GetObjectDefinition().elementPublisherK.AddInsertedHandler(new System.EventHandler<PropertyGrid.LogExpressionEventSource<LogExpressions.StateObservationExpression>.ItemEventArgs>(OnExpressionInserted));
				this.session.GetObjectDefinition().elementPublisherK.AddChangedHandler(new System.EventHandler<PropertyGrid.LogExpressionEventSource<LogExpressions.StateObservationExpression>.ItemEventArgs>(OnExpressionRemoved));
			}
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public App.Experiments.ModelSession GetOwner() {
			return session;
		}
		
		/// <summary>
		/// Only ItemChanged is handled. The changed expression is looked up by e.OldIndex, and each
		/// record may drop its cached result depending on which property changed. A
		/// PropertyDescriptorChanged event then tells bound views to rebuild that column.
		/// </summary>
		private void OnExpressionsListChanged(object sender, System.ComponentModel.ListChangedEventArgs e) {
			if ((e.ListChangedType == System.ComponentModel.ListChangedType.ItemChanged)) {
				var expression = session.GetObjectDefinition().GetResourceCollection()[e.OldIndex];
				foreach (var record in this) {
					record.Expressions.RemoveResultIfReset(expression, e.PropertyDescriptor?.Name);
				}
				OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorChanged, new Properties2.ExpressionPropertyDescriptor<LogExpressions.StateObservationExpression, ObservationRecord>(expression, session)));
			}
		}
		
		private void OnExpressionInserted(object sender, PropertyGrid.LogExpressionEventSource<LogExpressions.StateObservationExpression>.ItemEventArgs e) {
			// The event's second value carries results that OnExpressionRemoved collected earlier.
			// They are written back into the matching records before views learn of the new
			// column.
			Properties2.LogExpressionBase.ApplyStoredValues(e.GetSecondValue(), this, (record, value) => record.Expressions.StoreResultUntyped(e.GetItem(), value));
			OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorAdded, new Properties2.ExpressionPropertyDescriptor<LogExpressions.StateObservationExpression, ObservationRecord>(e.GetItem(), session)));
		}
		
		private void OnExpressionRemoved(object sender, PropertyGrid.LogExpressionEventSource<LogExpressions.StateObservationExpression>.ItemEventArgs e) {
			// This handler is registered as the publisher's changed handler. Results are collected
			// into the event before RemoveResult runs; reversing that order would leave a later
			// insertion handler nothing to restore. Each record contributes a (found, value) pair,
			// merged with any value the event already holds.
			e.SetSecondValue(Properties2.LogExpressionBase.CollectValues(this, record => {
				Properties2.LogExpressionBase.IExpressionValue value = null;
				if (record.Expressions.TryGetResult(e.GetItem(), out value)) {
					return System.Tuple.Create(true, value);
				}
				return System.Tuple.Create(false, value);
			
			}, e.GetSecondValue()));
			foreach (var record in this) {
				record.Expressions.RemoveResult(e.GetItem());
			}
			OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorDeleted, new Properties2.ExpressionPropertyDescriptor<LogExpressions.StateObservationExpression, ObservationRecord>(e.GetItem(), session)));
		}
		
		/// <summary>
		/// Runs for each experiment added to the session and copies that run's configured start
		/// time.
		/// </summary>
		private void UpdateStartTime(object sender, System.EventArgs e) {
			if ((session != null)) {
				this.startTime = session.GetRunSettings().StartTime;
			}
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		internal System.DateTime GetStartTime() {
			return this.startTime;
		}
		
		/// <summary>
		/// BindingList routes Add and Insert through here, so every record gets its back-reference
		/// to this log before it becomes visible.
		/// </summary>
		protected override void InsertItem(int index, ObservationRecord item) {
			item.SetLog(this);
			base.InsertItem(index, item);
		}
		
		/// <summary>
		/// Raises a full reset so bound views re-read every row and column.
		/// </summary>
		internal void RefreshBindings() {
			ResetBindings();
		}
		
		/// <summary>
		/// Layout, in order: a fixed integer header, the start time in ToBinary form, the
		/// expression count as Int16 (Convert.ToInt16 throws above 32767), and each expression name
		/// in collection order. Then come the record count and every record, each writing its
		/// results in that same definitions order.
		/// </summary>
		public void Serialize(System.IO.BinaryWriter writer, StateObservationExpressions definitions) {
			writer.Write(257);
			writer.Write(startTime.ToBinary());
			writer.Write(System.Convert.ToInt16(definitions.Count));
			foreach (var definition in definitions) {
				writer.Write(definition.GetExpressionName());
			}
			writer.Write(this.Count);
			foreach (var record in Items) {
				record.Serialize(writer, definitions);
			}
		}
		
		internal void Deserialize(System.IO.BinaryReader reader, Descriptors.IStatisticsSettings settings, StateObservationExpressions definitions, bool createMissing = false) {
			// One conversion context is shared by all records built in this pass.
			var context = new ComponentExtensions.ConversionContext();
			// The table reader gets three callbacks: one stores the start time, one builds each
			// record, and one attaches a named expression value to a record. Names are matched
			// case-insensitively. With null definitions, every expression value is discarded.
			foreach (var item in Scheduling.TableReader.ReadStationRecords<ObservationRecord>(reader, time => startTime = time, (start, end, objectType, objectName, dataSource, category, dataItem, valueAmount, rateAmount, accelerationAmount, units, stringValue, displayCategory) => new ObservationRecord(start, end, objectType, objectName, dataSource, category, dataItem, valueAmount, rateAmount, accelerationAmount, units, stringValue, context, displayCategory), (record, name, format, doubleValue, longValue, textValue) => {
				if ((definitions != null)) {
					var expression = definitions.Find(candidate => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(candidate.GetExpressionName(), name));
					// An unknown name is dropped unless createMissing is set. In that case a new
					// expression with that name and format is added, and later records reuse it.
					if (((expression == null) & createMissing)) {
						expression = new LogExpressions.StateObservationExpression(null);
						expression.SetExpressionName(name);
						expression.DataFormat = format;
						definitions.Add(expression);
					}
					if ((expression != null)) {
						var value = Properties2.LogExpressionBase.CreateValue(format, doubleValue, longValue, textValue);
						record.Expressions.StoreResult(expression, value);
					}
				}
			
			}, null, null)) {
				// Add passes through InsertItem, so each loaded record is linked to this log.
				Add(item);
			}
		}
		
		public System.ComponentModel.PropertyDescriptorCollection GetItemProperties(System.ComponentModel.PropertyDescriptor[] listAccessors) {
			// Lists reached through a Color-typed property get no columns at all.
			if (((listAccessors != null) && ((listAccessors.Length != 0) && listAccessors[(listAccessors.Length - 1)].PropertyType.Equals(typeof(System.Drawing.Color))))) {
				return System.ComponentModel.PropertyDescriptorCollection.Empty;
			}
			System.Collections.Generic.List<System.ComponentModel.PropertyDescriptor> properties = new System.Collections.Generic.List<System.ComponentModel.PropertyDescriptor>();
			foreach (System.ComponentModel.PropertyDescriptor property in baseProperties) {
				properties.Add(property);
			}
			// The elapsed-time column goes right after the End Time column. If that column is not
			// found, FindIndex returns -1 and the elapsed-time column lands first.
			var endTimeIndex = properties.FindIndex(property => (property.Name == Scheduling.PropertyNames<ObservationRecord>.GetPropertyName(r => r.DisplayableEndTime)));
			properties.Insert((endTimeIndex + 1), new ElapsedTimeDescriptor(session));
			// Each amount is paired with a units column. Rate uses the companion unit type of the
			// record's Units and acceleration uses its length-rate type, so one record can show
			// three different unit kinds.
			properties.Add(new UnitValueDescriptor(session, "Value", record => record.Units, record => record.ValueAmount));
			properties.Add(new UnitNameDescriptor(session, "Units", record => record.Units));
			properties.Add(new UnitValueDescriptor(session, "Rate", record => ComponentExtensions.UnitConversions.GetCompanionType(record.Units), record => record.RateAmount));
			properties.Add(new UnitNameDescriptor(session, "RateUnits", record => ComponentExtensions.UnitConversions.GetCompanionType(record.Units)));
			properties.Add(new UnitValueDescriptor(session, "Acceleration", record => ComponentExtensions.UnitConversions.GetLengthRateType(record.Units), record => record.AccelerationAmount));
			properties.Add(new UnitNameDescriptor(session, "AccelerationUnits", record => ComponentExtensions.UnitConversions.GetLengthRateType(record.Units)));
			// String Value is moved to the end of the fixed columns, after the unit pairs and
			// before the expression columns.
			System.ComponentModel.PropertyDescriptor stringValueProperty = properties.Find(property => (property.Name == Scheduling.PropertyNames<ObservationRecord>.GetPropertyName(i => i.StringValue)));
			if ((stringValueProperty != null)) {
				properties.Remove(stringValueProperty);
				properties.Add(stringValueProperty);
			}
			// Adds one column per expression currently in the session's collection; without a
			// session there are none.
			if ((session != null)) {
				foreach (var expression in session.GetObjectDefinition().GetResourceCollection()) {
					properties.Add(new Properties2.ExpressionPropertyDescriptor<LogExpressions.StateObservationExpression, ObservationRecord>(expression, session));
				}
			}
			return new System.ComponentModel.PropertyDescriptorCollection(properties.ToArray());
		}
		
		public string GetListName(System.ComponentModel.PropertyDescriptor[] listAccessors) {
			return null;
		}
		
		/// <summary>
		/// These explicit implementations expose the same stored items through the GalteZa record
		/// interface.
		/// </summary>
		System.Collections.Generic.IEnumerator<GalteZa.IStateObservationRecord> System.Collections.Generic.IEnumerable<GalteZa.IStateObservationRecord>.GetEnumerator() {
			return Items.GetEnumerator();
		}
		
		GalteZa.IStateObservationRecord GalteZa.IDorvetecCollection<GalteZa.IStateObservationRecord>.this[int index] {
			get {
				return Items[index];
			}
		}
		
		public ILogExpressions RuntimeLogExpressions {
			get {
				return session.GetObjectDefinition().GetResourceCollection();
			}
		}
		
		/// <summary>
		/// Null unless the session's license manager allows export.
		/// </summary>
		public IDataExportBindings ExportBindings {
			get {
				if (global::Schedules.LicenseManager.Create(session.GetAppContext()).AllowsExport()) {
					return session.GetObjectDefinition().GetFlagTable();
				}
				return null;
			}
		}
		
		/// <summary>
		/// Both exports go to the definition's flag table and differ only in the reason passed.
		/// </summary>
		public IDataExportResult ExportForInteractive() {
			return session.GetObjectDefinition().GetFlagTable().Export(GalteZa.Extensions.TableExportReason.Interactive, null, null);
		}
		
		public IDataExportResult ExportForPlan() {
			return session.GetObjectDefinition().GetFlagTable().Export(GalteZa.Extensions.TableExportReason.Plan, null, null);
		}
		
		/// <summary>
		/// Reflected once for the record type and shared by all logs. GetItemProperties copies it
		/// before adding columns.
		/// </summary>
		private static readonly System.ComponentModel.PropertyDescriptorCollection baseProperties = System.ComponentModel.TypeDescriptor.GetProperties(typeof(ObservationRecord));
		
		/// <summary>
		/// Reads a base-unit amount through valueSelector and converts it to the display units that
		/// settings choose for the unit type from unitTypeSelector. Edits and resets are ignored,
		/// and components that are not records give null.
		/// </summary>
		private class UnitValueDescriptor : Scheduling.DescriptorBase<ObservationRecord, double> {
			
			private readonly Descriptors.IStatisticsSettings settings;
			
			private readonly System.Func<ObservationRecord, Dorvetec.DorvetecEnums.UnitType> unitTypeSelector;
			
			private readonly System.Func<ObservationRecord, double> valueSelector;
			
			public UnitValueDescriptor(Descriptors.IStatisticsSettings settings, string name, System.Func<ObservationRecord, Dorvetec.DorvetecEnums.UnitType> unitTypeSelector, System.Func<ObservationRecord, double> valueSelector) : 
					base(name, null) {
				this.settings = settings;
				this.unitTypeSelector = unitTypeSelector;
				this.valueSelector = valueSelector;
			}
			
			public override object GetValue(object component) {
				var record = (component as ObservationRecord);
				if ((record != null)) {
					var unitType = unitTypeSelector(record);
					return ComponentExtensions.UnitConversions.FromBaseUnits(unitType, settings.GetUnitsFor(unitType), settings.UnitConversions, valueSelector(record));
				}
				return null;
			}
			
			public override void SetValue(object component, object value) {
			}
			
			public override void ResetValue(object component) {
			}
		}
		
		/// <summary>
		/// Shows the unit name for the selected unit type under the display name "Units", so all
		/// three unit-name columns share that caption.
		/// </summary>
		private class UnitNameDescriptor : Scheduling.DescriptorBase<ObservationRecord, string> {
			
			private readonly Descriptors.IStatisticsSettings settings;
			
			private readonly System.Func<ObservationRecord, Dorvetec.DorvetecEnums.UnitType> unitTypeSelector;
			
			public UnitNameDescriptor(Descriptors.IStatisticsSettings settings, string name, System.Func<ObservationRecord, Dorvetec.DorvetecEnums.UnitType> unitTypeSelector) : 
					base(name, new System.Attribute[] {
								new System.ComponentModel.DisplayNameAttribute("Units")}) {
				this.settings = settings;
				this.unitTypeSelector = unitTypeSelector;
			}
			
			public override object GetValue(object component) {
				var record = (component as ObservationRecord);
				if ((record != null)) {
					var unitType = unitTypeSelector(record);
					return ComponentExtensions.UnitConversions.UnitName(unitType, settings.GetUnitsFor(unitType));
				}
				return null;
			}
			
			public override void SetValue(object component, object value) {
			}
			
			public override void ResetValue(object component) {
			}
		}
		
		/// <summary>
		/// Blank for records that are still open, meaning their end time is DateTime.MaxValue.
		/// Otherwise it shows the record's duration.
		/// </summary>
		private class ElapsedTimeDescriptor : Properties.DurationPropertyDescriptor {
			
			public ElapsedTimeDescriptor(Descriptors.IStatisticsSettings settings) : 
					base(settings) {
			}
			
			public override System.Type ComponentType {
				get {
					return typeof(ObservationRecord);
				}
			}
			
			public override object GetValue(object component) {
				var record = (component as ObservationRecord);
				if ((record != null)) {
					if (record.HasEndTime) {
						return record.GetDuration(log);
					}
				}
				return null;
			}
		}
	}
}
