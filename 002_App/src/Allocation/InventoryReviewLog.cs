/*
 * Keeps the inventory review records of a run in a bindable list, with grid columns that follow
 * the task settings' log expressions. The constructor subscribes to the session's experiment-added
 * event, which refreshes the start time. It also subscribes to the expression list and to
 * elementPublisherJ, whose callbacks clear, collect or restore each record's stored expression
 * values and then raise property-descriptor events. GetItemProperties builds the columns from the
 * record type plus one descriptor per expression. SaveTo and LoadFrom move the log to and from a
 * binary stream.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;

namespace Allocation
{
	using App.Experiments;

	using ComponentExtensions;

	using Descriptors;

	using Experimentation;

	using PropertyGrid;

	using Properties2;

	using Schedules;

	using Scheduling;

	using GalteZa;
	using GalteZa.Extensions;

	/// <summary>
	/// BindingList raises ListChanged on inserts and resets for bound grids, and ITypedList lets
	/// the grid ask for a column set that includes the runtime expressions.
	/// </summary>
	class InventoryReviewLog : BindingList<InventoryReviewRecord>, IInventoryReviewLog, ITypedList
	{
		readonly ModelSession session;
		/// <summary>
		/// Read by records through GetStartTime. It stays at its default until an experiment is
		/// added or LoadFrom reads a stored value.
		/// </summary>
		DateTime startTime;

		// For DevExpress data binding
		[Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
		public InventoryReviewLog() : this(null)
		{
		}

		/// <summary>
		/// With a null session nothing is subscribed. skipSubscriptions drops only the expression
		/// subscriptions; the start-time handler is still added.
		/// </summary>
		public InventoryReviewLog(ModelSession session, bool skipSubscriptions = false)
		{
			this.session = session;
			if (this.session != null)
				this.session.AddExperimentAddedHandler(UpdateStartTime);

			if (!skipSubscriptions && this.session != null && this.session.GetObjectDefinition() != null)
			{
				this.session.GetObjectDefinition().getTaskSettings().ListChanged += OnLogExpressionsListChanged;
				this.session.GetObjectDefinition().elementPublisherJ.AddInsertedHandler(OnLogExpressionInserted);
				this.session.GetObjectDefinition().elementPublisherJ.AddChangedHandler(OnLogExpressionRemoved);
			}
		}

		public ModelSession GetContext() => session;

		/// <summary>
		/// Reacts only to ItemChanged, where OldIndex locates the edited expression in the task
		/// settings. Each record drops its result if the edited property (named by the descriptor,
		/// or null) resets it, then grids are told that the column changed.
		/// </summary>
		void OnLogExpressionsListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.ItemChanged)
			{
				InventoryReviewLogExpression expression = session.GetObjectDefinition().getTaskSettings()[e.OldIndex];
				foreach (InventoryReviewRecord record in this)
					record.ExpressionValues.RemoveResultIfReset(expression, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
				OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<InventoryReviewLogExpression, InventoryReviewRecord>(expression, session)));
			}
		}

		/// <summary>
		/// Values carried in the event's second value are written back into the matching records
		/// before the column is announced, so the new column shows them at once.
		/// </summary>
		void OnLogExpressionInserted(object sender, LogExpressionEventSource<InventoryReviewLogExpression>.ItemEventArgs e)
		{
			LogExpressionBase.ApplyStoredValues(e.GetSecondValue(), this, (record, value) => record.ExpressionValues.StoreResultUntyped(e.GetItem(), value));
			OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<InventoryReviewLogExpression, InventoryReviewRecord>(e.GetItem(), session)));
		}

		/// <summary>
		/// Each record's current value for the expression is collected into the event's second
		/// value, together with what it already held, before the results are removed. This lets the
		/// inserted handler reapply them later.
		/// </summary>
		void OnLogExpressionRemoved(object sender, LogExpressionEventSource<InventoryReviewLogExpression>.ItemEventArgs e)
		{
			e.SetSecondValue(LogExpressionBase.CollectValues(this, record => Tuple.Create(record.ExpressionValues.TryGetResult(e.GetItem(), out LogExpressionBase.IExpressionValue value), value), e.GetSecondValue()));
			foreach (InventoryReviewRecord record in this)
				record.ExpressionValues.RemoveResult(e.GetItem());
			OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<InventoryReviewLogExpression, InventoryReviewRecord>(e.GetItem(), session)));
		}

		void UpdateStartTime(object sender, EventArgs e)
		{
			startTime = session.GetRunSettings().StartTime;
		}

		internal DateTime GetStartTime()
		{
			return startTime;
		}

		/// <summary>
		/// The log is attached before the base insert because the base raises ItemAdded, so
		/// listeners see a record already linked to this log.
		/// </summary>
		protected override void InsertItem(int index, InventoryReviewRecord item)
		{
			item.AttachLog(this);
			base.InsertItem(index, item);
		}

		/// <summary>
		/// Raises a Reset ListChanged so bound controls reread every row and column.
		/// </summary>
		internal void RefreshBindings()
		{
			ResetBindings();
		}

		// For setting up data grids

		static readonly PropertyDescriptorCollection itemProperties = TypeDescriptor.GetProperties(typeof(InventoryReviewRecord));

		/// <summary>
		/// Returns the static record properties first, then one descriptor per task-settings
		/// expression in list order. With a null session only the static ones are returned.
		/// </summary>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			// When the grid asks for the children of a Color property, an empty set stops it
			// expanding the color's own members.
			if (listAccessors != null && listAccessors.Length != 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(Color)))
				return PropertyDescriptorCollection.Empty;

			List<PropertyDescriptor> properties = new();
			foreach (PropertyDescriptor property in itemProperties)
				properties.Add(property);
			if (session != null)
				foreach (InventoryReviewLogExpression expression in session.GetObjectDefinition().getTaskSettings())
					properties.Add(new ExpressionPropertyDescriptor<InventoryReviewLogExpression, InventoryReviewRecord>(expression, session));
			return new(properties.ToArray());
		}
		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return null;
		}

		GalteZa.IInventoryReviewRecord GalteZa.IDorvetecCollection<GalteZa.IInventoryReviewRecord>.this[int index] => this[index];
		IEnumerator<IInventoryReviewRecord> IEnumerable<IInventoryReviewRecord>.GetEnumerator() => this.GetEnumerator();

		/// <summary>
		/// Null when the license disallows runtime log expressions.
		/// </summary>
		public ILogExpressions RuntimeLogExpressions => !LicenseManager.Create(session.GetAppContext()).AllowsRuntimeLogExpressions() ? null : session.GetObjectDefinition().getTaskSettings();

		/// <summary>
		/// Null unless the license allows export. The two export methods below call the value table
		/// without this check.
		/// </summary>
		public IDataExportBindings ExportBindings => !LicenseManager.Create(session.GetAppContext()).AllowsExport() ? null : session.GetObjectDefinition().GetValueTable();
		public IDataExportResult ExportForInteractive() => session.GetObjectDefinition().GetValueTable().ExportData(TableExportReason.Interactive, null, null);
		public IDataExportResult ExportForPlan() => session.GetObjectDefinition().GetValueTable().ExportData(TableExportReason.Plan, null, null);

		/// <summary>
		/// Layout: int 257, start time as ToBinary, expression count as Int16, each expression
		/// name, record count, then each record in list order. Convert.ToInt16 throws
		/// OverflowException above 32767 expressions.
		/// </summary>
		public void SaveTo(BinaryWriter writer, InventoryReviewLogExpressions expressions)
		{
			writer.Write(257);
			writer.Write(startTime.ToBinary());
			writer.Write(Convert.ToInt16(expressions.Count));
			foreach (InventoryReviewLogExpression expression in expressions)
				writer.Write(expression.GetExpressionName());
			writer.Write(Count);
			foreach (InventoryReviewRecord record in Items)
				record.WriteBinary(writer, expressions);
		}

		/// <summary>
		/// TableReader calls back to set the start time, to build each record and to hand over each
		/// stored expression value. Records are appended through base.Add, so InsertItem attaches
		/// each one to this log.
		/// </summary>
		internal void LoadFrom(BinaryReader reader, IStatisticsSettings settings, InventoryReviewLogExpressions expressions, bool addMissing = false)
		{
			ConversionContext context = new();
			foreach (InventoryReviewRecord loaded in TableReader.ReadProbabilityRecords<InventoryReviewRecord>(reader,
				time => startTime = time,
				(time, text1, text2, text3, value1, value2, value3, value4, value5, optional1, optional2, optional3, optional4, optional5, value6) =>
					new InventoryReviewRecord(time, text1, text2, text3, value1, value2, value3, value4, value5, optional1, optional2, optional3, optional4, optional5, value6, context),
				(record, name, format, number, integer, text) =>
				{
					if (expressions != null)
					{
						// Names are matched with IsSameIgnoreCaseAlt. With a null collection every
						// expression value is dropped.
						InventoryReviewLogExpression expression = expressions.Find(e => StringExtensions.IsSameIgnoreCaseAlt(e.GetExpressionName(), name));
						// Example: a stored column "Cost" with no matching expression is skipped
						// unless addMissing is set. In that case one expression named Cost with
						// the stored format is added, and later records find it by name.
						if (expression == null && addMissing)
						{
							expression = new InventoryReviewLogExpression(null);
							expression.SetExpressionName(name);
							expression.DataFormat = format;
							expressions.Add(expression);
						}
						if (expression != null)
						{
							LogExpressionBase.IExpressionValue value = LogExpressionBase.CreateValue(format, number, integer, text);
							record.ExpressionValues.StoreResult(expression, value);
						}
					}
				},
				null, null))
				base.Add(loaded);
		}
	}
}
