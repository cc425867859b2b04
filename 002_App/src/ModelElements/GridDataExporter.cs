using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using App.Collections;
using Constraints;
using Localization;
using ModelHelpers;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using ReplicationRunner;
using GalteZa;
using GalteZa.Extensions;
using Storage;
using Tables;
using Xml;

namespace ModelElements
{
	/// <summary>
	/// Grid data connector that passes its table data to an external exporter AddIn, allowing it to interact with custom external targets.
	/// </summary>
	internal class GridDataExporter : ImporterItem, IExportDataConnector
	{
		/// <summary>
		/// Add-In created that will process the data for this object.
		/// </summary>
		/// <remarks>
		/// May be null, for instance when the add-in is missing.
		/// </remarks>
		private readonly GridDataExporterEntry definition;

		/// <summary>
		/// Unique ID of our add-in - even if the add-in is missing, is preserved in project save/load loops.
		/// </summary>
		private readonly Guid definitionId;

		/// <summary>
		/// Name of the connector, when saved - is restored if the add-in is missing and then later added.
		/// </summary>
		[SuppressMessage("CodeQuality", "IDE0052:Remove unread private members", Justification = "Restored for save if addin missing during replication run")]
		private string definitionName;

		/// <summary>
		/// Exporter instance created from our Add-In definition.
		/// </summary>
		private readonly IGridDataExporter exporter;

		/// <summary>
		/// Element name used when saving and loading this object.
		/// </summary>
		private const string ElementName = "GridDataExporter";

		public GridDataExporterEntry GetDefinition()
		{
			return definition;
		}

		/// <summary>
		/// Create a new exporter for the add-in found by its definition guid.
		/// </summary>
		public GridDataExporter(Guid instanceGuid, ObjectDefinition tab, ServiceContainer project) : this(GridDataExporterEntry.Find(instanceGuid, project), instanceGuid, tab, project)
		{
		}

		/// <summary>
		/// Create a new exporter based on the definition passed in (if any), with the passed in definition-guid (probably as passed to the previous constructor, but this is the missing files restore constructor).
		/// </summary>
		/// <param name="addInDefinition">Add-In Definition Interface</param>
		/// <param name="definitionGuid">Addin or old object guidn ID</param>
		/// <param name="tab">Dorvetec World Table object to wrap.</param>
		/// <param name="project">Project</param>
		public GridDataExporter(GridDataExporterEntry addInDefinition, Guid definitionGuid, ObjectDefinition tab, ServiceContainer project) : base(tab, project)
		{
			// The add-in's own ID wins when it is present, and the passed-in guid is used
			// otherwise. This way a missing add-in keeps the ID it was saved with, and a later
			// save writes that same ID back.
			definitionId = addInDefinition?.Definition.UniqueID ?? definitionGuid;
			definition = addInDefinition;

			definitionName = GetDefinition()?.ExporterName;

			// The exporter is null whenever the definition is null. Every later call goes through
			// "exporter?.", so a missing add-in yields null results instead of throwing.
			exporter = GetDefinition()?.CreateExporter(new EmptyExporterContext());

			// With no definition, the schema passed here is null; any user values are expected to
			// be restored from XML afterwards.
			SetUserPropertyValues(CreateUserPropertyValues(GetDefinition()?.Schema));
		}

		protected override void AddBindingToTable(BoundTable binding)
		{
			binding.AddExportBinding(this);
		}

		public override GridDataSchema Schema => GetDefinition()?.Schema ?? GridDataSchema.Default;

		protected override void OnNameChanged(string value)
		{
			Context.RenameGridDataExporter(this, value);
			base.OnNameChanged(value);
		}

		/// <summary>
		/// <see cref="GalteZa.Extensions.IGridDataExporter.GetDataSummary(IGridDataSummaryContext)"/>
		/// </summary>
		public override string GetSummary(string existingSummary, IGridDataOverallSettings commonSettings)
		{
			try
			{
				// Summary requests get FileServices built only from the context, with no
				// replication tables or data folder.
				FileServices fileServices = new FileServices(GetContext(), null, null, null);
				return exporter?.GetDataSummary(new GridDataSummaryContext(existingSummary, commonSettings, fileServices));
			}
			catch (Exception ex)
			{
				// Any exception from the add-in is turned into the summary text, so displaying a
				// summary never throws.
				return "Error getting summary: " + ex.Message;
			}
		}

		public override string Group => ResourceStrings.GridDataExporterDescriptorGroup();

		/// <summary>
		/// See if the reason is one we want a callback for in our object export routine, for which we'll call <see cref="CreateRecords"/>.
		/// </summary>
		/// <param name="reason">Export reason</param>
		/// <returns>True if this data export can save data during the run, and we can safely give the connector what it asked for.</returns>
		public static bool ShouldExportData(TableExportReason reason)
		{
			// Only the add-record and change-record reasons, whether from the table, a load or an
			// entity object, ask for a callback. Every other reason returns false.
			return reason switch
			{
				TableExportReason.AddRecordTable or TableExportReason.AddRecordLoad or TableExportReason.AddRowFromEntityObject
				or TableExportReason.ChangeRecordTable or TableExportReason.ChangeRecordLoad or TableExportReason.ChangeRowFromEntityObject
					=> true,
				_ => false
			};
		}

		/// <summary>
		/// Rewrapper for records, that allows permitting columns and callback-based rows.
		/// </summary>
		/// <param name="table">Wrapped table.</param>
		/// <param name="reason">Request to get records for (full?incremental?file?)</param>
		/// <param name="alternateRecords">Optionally a function to populate the Records propety on the object with a
		/// call to the function search on the columns we pass to it - this allows UI thread safety calls etc.</param>
		internal static IGridDataExportRecords CreateRecords(BoundTable table, TableExportReason reason, Func<IEnumerable<IGridDataExportColumnInfo>, IEnumerable<IGridDataExportRecord>> alternateRecords)
		{
			return new ExportRecords(table, reason, alternateRecords);
		}

		/// <summary>
		/// For internal use - see <see cref="ExportTable"/> instead.
		/// </summary>
		/// <param name="dataTable">Table to export</param>
		/// <param name="cache_onrun">The unique addIn's Replication Level Cache</param>
		/// <param name="cache_session">The shared session cache.</param>
		/// <param name="filesvcs">File services</param>
		private OpenExportDataResult OpenExport(ITableBindingManager dataTable, IAddInDataCache cache_onrun, IAddInDataCache cache_session, IFileServices filesvcs, TableExportReason reason, GridDataExportType type, IExportContext2 scrrcType, IGridDataOpenExportReplicationContext replication)
		{
			// The project name comes through a null-conditional chain, so the add-in may receive
			// null here.
			var session = new OpenExportContext(new GridDataOverallSettings(dataTable, this, null, reason, false, scrrcType), dataTable, dataTable.Name, dataTable.Parent.Coordinator?.Project?.FileName, reason, type, cache_onrun, cache_session, filesvcs, replication);
			return exporter?.OpenData(session);
		}

		/// <summary>
		/// Call the object this object invokes to process export (such as writing to a database)
		/// </summary>
		/// <param name="dataTable">Table to export</param>
		/// <param name="reason">Reason to export</param>
		/// <param name="exportType">Export Type (All vs Incremental)</param>
		/// <param name="cache_session">Replication Cache</param>
		/// <param name="sessionType">Current run type</param>
		public ExportResult ExportTable(ITableBindingManager dataTable, TableExportReason reason, GridDataExportType exportType, IAddInDataCache cache_session, IExportContext2 sessionType, IGridDataOpenExportReplicationContext context = null, IReplicationContext dataTablesForScriptExport = null, string exportScriptDataFolder = null, Action<string> showAllocationInfo = null)
		{
			return ExportTableCore(dataTable, dataTable.Parent, dataTable.Name, reason, exportType, cache_session, sessionType, OpenExport, context, dataTablesForScriptExport, exportScriptDataFolder, showAllocationInfo);
		}

		/// <summary>
		/// Export from a table through the object we're invoking.
		/// </summary>
		/// <param name="dataTable">Item to export</param>
		/// <param name="tab">Parent world table (which isn't a argument to this object, as it has its own wrapper)</param>
		/// <param name="name">Name of the item to export</param>
		/// <param name="reason">Export reason</param>
		/// <param name="type">Export type</param>
		/// <param name="cache_session">Shared open/close export cache</param>
		/// <param name="sessionType">Replication Or Model Run</param>
		/// <param name="invoke">Function to call to invoke the Add-In</param>
		/// <param name="context">Replication context, when exporting inside a replication</param>
		/// <exception cref="DorvetecGridDataExporterDataNotReadyException">An expected condition where Dorvetec should stop executing the replication until all connectors can provide the requested data.</exception>
		public ExportResult ExportTableCore<T>(
			T dataTable, ObjectDefinition tab, string name,
			TableExportReason reason, GridDataExportType type,
			IAddInDataCache cache_session,
			IExportContext2 sessionType,
			Func<T, IAddInDataCache, IAddInDataCache, IFileServices, TableExportReason, GridDataExportType, IExportContext2, IGridDataOpenExportReplicationContext, OpenExportDataResult> invoke,
			IGridDataOpenExportReplicationContext context,
			IReplicationContext dataTablesForScriptExport = null,
			string exportScriptDataFolder = null,
			Action<string> showAllocationInfo = null)
		{
			try
			{
				showAllocationInfo?.Invoke(Messages.GridExportMessages.FormatExportMessage(type, name, Name, GetActiveConfiguration()?.GetConfigurationName() ?? DefaultConfigurationLabel, context));
				// The add-in gets two caches: one from the table's parent, for replication-level
				// data, and the shared session cache passed in by the caller. FileServices is
				// scoped to the parent table, with the optional script-export tables and folder.
				var created_open_result = invoke(dataTable, (IAddInDataCache)tab.Coordinator.Project.GetAddInDataCache(), cache_session, new FileServices(tab, dataTablesForScriptExport, null, exportScriptDataFolder), reason, type, sessionType, context);
				var openResult = created_open_result.Result;
				switch (openResult)
				{
					case GridDataOperationResult.Failure:
						{
							showAllocationInfo?.Invoke(Messages.GridExportMessages.FormatExportMessageWithExtra(type, name, Name, GetActiveConfiguration()?.GetConfigurationName() ?? DefaultConfigurationLabel, context, created_open_result.Message));
							// A blank add-in message becomes "Export failure", so the caller never
							// gets an empty failure text.
							return new ExportResult(openResult, string.IsNullOrWhiteSpace(created_open_result.Message) ? "Export failure" : created_open_result.Message, false);
						}
					// Incomplete is the only outcome that throws rather than returning a result.
					// It signals that the data is not ready, so the caller can hold the
					// replication until every connector can provide it.
					case GridDataOperationResult.Incomplete:
						{
							// A blank message is replaced with "Data not ready" for the same
							// reason.
							var message = string.IsNullOrWhiteSpace(created_open_result.Message) ? "Data not ready" : created_open_result.Message;
							throw new DorvetecGridDataExporterDataNotReadyException(Name, name, message);
						}
					default:
						{
							showAllocationInfo?.Invoke(Messages.GridExportMessages.FormatExportSummary(type, name, Name, GetActiveConfiguration()?.GetConfigurationName() ?? DefaultConfigurationLabel, context));
							// Success and any other result are passed through with the add-in's
							// own message, which may be null.
							return new ExportResult(created_open_result.Result, created_open_result.Message, false);
						}
				}
			}
			catch (Exception ex) when (ex is not DorvetecGridDataExporterDataNotReadyException)
			{
				showAllocationInfo?.Invoke(Messages.GridExportMessages.FormatExportMessageWithExtra(type, name, Name, GetActiveConfiguration()?.GetConfigurationName() ?? DefaultConfigurationLabel, context, ex.Message));
				// The full message with stack trace is always written to Trace. The caller only
				// sees it when the project flag is set, and otherwise gets the bare exception
				// message.
				var showDetailedMessages = GetContext()?.Context?.GetFlag(ServiceContainer.ServiceFlag.Flag4) ?? false;
				var message = $"Exception exporting from '{name}'. Message: {ex.Message}.\nStack trace: {ex.StackTrace}";
				System.Diagnostics.Trace.WriteLine(message);
				return new ExportResult(GridDataOperationResult.Failure, showDetailedMessages ? message : ex.Message, false);
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(ElementName);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", Name);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "Description", Description);
			// A missing add-in falls back to the name read from the file. That keeps the name
			// through a save and load round trip until the add-in returns.
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "DefinitionName", GetDefinition()?.ExporterName ?? definitionName);
			// Likewise, the ID falls back to definitionId, so an unknown add-in's ID is never lost
			// on save.
			XmlFormatter.WriteGuidAttribute(writer, "DefinitionID", GetDefinition()?.Definition.UniqueID ?? definitionId);
			WriteConfigurations(writer);
			GetUserPropertyValues().WriteXml(writer);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Process our subelement events... this table type doesn't have any of its own data members
		/// but does have connection settings that the addin design-time UI handles using a common interface that also
		/// is available for connections that don't have addins.
		/// </summary>
		/// <param name="Xml">Xml Reader</param>
		/// <returns>True if handled/processed.</returns>
		private bool ReadXml(XmlReader Xml)
		{
			return XmlFormatter.ReadSimpleElement(Xml, ElementName,
				attributes =>
				{
					XmlFormatter.ReadBoolAttribute(attributes, "Name", (string value) => Name = value);
					XmlFormatter.ReadBoolAttribute(attributes, "Description", (string value) => Description = value);
					XmlFormatter.ReadBoolAttribute(attributes, "DefinitionName", (string value) => definitionName = value);
				},
				// Additional elements we use, if present
				element =>
				{
					// Configuration elements are tried first. Any other element is read as user
					// property values against the add-in's schema, which is null when the add-in
					// is missing.
					if (ReadConfigurations(Xml))
						return true;
					var values = PropertyValueStore.FromXml(element, GetDefinition()?.Schema.GetOverallProperties(), true, GetDataCache(), GetContext(), GetContext().Coordinator?.Project);
					if (values != null)
					{
						SetUserPropertyValues(values);
						return true;
					}
					return false;
				});
		}

		/// <summary>
		/// Load a copy of this table type from the XML passed in.
		/// </summary>
		public static GridDataExporter ReadFrom(XmlReader Xml, XmlReadContext loader, ObjectDefinition tab)
		{
			if (Xml.Name == ElementName)
			{
				var foundId = Guid.Empty;
				// If the file has no DefinitionID attribute, foundId stays Guid.Empty and the
				// lookup in the constructor will not find an add-in.
				XmlFormatter.ReadBoolAttribute(Xml, "DefinitionID", (Guid id) => foundId = id);

				var toret = new GridDataExporter(foundId, tab, tab.Context);
				// Name, description and settings are read after construction, because construction
				// sets default property values that this read then replaces.
				toret.ReadXml(Xml);
				return toret;
			}
			// Null means the current element is not a GridDataExporter, so the caller can try
			// another reader.
			return null;
		}
		public override string GetGridObjectClassName()
		{
			return "Grid Data Exporter";
		}

		#region Local Fulfilling IGridDataOpenExportDataContext support.
		/// <summary>
		/// Implementation of IGridDataExporterContext, where nothing is needed in the interface/context.
		/// </summary>
		class EmptyExporterContext : IGridDataExporterContext
		{
			public EmptyExporterContext()
			{
			}
		}

		/// <summary>
		/// Getter for rows of records
		/// </summary>
		class ExportRecord : IGridDataExportRecord
		{
			/// <summary>
			/// Global data object over which initial objects should be found
			/// </summary>
			private readonly ITableExporter data;
			private readonly object record;
			private readonly int recordIndex;
			private readonly GalteZa.Extensions.TableExportReason reason;

			public ExportRecord(ITableExporter data, object record, int record_list_index, GalteZa.Extensions.TableExportReason reason)
			{
				this.data = data;
				this.record = record;
				recordIndex = record_list_index;
				this.reason = reason;
			}

			public object GetNativeObject(int iField)
			{
				return data.GetNativeObject(iField, record, recordIndex, reason);
			}

			public string GetString(int iField)
			{
				return data.GetString(iField, record, recordIndex, reason);
			}
		}

		/// <summary>
		/// Implementation of IGridDataExportColumnInfo for export getter usage.
		/// </summary>
		public class ExportColumnInfo : IGridDataExportColumnInfo
		{
			public ExportColumnInfo(string name, string displayName, Type type, GalteZa.Extensions.GridDataExportColumnType colType, bool isKey, object defVal, string defStr)
			{
				this.name = name;
				this.displayName = displayName;
				this.type = type;
				columnType = colType;
				this.isKey = isKey;
				defaultValue = defVal;
				defaultString = defStr;
			}

			private readonly string name;
			public string Name => name;

			private readonly string displayName;
			public string DisplayName => displayName;

			private readonly Type type;
			public Type Type => type;

			private readonly GalteZa.Extensions.GridDataExportColumnType columnType;
			public GalteZa.Extensions.GridDataExportColumnType ColumnType => columnType;

			private readonly bool isKey;
			public bool IsKey => isKey;

			private readonly string defaultString;
			public string DefaultString => defaultString;

			private readonly object defaultValue;
			public object DefaultValue => defaultValue;
		}

		/// <summary>
		/// Implementation of IGridDataExportRecords
		/// </summary>
		public class ExportRecords : IGridDataExportRecords
		{
			/// <summary>
			/// Data whose rows are to be enumerated,  and whose columns we expose.
			/// </summary>
			private readonly ITableExporter data;

			private readonly IEnumerable<IGridDataExportColumnInfo> columns;

			/// <summary>
			/// Why we're trying to get records
			/// </summary>
			private readonly TableExportReason reason;
			private readonly Func<IEnumerable<IGridDataExportColumnInfo>, IEnumerable<IGridDataExportRecord>> alternateRecords;

			public ExportRecords(ITableExporter data, TableExportReason reason, Func<IEnumerable<IGridDataExportColumnInfo>, IEnumerable<IGridDataExportRecord>> alternateRecords = null)
			{
				this.data = data;
				this.reason = reason;
				// Columns are fetched once, at construction, for the given reason. Both the
				// alternate callback and the per-row records use this same snapshot.
				columns = this.data.GetExportColumns(reason);
				this.alternateRecords = alternateRecords;
			}

			public System.Collections.Generic.IEnumerator<IGridDataExportRecord> GetEnumerator()
			{
				// When a callback is supplied, it alone produces the rows and the table's own rows
				// are never read. The callback is given the column snapshot so it can fetch those
				// fields, for instance on the UI thread.
				if (alternateRecords != null)
				{
					foreach (var rec in alternateRecords(Columns))
						yield return rec;
					yield break;
				}

				// The index counts rows from 0 in enumeration order. Every enumeration calls
				// GetRows again and restarts the index at 0.
				var rows = data.GetRows(reason);
				int index = 0;
				foreach (var r in rows)
				{
					yield return new ExportRecord(data, r, index, reason);
					++index;
				}
			}
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public IEnumerable<IGridDataExportColumnInfo> Columns => columns;
		}

		/// <summary>
		/// Context passed by <see cref="GridDataExporter.OpenExport"/>
		/// and that should be used to create each dynamic IGridDataExporter instance created by this Wrapper class, and any objects created
		/// by that object.
		/// </summary>
		public class OpenExportContext : IGridDataOpenExportDataContext
		{
			/// <summary>
			/// Rows data and columns
			/// </summary>
			private readonly IGridDataExportRecords records;

			/// <summary>
			/// <see cref="Settings"/>
			/// </summary>
			private readonly IGridDataOverallSettings settings;

			/// <summary>
			/// <see cref="GridDataType"/>
			/// </summary>
			private readonly GridDataExportType gridDataType;

			/// <summary>
			/// <see cref="Reason"/>
			/// </summary>
			private readonly TableExportReason reason;

			/// <summary>
			/// <see cref="GridDataName"/>
			/// </summary>
			private readonly string gridDataName;

			/// <summary>
			/// <see cref="ProjectFileName"/>
			/// </summary>
			private readonly string projectFileName;

			/// <summary>
			/// <see cref="Cache"/>
			/// </summary>
			private readonly IAddInDataCache cache;

			/// <summary>
			/// <see cref="SessionCache"/>
			/// </summary>
			private readonly IAddInDataCache sessionCache;

			/// <summary>
			/// <see cref="FileServices"/>
			/// </summary>
			private readonly IFileServices fileServices;

			/// <summary>
			/// <see cref="ReplicationContext"/> (when running in a replication)
			/// </summary>
			private readonly IGridDataOpenExportReplicationContext replicationContext;

			public OpenExportContext(IGridDataOverallSettings settings, ITableExporter grid_data, string gridName, string projectname, GalteZa.Extensions.TableExportReason reason, GalteZa.Extensions.GridDataExportType type, IAddInDataCache cache, IAddInDataCache sessionCache, IFileServices fileservice, IGridDataOpenExportReplicationContext context)
			{
				this.settings = settings;
				gridDataName = gridName;
				this.reason = reason;
				projectFileName = projectname;
				gridDataType = type;
				this.cache = cache;
				this.sessionCache = sessionCache;
				fileServices = fileservice;

				records = new ExportRecords(grid_data, reason, null);

				replicationContext = context;
			}

			public IGridDataExportRecords Records => records;

			public IGridDataOverallSettings Settings => settings;

			/// <summary>
			/// Type of export operation
			/// </summary>
			public GridDataExportType GridDataType => gridDataType;

			public TableExportReason Reason => reason;

			public string GridDataName => gridDataName;

			public string ProjectFileName => projectFileName;

			public IAddInDataCache Cache => cache;

			public IAddInDataCache SessionCache => sessionCache;

			public IFileServices FileServices => fileServices;

			public IGridDataOpenExportReplicationContext ReplicationContext => replicationContext;
		}
		#endregion
		/// <summary>
		/// Outcome of an export call.
		/// </summary>
		public struct ExportResult
		{
			private readonly GalteZa.Extensions.GridDataOperationResult result;

			/// <summary>
			/// Message describing the result.
			/// </summary>
			private readonly string message;

			public ExportResult(GalteZa.Extensions.GridDataOperationResult r, string msg, bool xferb)
			{
				result = r;
				message = msg;
				// Every ExportResult built in this class passes false here, so no export outcome
				// from it is marked fatal.
				isFatal = xferb;
			}

			/// <summary>
			/// Result code, typically success or failure
			/// </summary>
			public readonly GalteZa.Extensions.GridDataOperationResult GetResult() => result;

			/// <summary>
			/// Message describing the result.
			/// </summary>
			public readonly string GetMessage() => message;

			private readonly bool isFatal;

			public readonly bool GetIsFatal() => isFatal;
		}
	}
}
