/*
 * Records material usage rows and presents them as a bindable log that can be saved and loaded. A
 * MaterialUsageRecord is either built during a run, where it evaluates the view-settings
 * expressions against a pooled run space, or rebuilt from a stream by MaterialUsageLog.LoadFrom;
 * on both paths its strings pass through the conversion context. MaterialUsageLog sets itself as
 * each record's owner on insert, which lets records compute TimeOffset and look up expressions by
 * column name. It follows the view settings list and elementPublisherI to add, change or delete
 * expression columns and their stored values. SaveTo writes a header and then has each record
 * write its own row.
 */
using Dorvetec.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace PeriodicStatistics
{
	using App.Experiments;

	using App.Inventory;

	using ComponentExtensions;

	using Descriptors;

	using Experimentation;

	using LogExpressions;

	using PropertyGrid;

	using Properties2;

	using Resources2;

	using Schedules;

	using Scheduling;

	using GalteZa;
	using GalteZa.Extensions;
	using Storage;
	using Textures;
	using PooledRunSpace = DataTable2.PooledRunSpace;

	/// <summary>
	/// Only the owning log and the contents of the expression result store change after
	/// construction.
	/// </summary>
	class MaterialUsageRecord : IMaterialUsageRecord, IRuntimeLogRecord, IExpressionEvaluator<MaterialUsageLogExpression>
	{
		readonly DateTime time;
		readonly string materialName;
		readonly string lotId, entityId;
		readonly string entityName, siteId, siteName;
		readonly int taskId;
		readonly string bomGroupName, bomName, componentId;
		readonly double quantity, stockLevel, lotStockLevel;
		/// <summary>
		/// Set by MaterialUsageLog.InsertItem and null until the record is added to a log.
		/// TimeOffset and GetLogExpressionValue depend on it.
		/// </summary>
		MaterialUsageLog log;
		/// <summary>
		/// Holds one value per expression. It is filled at construction or by LoadFrom and edited
		/// by the log's expression handlers.
		/// </summary>
		readonly LogExpressionResultStore<MaterialUsageLogExpression, MaterialUsageLogExpressions> expressionValues = new LogExpressionResultStore<MaterialUsageLogExpression, MaterialUsageLogExpressions>();

		/// <summary>
		/// Every string goes through ApplyTransform with the shared context. siteId and siteName
		/// become "" when the transform yields null; the other strings may stay null.
		/// </summary>
		public MaterialUsageRecord(DateTime time, string materialName, string lotId, string entityId,
			string entityName, string siteId, string siteName, int taskId,
			string bomGroupName, string bomName, string componentId, double quantity,
			double stockLevel, double lotStockLevel, ConversionContext context)
		{
			this.time = time;
			this.materialName = Support.StringExtensions.ApplyTransform(materialName, context);
			this.lotId = Support.StringExtensions.ApplyTransform(lotId, context); this.entityId = Support.StringExtensions.ApplyTransform(entityId, context);
			this.entityName = Support.StringExtensions.ApplyTransform(entityName, context); this.siteId = Support.StringExtensions.ApplyTransform(siteId, context) ?? "";
			this.siteName = Support.StringExtensions.ApplyTransform(siteName, context) ?? "";
			this.taskId = taskId;
			this.bomGroupName = Support.StringExtensions.ApplyTransform(bomGroupName, context); this.bomName = Support.StringExtensions.ApplyTransform(bomName, context);
			this.componentId = Support.StringExtensions.ApplyTransform(componentId, context);
			this.quantity = quantity; this.stockLevel = stockLevel; this.lotStockLevel = lotStockLevel;
		}

		/// <summary>
		/// Material name comes from the inventory's hierarchical name, and site id and name come
		/// from the site's hierarchical name and display path. A null site yields "" for both
		/// through the constructor above.
		/// </summary>
		internal MaterialUsageRecord(ObjectRunSpace objectRunSpace, DateTime time, Definitions.TokenRunSpace2 tokenRunSpace, ObjectRunSpace associatedObject, InventoryRunSpace inventoryRunSpace, FixedObjectRunSpace siteObjectRunSpace, ElementRunSpace element,
			string lotId, string entityId, string entityName, int taskId,
			string bomGroupName, string bomName, string componentId, double quantity, double stockLevel, double lotStockLevel,
			MaterialUsageLogExpressions expressions, ConversionContext context) : this(time,
				inventoryRunSpace.HierarchicalName, lotId, entityId, entityName,
				siteObjectRunSpace?.HierarchicalName, ((ElementRunSpace)siteObjectRunSpace)?.GetDisplayPath(), taskId,
				bomGroupName, bomName, componentId, quantity, stockLevel, lotStockLevel, context)
		{
			// The pooled run space is built from site, inventory, object and the token's table row
			// references (null when there is no token). It goes back to the pool when the using
			// block ends, after evaluation.
			using (PooledRunSpace pooledRunSpace = objectRunSpace.GetRunContext().GetTokenRunSpacePool().Acquire(siteObjectRunSpace, inventoryRunSpace, objectRunSpace, tokenRunSpace?.tableRowReferences))
			{
				// When the run context excludes material or inventory from these evaluations, the
				// element is dropped and expressions are evaluated without it.
				if (objectRunSpace?.GetRunContext().IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations() == false)
					element = null;
				// Evaluates every expression in the collection, with the evaluation type left at
				// its default.
				expressionValues.EvaluateAll(default(LogExpressionEvaluationType), expressions, objectRunSpace, null, associatedObject, pooledRunSpace, element);
			}
		}

		internal void SetOwner(MaterialUsageLog owner) => log = owner;

		[DisplayName("Time")]
		[Obfuscation(Exclude = true)]
		public DateTime Time => time;

		[DisplayName("Material")]
		[Obfuscation(Exclude = true)]
		public string MaterialName => materialName;

		[DisplayName("Lot Id")]
		[Obfuscation(Exclude = true)]
		public string LotId => lotId;

		[DisplayName("Entity Id")]
		[Obfuscation(Exclude = true)]
		public string EntityId => entityId;

		[DisplayName("Entity")]
		[Obfuscation(Exclude = true)]
		public string EntityName => entityName;

		[DisplayName("Site Id")]
		[Obfuscation(Exclude = true)]
		public string SiteId => siteId;

		[DisplayName("Site")]
		[Obfuscation(Exclude = true)]
		public string SiteName => siteName;

		[DisplayName("Task Id")]
		[Obfuscation(Exclude = true)]
		public int TaskId => taskId;

		[DisplayName("BOM Group")]
		[Obfuscation(Exclude = true)]
		public string BOMGroupName => bomGroupName;

		[DisplayName("BOM")]
		[Obfuscation(Exclude = true)]
		public string BOMName => bomName;

		[DisplayName("Component Id")]
		[Obfuscation(Exclude = true)]
		public string ComponentId => componentId;

		[DisplayName("Quantity")]
		[Obfuscation(Exclude = true)]
		public double Quantity => quantity;

		[DisplayName("Stock Level")]
		[Obfuscation(Exclude = true)]
		public double StockLevel => stockLevel;

		[DisplayName("Lot Stock Level")]
		[Obfuscation(Exclude = true)]
		public double LotStockLevel => lotStockLevel;

		[ColumnOptions(Visible = false)]
		[Obfuscation(Exclude = true)]
		public double TimeOffset => log == null || log.GetStartTime() == DateTime.MinValue ? default : (time - log.GetStartTime()).TotalHours;

		[Browsable(false)]
		public LogExpressionResultStore<MaterialUsageLogExpression, MaterialUsageLogExpressions> ExpressionValues => expressionValues;

		public object GetExpressionValue(MaterialUsageLogExpression expression, IStatisticsSettings settings) => expressionValues.GetResultValue(expression, settings, true);

		/// <summary>
		/// Looks the column name up case-insensitively in the view settings of the owning log's
		/// session, so the record must already be in a log. An unknown name gives null and a null
		/// name throws.
		/// </summary>
		object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
		{
			if (columnName == null)
				throw new ArgumentNullException(nameof(columnName));
			MaterialUsageLogExpression expression = log.GetContext().GetObjectDefinition().getViewSettings().Find(e => string.Compare(e.GetExpressionName(), columnName, true) == 0);
			return expression == null ? null : expressionValues.GetResultValue(expression, null, true);
		}

		/// <summary>
		/// The field order must match the factory parameters used in MaterialUsageLog.LoadFrom, and
		/// expression results come last in the collection's order. materialName, lotId, entityId
		/// and entityName have no "" fallback, and BinaryWriter.Write throws on a null string.
		/// </summary>
		internal void WriteTo(BinaryWriter writer, MaterialUsageLogExpressions expressions)
		{
			writer.Write(257);
			writer.Write(time.ToBinary());
			writer.Write(materialName);
			writer.Write(lotId); writer.Write(entityId);
			writer.Write(entityName); writer.Write(siteId ?? ""); writer.Write(siteName ?? "");
			writer.Write(taskId);
			writer.Write(bomGroupName ?? ""); writer.Write(bomName ?? ""); writer.Write(componentId ?? "");
			writer.Write(quantity); writer.Write(stockLevel); writer.Write(lotStockLevel);
			expressionValues.WriteResults(writer, expressions);
		}
	}

	/// <summary>
	/// Exposes the material usage rows to grids, with expression columns that follow the
	/// definition's view settings.
	/// </summary>
	class MaterialUsageLog : BindingList<MaterialUsageRecord>, IMaterialUsageLog, ITypedList
	{
		readonly ModelSession session;
		/// <summary>
		/// Updated when an experiment is added or when LoadFrom reads a stored value. Records
		/// subtract it in TimeOffset.
		/// </summary>
		DateTime startTime;

		static readonly PropertyDescriptorCollection itemProperties = TypeDescriptor.GetProperties(typeof(MaterialUsageRecord));

		/// <summary>
		/// True when the license allows export or is active or trial. Otherwise it depends on
		/// IsSavedUnderPaidLicense, and it is false when there is no project.
		/// </summary>
		public static bool IsExportEnabled(LicenseManager license, ProjectInfo projDef) => (license.AllowsExport() || license.IsActiveOrTrial()) ? true : projDef?.IsSavedUnderPaidLicense() ?? false;

		// For DevExpress data binding
		[Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
		public MaterialUsageLog() : this(null)
		{
		}

		/// <summary>
		/// With a null session nothing is subscribed. skipSubscriptions drops only the expression
		/// subscriptions and keeps the start-time handler.
		/// </summary>
		public MaterialUsageLog(ModelSession session, bool skipSubscriptions = false)
		{
			this.session = session;
			if (this.session != null)
				this.session.AddExperimentAddedHandler(UpdateStartTime);

			if (!skipSubscriptions && this.session != null && this.session.GetObjectDefinition() != null)
			{
				this.session.GetObjectDefinition().getViewSettings().ListChanged += OnLogExpressionsListChanged;
				this.session.GetObjectDefinition().elementPublisherI.AddInsertedHandler(OnLogExpressionInserted);
				this.session.GetObjectDefinition().elementPublisherI.AddChangedHandler(OnLogExpressionRemoved);
			}
		}

		public ModelSession GetContext() => session;

		/// <summary>
		/// Reacts only to ItemChanged, where OldIndex locates the edited expression in the view
		/// settings. Records drop results that the edited property resets, then grids are told that
		/// the column changed.
		/// </summary>
		void OnLogExpressionsListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.ItemChanged)
			{
				MaterialUsageLogExpression expression = session.GetObjectDefinition().getViewSettings()[e.OldIndex];
				foreach (MaterialUsageRecord record in this)
					record.ExpressionValues.RemoveResultIfReset(expression, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
				OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<MaterialUsageLogExpression, MaterialUsageRecord>(expression, session)));
			}
		}

		/// <summary>
		/// Writes values carried in the event's second value back into the records before the new
		/// column is announced.
		/// </summary>
		void OnLogExpressionInserted(object sender, LogExpressionEventSource<MaterialUsageLogExpression>.ItemEventArgs e)
		{
			LogExpressionBase.ApplyStoredValues(e.GetSecondValue(), this, (record, value) => record.ExpressionValues.StoreResultUntyped(e.GetItem(), value));
			OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<MaterialUsageLogExpression, MaterialUsageRecord>(e.GetItem(), session)));
		}

		/// <summary>
		/// Collects each record's current value into the event's second value before removing it,
		/// so a later insert can restore them. The column is then reported deleted.
		/// </summary>
		void OnLogExpressionRemoved(object sender, LogExpressionEventSource<MaterialUsageLogExpression>.ItemEventArgs e)
		{
			e.SetSecondValue(LogExpressionBase.CollectValues(this, record => Tuple.Create(record.ExpressionValues.TryGetResult(e.GetItem(), out LogExpressionBase.IExpressionValue value), value), e.GetSecondValue()));
			foreach (MaterialUsageRecord record in this)
				record.ExpressionValues.RemoveResult(e.GetItem());
			OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<MaterialUsageLogExpression, MaterialUsageRecord>(e.GetItem(), session)));
		}

		/// <summary>
		/// Copies the start time from the session's run settings whenever an experiment is added.
		/// </summary>
		void UpdateStartTime(object sender, EventArgs e)
		{
			if (session != null)
				startTime = session.GetRunSettings().StartTime;
		}

		internal DateTime GetStartTime() => startTime;

		/// <summary>
		/// The owner is set before the base insert raises ItemAdded, so listeners see TimeOffset
		/// and expression lookups already working.
		/// </summary>
		protected override void InsertItem(int index, MaterialUsageRecord item)
		{
			item.SetOwner(this);
			base.InsertItem(index, item);
		}

		/// <summary>
		/// Raises a Reset ListChanged so bound controls reread everything.
		/// </summary>
		internal void RefreshBindings()
		{
			ResetBindings();
		}

		/// <summary>
		/// Layout: int 257, start time as ToBinary, expression count as Int16, each expression
		/// name, record count, then each row. Convert.ToInt16 throws OverflowException above 32767
		/// expressions.
		/// </summary>
		public void SaveTo(BinaryWriter writer, MaterialUsageLogExpressions expressions)
		{
			writer.Write(257);
			writer.Write(startTime.ToBinary());
			writer.Write(Convert.ToInt16(expressions.Count));
			foreach (MaterialUsageLogExpression expression in expressions)
				writer.Write(expression.GetExpressionName());
			writer.Write(Count);
			foreach (MaterialUsageRecord record in Items)
				record.WriteTo(writer, expressions);
		}

		/// <summary>
		/// The reader's callbacks set the start time, build each record with one shared context,
		/// and store each saved expression value. base.Add goes through InsertItem, so every loaded
		/// record gets this log as its owner.
		/// </summary>
		internal void LoadFrom(BinaryReader reader, IStatisticsSettings settings, MaterialUsageLogExpressions expressions, bool addMissing = false)
		{
			ConversionContext context = new();
			foreach (MaterialUsageRecord loaded in TableReader.ReadEntityRecords<MaterialUsageRecord>(reader,
				time => startTime = time,
				(time, materialName, lotId, entityId, entityName, siteId, siteName, taskId, bomGroupName, bomName, componentId, quantity, stockLevel, lotStockLevel) =>
					new MaterialUsageRecord(time, materialName, lotId, entityId, entityName, siteId, siteName, taskId, bomGroupName, bomName, componentId, quantity, stockLevel, lotStockLevel, context),
				(record, name, format, number, integer, text) =>
				{
					if (expressions != null)
					{
						// Names match with IsSameIgnoreCaseAlt. A null collection drops every
						// expression value.
						MaterialUsageLogExpression expression = expressions.Find(e => StringExtensions.IsSameIgnoreCaseAlt(e.GetExpressionName(), name));
						// Example: a saved column "Scrap" with no matching expression is skipped
						// unless addMissing is set. In that case one expression named Scrap with
						// the saved format is added, and later rows reuse it.
						if (expression == null && addMissing)
						{
							expression = new MaterialUsageLogExpression(null);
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

		/// <summary>
		/// When the grid asks for a Color property's children, returns none. Otherwise returns the
		/// static record columns, then one descriptor per view-settings expression, or only the
		/// static columns when there is no session.
		/// </summary>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			if (listAccessors != null && listAccessors.Length != 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(Color)))
				return PropertyDescriptorCollection.Empty;

			List<PropertyDescriptor> properties = new();
			foreach (PropertyDescriptor property in itemProperties)
				properties.Add(property);
			if (session != null)
				foreach (MaterialUsageLogExpression expression in session.GetObjectDefinition().getViewSettings())
					properties.Add(new ExpressionPropertyDescriptor<MaterialUsageLogExpression, MaterialUsageRecord>(expression, session));
			return new(properties.ToArray());
		}
		public string GetListName(PropertyDescriptor[] listAccessors) => null;

		/// <summary>
		/// The concrete enumerator serves as the interface enumerator through IEnumerator&lt;T&gt;
		/// covariance.
		/// </summary>
		IEnumerator<IMaterialUsageRecord> IEnumerable<IMaterialUsageRecord>.GetEnumerator() => this.GetEnumerator();
		IMaterialUsageRecord IDorvetecCollection<IMaterialUsageRecord>.this[int index] => this[index];

		/// <summary>
		/// Returns the view settings with no license check, unlike ExportBindings.
		/// </summary>
		public ILogExpressions RuntimeLogExpressions => session.GetObjectDefinition().getViewSettings();

		/// <summary>
		/// Null unless the license allows export. The two export methods below call the route table
		/// without this check.
		/// </summary>
		public IDataExportBindings ExportBindings => !LicenseManager.Create(session.GetAppContext()).AllowsExport() ? null : session.GetObjectDefinition().GetRouteTable();
		public IDataExportResult ExportForInteractive() => session.GetObjectDefinition().GetRouteTable().Export(TableExportReason.Interactive, null, null);
		public IDataExportResult ExportForPlan() => session.GetObjectDefinition().GetRouteTable().Export(TableExportReason.Plan, null, null);
	}
}
