/*
 * Holds one model session's capacity records as a bindable list and exposes them to grids through
 * ITypedList. The column set is the record's reflected properties, a duration column placed after
 * the end-time column, and one column per log expression of the session's object definition. The
 * constructor subscribes to the session's expression collection and element publisher. When an
 * expression changes, is inserted or is removed, per-record values are reset, restored or
 * collected, and bound grids are told their columns changed. Simulation start time is captured
 * whenever an experiment is added, records are saved as XML or binary, and license checks gate the
 * expression and export accessors.
 */
using GalteZa;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml;
using Q;
using Tables;
using Properties;
using Properties2;
using Descriptors;
using App.Experiments;
using Expressions2;
using PropertyGrid;
using Scheduling;
using Storage;
using Xml;
using ComponentExtensions;

namespace AllocationModel
{
	/// <summary>
	/// Contains the ResourceCapacityRecords for the Resource Capacity Log.
	/// </summary>
	class ResourceCapacityLog : BindingList<ResourceCapacityRecord>, IResourceCapacityLog, ITypedList
	{
		/// <summary>
		/// Export reasons handed to the state table by ExportForInteractive and ExportForPlan
		/// respectively.
		/// </summary>
		private const TableExportReason InteractiveExportReason = TableExportReason.Interactive;
		private const TableExportReason PlanExportReason = TableExportReason.Plan;

		/// <summary>
		/// Owning session, null when built through the parameterless constructor; then no handlers
		/// are registered and no expression columns are added. RuntimeLogExpressions,
		/// ExportBindings and both export methods require it to be non-null.
		/// </summary>
		private readonly ModelSession _DravoTraManager;
		/// <summary>
		/// Time zero, set by UpdateSimulationStartTime or by the binary header; it stays
		/// DateTime.MinValue until then, which records treat as no time zero and so report zero
		/// offsets.
		/// </summary>
		private DateTime _TimeZeroTime;
		/// <summary>
		/// Element wrapping all records in XML; WriteXml and ReadXml must agree on it.
		/// </summary>
		internal const string LogElementName = "ResourceCapacityLog";

		/// <summary>
		/// Constructor
		/// </summary>
		[Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
		public ResourceCapacityLog()
			: this(null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ResourceCapacityLog(ModelSession dravoTraManager, bool modifyingAllExpressions = false)
		{
			_DravoTraManager = dravoTraManager;

			if (_DravoTraManager != null)
				_DravoTraManager.AddExperimentAddedHandler(UpdateSimulationStartTime);

			// Expression handlers are skipped when modifyingAllExpressions is true or the session
			// has no object definition, so such a log does not react to expression edits.
			if (!modifyingAllExpressions && _DravoTraManager != null && _DravoTraManager.GetObjectDefinition() != null)
			{
				_DravoTraManager.GetObjectDefinition().getDataCollection().ListChanged += OnLogExpressionsChanged;
				_DravoTraManager.GetObjectDefinition().elementPublisherC.AddInsertedHandler(OnLogExpressionInserted);
				_DravoTraManager.GetObjectDefinition().elementPublisherC.AddChangedHandler(OnLogExpressionRemoved);
			}
		}

		/// <summary>
		/// Lets records reach the session's expression collection when resolving a column by name.
		/// </summary>
		public ModelSession GetOwner()
		{
			return _DravoTraManager;
		}

		private void OnLogExpressionsChanged(object sender, ListChangedEventArgs e)
		{
			// Only in-place item edits are handled here; other list change kinds are ignored.
			if (e.ListChangedType == ListChangedType.ItemChanged)
			{
				//find out which expression was changed
				ResourceCapacityLogExpression expression = _DravoTraManager.GetObjectDefinition().getDataCollection()[e.OldIndex];

				//update all of our values
				foreach (ResourceCapacityRecord record in this)
				{
					// The changed property's name, or null when the event carries no descriptor,
					// is passed so each record's store can decide whether its stored result must
					// be dropped.
					record.ExpressionValues.RemoveResultIfReset(expression, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
				}

				//need to notify the grid that the columns have changed
				OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<ResourceCapacityLogExpression, ResourceCapacityRecord>(expression, _DravoTraManager)));
			}
		}

		private void OnLogExpressionInserted(object sender, LogExpressionEventSource<ResourceCapacityLogExpression>.ItemEventArgs e)
		{
			// Re-applies values stashed in the event's second value, as collected by
			// OnLogExpressionRemoved, to the records, then announces the new column to bound
			// grids.
			LogExpressionBase.ApplyStoredValues(e.GetSecondValue(), this, (record, val) => record.ExpressionValues.StoreResultUntyped(e.GetItem(), val));
			OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<ResourceCapacityLogExpression, ResourceCapacityRecord>(e.GetItem(), _DravoTraManager)));
		}

		private void OnLogExpressionRemoved(object sender, LogExpressionEventSource<ResourceCapacityLogExpression>.ItemEventArgs e)
		{
			// Before anything is removed, gathers each record's current value for the expression,
			// with a flag telling whether one existed. The collection is stored back into the
			// event so a later insert of the same item can restore it.
			e.SetSecondValue(LogExpressionBase.CollectValues(this, record => record.ExpressionValues.TryGetResult(e.GetItem(), out LogExpressionBase.IExpressionValue val0) ? Tuple.Create(true, val0) : Tuple.Create(false, val0), e.GetSecondValue()));

			foreach (ResourceCapacityRecord record1 in this)
			{
				// Results are removed only after collection; reversing the order would leave
				// nothing to restore.
				record1.ExpressionValues.RemoveResult(e.GetItem());
			}

			OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<ResourceCapacityLogExpression, ResourceCapacityRecord>(e.GetItem(), _DravoTraManager)));
		}

		/// <summary>
		/// Runs when the session adds an experiment and copies the run settings' start time as time
		/// zero.
		/// </summary>
		private void UpdateSimulationStartTime(object sender, EventArgs e)
		{
			if (_DravoTraManager != null)
			{
				_TimeZeroTime = _DravoTraManager.GetRunSettings().StartTime;
			}
		}

		internal DateTime GetSimulationStartTime()
		{
			return _TimeZeroTime;
		}

		/// <summary>
		/// Every inserted record gets a back reference to this log, whether it comes through Add,
		/// the XML read or the binary read. Records use that link for time zero and for expression
		/// lookups by name.
		/// </summary>
		protected override void InsertItem(int index, ResourceCapacityRecord item)
		{
			item.SetLog(this);
			base.InsertItem(index, item);
		}

		/// <summary>
		/// Forces bound controls to rebuild from the whole list.
		/// </summary>
		internal void RefreshBindings()
		{
			ResetBindings();
		}

		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			// A list accessor path ending in a Color property gets no child columns, so a Color
			// value is not expanded into sub-columns.
			if (listAccessors != null && listAccessors.Length != 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(Color)))
			{
				return PropertyDescriptorCollection.Empty;
			}

			List<PropertyDescriptor> properties = new List<PropertyDescriptor>();
			// The shared reflected collection is copied into a list so columns can be inserted
			// without changing it.
			foreach (PropertyDescriptor property in Properties)
			{
				properties.Add(property);
			}

			// If DisplayableEndTime is not found, FindIndex returns -1 and the duration column
			// goes to index 0 (-1 + 1).
			int endTimeIndex = properties.FindIndex(pd => pd.Name == PropertyNames<ResourceCapacityRecord>.GetPropertyName(r => r.DisplayableEndTime));
			// The session is passed as the display-unit settings, so durations appear in its
			// configured time unit.
			properties.Insert(endTimeIndex + 1, new CapacityPropertyDescriptor(_DravoTraManager));

			if (_DravoTraManager != null)
			{
				// Expression columns follow in the collection's order, after all reflected
				// properties.
				foreach (ResourceCapacityLogExpression expression in _DravoTraManager.GetObjectDefinition().getDataCollection())
				{
					properties.Add(new ExpressionPropertyDescriptor<ResourceCapacityLogExpression, ResourceCapacityRecord>(expression, _DravoTraManager));
				}
			}
			return new PropertyDescriptorCollection(properties.ToArray());
		}

		/// <summary>
		/// No list name is given for any accessor path.
		/// </summary>
		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return null;
		}

		/// <summary>
		/// Explicit interface views return the same items typed as IResourceCapacityRecord.
		/// </summary>
		IResourceCapacityRecord IDorvetecCollection<IResourceCapacityRecord>.this[int index]
		{
			get { return Items[index]; }
		}

		IEnumerator<IResourceCapacityRecord> IEnumerable<IResourceCapacityRecord>.GetEnumerator()
		{
			return new CastingEnumerator<ResourceCapacityRecord, IResourceCapacityRecord>(Items);
		}

		public ILogExpressions RuntimeLogExpressions
		{
			get
			{
				// The session's expression collection is returned only when the license created
				// for its app context allows runtime log expressions; otherwise null.
				if (Schedules.LicenseManager.Create(_DravoTraManager.GetAppContext()).AllowsRuntimeLogExpressions())
				{
					return _DravoTraManager.GetObjectDefinition().getDataCollection();
				}
				return null;
			}
		}

		public IDataExportBindings ExportBindings
		{
			get
			{
				// The state table is exposed only when the license allows export; otherwise null.
				if (Schedules.LicenseManager.Create(_DravoTraManager.GetAppContext()).AllowsExport())
				{
					return _DravoTraManager.GetObjectDefinition().GetStateTable();
				}
				return null;
			}
		}

		public IDataExportResult ExportForInteractive()
		{
			// Exports the object definition's state table with the interactive reason and no
			// add-in cache or export context.
			return _DravoTraManager.GetObjectDefinition().GetStateTable().ExportData(InteractiveExportReason, (IAddInDataCache)null, (IExportContext2)null);
		}

		public IDataExportResult ExportForPlan()
		{
			// Same export as above but with the plan reason.
			return _DravoTraManager.GetObjectDefinition().GetStateTable().ExportData(PlanExportReason, (IAddInDataCache)null, (IExportContext2)null);
		}

		#region Serialization

		public void WriteXml(XmlWriter writer, ItemsDocumentWriter scopeStrings)
		{
			// An empty log writes nothing, not even the wrapper element.
			if (Count == 0)
			{
				return;
			}
			writer.WriteStartElement(LogElementName);
			foreach (ResourceCapacityRecord record in this.Items)
			{
				record.WriteXml(writer);
			}
			writer.WriteEndElement();
		}

		public bool ReadXml(XmlReader reader, XmlReadContext scopeStrings)
		{
			// One conversion context is shared by every record of this read.
			ConversionContext loadContext = new ConversionContext();
			return XmlFormatter.ReadSimpleElement(reader, LogElementName,
					null,
					(flatReader) =>
					{
						// Parsed records are added and reported with true; an element that does
						// not parse yields false.
						ResourceCapacityRecord record = ResourceCapacityRecord.ReadXml(reader, loadContext);
						if (record != null)
						{
							Add(record);
							return true;
						}
						return false;
					});
		}

		#endregion

		/// <summary>
		/// Reflected once for the record type and shared by all logs.
		/// </summary>
		private static readonly PropertyDescriptorCollection Properties = TypeDescriptor.GetProperties(typeof(ResourceCapacityRecord));

		/// <summary>
		/// Read-only duration column; closed records show their length, open records show an empty
		/// cell.
		/// </summary>
		private class CapacityPropertyDescriptor : DurationPropertyDescriptor
		{
			public CapacityPropertyDescriptor(IStatisticsSettings pDisplayUnitTypeManager)
				: base(pDisplayUnitTypeManager)
			{
			}

			public override Type ComponentType
			{
				get { return typeof(ResourceCapacityRecord); }
			}

			/// <summary>
			/// Returns null for any component that is not a ResourceCapacityRecord and for a record
			/// still open.
			/// </summary>
			public override object GetValue(object component)
			{
				ResourceCapacityRecord record = component as ResourceCapacityRecord;
				if (record != null && record.HasEndTime)
				{
					return record.GetDuration(log);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Layout: the integer 257, time zero via DateTime.ToBinary, the expression count as Int16,
		/// each expression name, then the record count and each record. Records write their results
		/// against allSrcExpressions, so the header and body must use the same list.
		/// </summary>
		public void WriteBinary(BinaryWriter writer, ResourceCapacityLogExpressionList allSrcExpressions)
		{
			//version
			writer.Write(257);
			//header
			writer.Write(_TimeZeroTime.ToBinary());
			// Convert.ToInt16 throws OverflowException when there are more than 32767 expressions.
			writer.Write(System.Convert.ToInt16(allSrcExpressions.Count));
			foreach (ResourceCapacityLogExpression c in allSrcExpressions)
			{
				writer.Write(c.GetExpressionName());
			}
			// body
			writer.Write(this.Count);
			foreach (ResourceCapacityRecord record in this.Items)
			{
				record.WriteBinary(writer, allSrcExpressions);
			}
		}

		/// <summary>
		/// Reads what WriteBinary writes through TableReader.ReadCounterRecords. The header
		/// callback sets time zero and the factory builds each record from its fixed fields. The
		/// column callback maps each stored value onto an expression found by name through
		/// IsSameIgnoreCaseAlt.
		/// </summary>
		internal void ReadBinary(BinaryReader reader, IStatisticsSettings displayUnitTypeManager, ResourceCapacityLogExpressionList logExpressions, bool createMissingColumns = false)
		{
			ConversionContext loadContext = new ConversionContext();
			foreach (var newRecord in TableReader.ReadCounterRecords<ResourceCapacityRecord>(reader,
				// header
				timeZero => _TimeZeroTime = timeZero,
				(startTime, endTime, resourceId, resourceName, capacityScheduled, capacityAllocated, capacityUtilized) => new ResourceCapacityRecord(resourceId,
										resourceName,
										capacityScheduled,
										capacityAllocated,
										capacityUtilized,
										startTime,
										endTime,
										loadContext),

				(record, columnName, columnDataFormat, valAsDouble, valAsLong, valAsString) =>
				{
					// With no expression list, stored expression values are read but dropped.
					if (logExpressions != null)
					{
						var column = logExpressions.Find(ce => StringExtensions.IsSameIgnoreCaseAlt(ce.GetExpressionName(), columnName));
						// Unknown columns are skipped unless createMissingColumns is set. Then a
						// new expression named after the column, with its data format, is added to
						// the list so later records match it too.
						if (column == null && createMissingColumns)
						{
							column = new ResourceCapacityLogExpression(null);
							column.SetExpressionName(columnName);
							column.DataFormat = columnDataFormat;
							logExpressions.Add(column);
						}
						if (column != null)
						{
							LogExpressionBase.IExpressionValue val = LogExpressionBase.CreateValue(columnDataFormat, valAsDouble, valAsLong, valAsString);
							record.ExpressionValues.StoreResult(column, val);
						}
					}
				},
				null,
				null))
			{
				// Add goes through InsertItem, which links each record to this log.
				Add(newRecord);
			}
		}
	}
}
