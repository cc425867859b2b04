/*
 * Loads a model session, applies per-request overrides to it, runs one replication and exports
 * table data from the results. The constructor sets active table export bindings, export connector
 * configurations, start and end time and the confidence level on the session before any run. The
 * public Run repeats the internal Run while the last attempt completed successfully and the model
 * run reports its suspended flag. Each attempt receives the same reportedStatisticsResults
 * dictionary and a temp table store that is created once on first use. The internal Run builds
 * optional trackers that feed a ReportModel, drives the model clock to the end or to cancellation,
 * then copies statistics, target values, state rows, responses and input parameters into a
 * ReplicationResult. The nested wrappers let ProcessTableData read cells from that result rather
 * than from the live model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalteZa.Extensions;
using Dorvetec.DorvetecEnums;
using App.Collections;
using App.Experiments;
using Allocation;
using AllocationModel;
using Bindings;
using ComponentExtensions;
using Constraints;
using Descriptors;
using Expressions2;
using Localization;
using ModelElements;
using ModelHelpers;
using PeriodicStatistics;
using Properties2;
using PropertyGrid;
using Recording;
using Storage;
using Support;
using Tables;
using ValueProviders;

using I = DorvetecReplicationRunnerContracts;
using StringExtensions = ComponentExtensions.StringExtensions;
using ResourceCapacityRecordTracker = Q.ResourceCapacityRecordTracker;

namespace ReplicationRunner
{
	/// <summary>
	/// Executes a replication of a model.
	/// </summary>
	internal class ReplicationRun : IDisposable
	{
		/// <summary>
		/// Optional sink for warning and information text. Every use checks it for null first, so
		/// passing null just silences these messages.
		/// </summary>
		private readonly Action<string> logger;

		/// <summary>
		/// The model session that contains the state for this replication execution.
		/// </summary>
		protected readonly ModelSession run;

		/// <summary>
		/// The archive that contains all of the archived information.
		/// </summary>
		protected readonly IStatisticsArchiveFactory resultsArchive;
		private readonly string runName;

		/// <summary>
		/// Lock object used around compiling expressions against the model.
		/// </summary>
		private readonly object compileLock = new object();

		/// <summary>
		/// Constructor for a replication runner.
		/// </summary>
		/// <param name="model">The replication model.</param>
		/// <param name="archive">The archive that is filled with the results.</param>
		/// <param name="tableExportBindings">An array of binding information to set the active export bindings on tables, or null if the export bindings are to be unchanged.</param>
		protected ReplicationRun(ModelSession model, IStatisticsArchiveFactory archive, I.RunReplicationActiveTableExportBinding[] tableExportBindings, I.RunReplicationActiveExportDataConnectorConfiguration[] exportDataConnectorConfigurations, Action<string> logger, DateTime? startingTime = null, double endingTime = 0, double confidenceLevel = 0)
		{
			this.run = model;
			this.logger = logger;

			// Null leaves every table's active export binding as it is. Each entry is resolved on
			// its own: a missing table, a missing binding name, or a binding whose connector is
			// not a GridDataExporter only logs a warning and leaves that table unchanged, so one
			// bad entry does not stop the rest.
			if (tableExportBindings != null)
			{
				foreach (I.RunReplicationActiveTableExportBinding tableExportBinding in tableExportBindings)
				{
					BoundTable table = this.run.GetObjectDefinition().GetScheduleHelper().FindTable(tableExportBinding.TableName);
					if (table != null)
					{
						NamedDataBinding exportBinding = table.GetBindingByName(tableExportBinding.ExportBindingName);
						// Both conditions must hold. A binding that exists but has another
						// connector type falls into the same "could not find" warning below.
						if (exportBinding != null && exportBinding.Connector is GridDataExporter)
						{
							table.SetActiveExportBinding(exportBinding);
						}
						else if (logger != null)
						{
							logger($"WARNING: Could not find export binding '{tableExportBinding.ExportBindingName}' on table '{table.Name}'");
						}
					}
					else if (logger != null)
					{
						logger($"WARNING: Could not find table '{tableExportBinding.TableName}' for setting its active export binding");
					}
				}
			}

			if (exportDataConnectorConfigurations != null)
			{
				foreach (I.RunReplicationActiveExportDataConnectorConfiguration exportDataConnectorConfiguration in exportDataConnectorConfigurations)
				{
					// Connectors with a null Name are skipped, and names are compared with
					// StringExtensions.IsSameIgnoreCaseAlt. If several connectors match, the first
					// one in enumeration order is configured.
					GridDataExporter table = this.run.GetObjectDefinition().GetConnectorHelper().OfType<GridDataExporter>().FirstOrDefault(t => t.Name != null && StringExtensions.IsSameIgnoreCaseAlt(t.Name, exportDataConnectorConfiguration.ExportDataConnectorName));
					if (table != null)
					{
						// The literal "[Default]" is matched with plain ordinal equality, unlike
						// the name lookups. It clears the active configuration by passing null
						// instead of selecting a named one.
						if (exportDataConnectorConfiguration.ConfigurationName == "[Default]")
						{
							table.SetActiveConfiguration(null);
						}
						else
						{
							// When no configuration name matches, only a warning is logged and the
							// connector keeps whatever configuration was active before.
							ImporterConfiguration configuration = table.GetConfigurations().FirstOrDefault(cn => StringExtensions.IsSameIgnoreCaseAlt(cn.GetConfigurationName(), exportDataConnectorConfiguration.ConfigurationName));
							if (configuration != null)
							{
								table.SetActiveConfiguration(configuration);
							}
							else if (logger != null)
							{
								logger($"WARNING: Could not find configuration '{exportDataConnectorConfiguration.ConfigurationName}' on export data connector '{table.Name}'");
							}
						}
					}
					else if (logger != null)
					{
						logger($"WARNING: Could not find export data connector '{exportDataConnectorConfiguration.ExportDataConnectorName}' for setting its active configuration");
					}
				}
			}

			// May be null. The internal Run then skips archiving, table target results and state
			// rows altogether.
			this.resultsArchive = archive;

			// The start time is set before the end-time block because the end time is computed
			// from StartTime. A new start therefore shifts a relative end as well.
			if (startingTime.HasValue)
			{
				this.run.GetRunSettings().StartTime = startingTime.Value;
				this.run.GetRunSettings().StartTime = startingTime.Value;
			}

			// Zero means leave the end settings untouched. Positive infinity cannot go through
			// AddHours, which throws for values outside DateTime's range, so it switches to a
			// manual end at DateTime.MaxValue. Any other value is an offset in hours from
			// StartTime. For example, start 08:00 with endingTime 24 gives EndTime 08:00 the next
			// day and EndTimeHours 24.
			if (endingTime != 0)
			{
				// set ending time to maximum if it's infinite
				if (double.IsPositiveInfinity(endingTime))
				{
					this.run.GetRunSettings().RunEndType = Dorvetec.RunEndType.Manual;
					this.run.GetRunSettings().EndTime = DateTime.MaxValue;
				}
				else
				{
					this.run.GetRunSettings().EndTime = this.run.GetRunSettings().StartTime.AddHours(endingTime);
					this.run.GetRunSettings().EndTime = this.run.GetRunSettings().StartTime.AddHours(endingTime);
					this.run.GetRunSettings().EndTimeHours = endingTime;
				}
			}

			// Zero keeps the session's current confidence interval type. The level is logged
			// before it is validated, so a rejected value still appears in the log.
			if (confidenceLevel != 0)
			{
				logger?.Invoke("Writing " + confidenceLevel + " confidence level");
				// These are exact double comparisons: only 90, 95, 98 and 99 are accepted. A value
				// such as 97.5 or 95.0001 throws InvalidOperationException out of the constructor,
				// so no ReplicationRun is created.
				switch (confidenceLevel)
				{
					case 90d:
						{
							this.run.GetRunSettings().SetConfidenceIntervalType(StatisticConfidenceIntervalType.Level90);
							break;
						}
					case 95d:
						{
							this.run.GetRunSettings().SetConfidenceIntervalType(StatisticConfidenceIntervalType.Level95);
							break;
						}
					case 98d:
						{
							this.run.GetRunSettings().SetConfidenceIntervalType(StatisticConfidenceIntervalType.Level98);
							break;
						}
					case 99d:
						{
							this.run.GetRunSettings().SetConfidenceIntervalType(StatisticConfidenceIntervalType.Level99);
							break;
						}
					default:
						{
							throw new InvalidOperationException("Invalid Risk Analysis Confidence Level");
						}
				}
			}
		}

		/// <summary>
		/// Factory that loads the session and returns a configured runner without running anything;
		/// the caller still has to call Run. postReadModelAction is awaited before the constructor,
		/// so it sees the model before the export, time and confidence overrides are applied, and
		/// those overrides win over anything it sets.
		/// </summary>
		public static async Task<ReplicationRun> RunReplicationFromStream(Func<Stream> retrieveFunction, string experimentName, IStatisticsArchiveFactory archive, string generatedArchivePath, I.RunReplicationActiveTableExportBinding[] tableExportBindings, I.RunReplicationActiveExportDataConnectorConfiguration[] exportDataConnectorConfigurations, Action<string> logger, Func<ModelSession, Task> postReadModelAction, ServiceContainer apiModelResources, DateTime? startingTime = null, double endingTime = 0, double confidenceLevel = 0)
		{
			var runReplication = ProjectSerialization.LoadModel(retrieveFunction, experimentName, generatedArchivePath, apiModelResources);
			if (postReadModelAction != null)
			{
				await postReadModelAction(runReplication);
			}
			return new ReplicationRun(runReplication, archive, tableExportBindings, exportDataConnectorConfigurations, logger, startingTime, endingTime, confidenceLevel);
		}

		/// <summary>
		/// Lock object used while updating model controls.
		/// </summary>
		private readonly object controlsLock = new object();

		public string RunName { get => this.runName; }

		/// <summary>
		/// Returns the same session that Dispose disposes, so the returned object must not be used
		/// after this runner is disposed.
		/// </summary>
		public ModelSession GetRun() => this.run;

		/// <summary>
		/// The model's design errors as they stand after its tables were updated (imported), one
		/// per line as 'Object.Property (value): error'; null when there are none, so a cached run
		/// whose tables no longer compile is refused before it runs.
		/// </summary>
		public string GetTableUpdateErrors()
		{
			var errors = this.run.ObjectErrors();
			// A null list and an empty list both count as no errors, so callers only need to test
			// the return value for null.
			if (errors == null || errors.Count == 0)
			{
				return null;
			}
			// Each error becomes one line. For example, an error on Truck.Speed with value abc is
			// written as "Truck.Speed (abc): <error text>".
			return string.Join(Environment.NewLine, errors.Select(error => $"{error.ObjectName}.{error.PropertyName} ({error.PropertyValue}): {error.ErrorText}"));
		}

		/// <summary>
		/// Method that will access the model and change something specified in the request.  For example, change an element property or a model property.
		/// </summary>
		/// <param name="requestControlTypeName">The name of the instance to find, or to create when it does not exist yet.</param>
		/// <param name="requestControls">The controls that should be applied to a newly created instance.</param>
		/// <returns>The class instance that was found or updated.</returns>
		public IExportContext2 UpdateModelControls(string requestControlTypeName, I.RunReplicationRequestControl[] requestControls)
		{
			// Serializes concurrent calls, so two requests for the same missing instance name
			// cannot both create it.
			lock (this.controlsLock)
			{
				IExportContext2 updatedEntity = null;

				// A null array returns the root instance untouched. A non-null array, even an
				// empty one, resolves or creates the named instance.
				if (requestControls != null)
				{
					// An existing instance is returned as found. The controls are applied only to
					// an instance created by this call.
					updatedEntity = this.run.GetObjectDefinition().GetInstances().Find(e => StringExtensions.IsSameIgnoreCaseAlt(e.InstanceName, requestControlTypeName)) as IExportContext2;

					if (updatedEntity == null)
					{
						updatedEntity = this.run.GetObjectDefinition().CreateInstance(requestControlTypeName) as IExportContext2;

						// At this point we have the entity we want to change.  Start processing changes.
						foreach (var modelPropChange in requestControls)
						{
							// First pass: plain values, matched by exact case-sensitive name.
							// Controls that match no property are skipped, and an
							// ArgumentException from the lookup or the value setter is swallowed,
							// so one bad control does not stop the others.
							try
							{
								PropertyInstance property = updatedEntity.propertyGroup.Find(p => p.Name == modelPropChange.Name, FactoryFlag.Flag0);

								if (property != null)
								{
									property.Value = modelPropChange.Value;
								}
							}
							catch (ArgumentException)
							{
								// not found
							}
						}

						// Second pass runs after all values have been written. Only control names
						// recognised as units names are handled; the base property name is derived
						// from the units name, and the control value is looked up as a unit name
						// for that property's unit type.
						foreach (var unitsChange in requestControls)
						{
							try
							{
								if (NumericProperty.IsUnitsPropertyName(unitsChange.Name))
								{
									string propertyName = NumericProperty.FromUnitsPropertyName(unitsChange.Name);
									UnitizedNumericProperty numericProperty = updatedEntity.propertyGroup.Find(p => p.Name == propertyName, FactoryFlag.Flag0) as UnitizedNumericProperty;
									// Properties that are not UnitizedNumericProperty, or that
									// have no unit type, are ignored, because there is no unit
									// list to look the name up in.
									if (numericProperty != null && numericProperty.GetUnitType() != UnitType.Unspecified)
									{
										int unitId = UnitConversions.FindUnitId(numericProperty.GetUnitType(), unitsChange.Value, false);
										// A result of -1 means the unit name is unknown for this
										// unit type. The property then keeps its current unit
										// rather than receiving -1.
										if (unitId != -1)
										{
											numericProperty.SetIntegerValue(unitId);
										}
									}
								}
							}
							catch (ArgumentException)
							{
								// not found
							}
						}

						// Runs once, after both passes and also when no control matched, so a
						// newly created instance always has its property group initialized.
						updatedEntity.propertyGroup.EnsurePropertiesInitialized();
					}
				}
				else
				{
					// A null control array selects the root instance instead of a named one.
					updatedEntity = this.run.GetObjectDefinition().RootInstance;
				}

				return updatedEntity;
			}
		}

		/// <summary>
		/// Throttles progress reports to at most one per progressInterval. lastReportTime is passed
		/// by ref so the continue callback and the RunWithLimits callback share one timestamp. For
		/// example, with a 1 s interval, calls at 0.4 s and 1.2 s after the last report produce
		/// only the second report. The comparison is strict, so a zero interval reports on every
		/// call except when UtcNow has not advanced.
		/// </summary>
		private void ExportStateChanged(ref DateTime lastReportTime, ModelRun modelRun, bool forceExport, TimeSpan progressInterval, Action<double, double, bool, int> progressInformationAction)
		{
			if (progressInformationAction != null)
			{
				// compute the current time to make sure we pace the progress writes at appropriate times
				DateTime currentTime = DateTime.UtcNow;

				// don't invoke this overly excessively, but limit to once per progress interval.
				if ((currentTime - lastReportTime) > progressInterval)
				{
					lastReportTime = currentTime;
					// Reports current simulation hours and run duration in hours, or positive
					// infinity while the clock is held. It also passes the forceExport flag
					// (callers pass isStarted) and the nesting depth.
					progressInformationAction(modelRun.Clock().CurrentHours(), modelRun.Clock().IsHeld() ? double.PositiveInfinity : modelRun.Clock().DurationHours(), forceExport, modelRun.NestingDepth());
				}
			}
		}

		/// <summary>
		/// Runs the replication, repeating attempts as needed, then exports table data once from
		/// the last attempt's result, which is also what it returns. Export failures are reported
		/// through exportProgressResultAction and never change the returned result.
		/// </summary>
		public ReplicationResult Run(
			ReplicationRunSettings settings,
			System.Threading.CancellationToken startRunCancellationToken,
			System.Threading.CancellationToken endRunCancellationToken,
			TimeSpan progressInterval,
			Action<double, double, bool, int> progressInformationAction,
			Action<double, string, string, string> exportProgressResultAction,
			Action<string> progressAction,
			Action<string, DataExportResult> exportReasonFinishedAction,
			Action<string> showBlockMessageDiagnosticsAction)
		{
			bool includeChangedTables = false;
			bool anyChangesInOutputs = false;
			// && binds tighter than ||, so this reads as (randomness enabled and no table target
			// data) or risk-analysis export allowed. The resulting flag is set when any schedule
			// table is included in the run and reaches the internal Run as forceCellChangeExport.
			if (!settings.GetDisableRandomness() && !settings.GetGenerateTableTargetData() || settings.GetAllowExportAtEndOfReplicationForRiskAnalysis())
			{
				foreach (BoundTable table in this.run.GetObjectDefinition().GetScheduleHelper())
				{
					if (table.GetIncludeInRun())
					{
						anyChangesInOutputs = true;
					}
				}
			}
			// Set when any state table exports at the end of the replication. It is passed as
			// forceUpdateReadModel, so a ReportModel is built even without plan data and the
			// export below can read from its RecordStore.
			foreach (ExportLogBase exportLog in this.run.GetObjectDefinition().EnumerateStateTables())
			{
				if (exportLog.GetExportOnEndOfReplication())
				{
					includeChangedTables = true;
				}
			}

			// attempt to do the replication until we get a good one
			ReplicationResult result = null;
			// Created at most once for all attempts by getTempDbStore, and only when a suspended
			// run needs it. The outer finally disposes it whatever the outcome.
			ITableStore tempDbStore = null;
			try
			{
				int numberOfAttempts = 0;
				bool retryRun;
				// Shared across attempts. Each attempt hands it to SetRunParameters, and a
				// suspended attempt fills it per table name, so the next attempt starts from the
				// previous attempt's stored state.
				Dictionary<string, object> reportedStatisticsResults = new Dictionary<string, object>();
				Func<ITableStore> getTempDbStore = delegate ()
				{
					if (tempDbStore == null)
						tempDbStore = StoreExtensions.GetStore(this.run.GetAppContext()).CreateTempDbStore();
					return tempDbStore;
				};
				do
				{
					// Counts from 1 and is passed into each internal Run.
					++numberOfAttempts;
					try
					{
						// The internal Run catches its own exceptions and sets retryRun false at
						// its start, so a failing attempt ends the loop instead of repeating.
						result = this.Run(settings, startRunCancellationToken, endRunCancellationToken, progressInterval, progressInformationAction, numberOfAttempts, reportedStatisticsResults, getTempDbStore, anyChangesInOutputs, out retryRun, includeChangedTables);
					}
					finally
					{
						// Release resources
						// LOH compaction very important for large replications
						System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
						// Placed in finally so memory is reclaimed after every attempt, including
						// failed ones, before the next attempt or the export starts.
						GC.Collect();
						GC.WaitForPendingFinalizers();
					}
				} while (retryRun);
			}
			finally
			{
				tempDbStore?.Dispose();
			}

			// Plan-run export. It uses the same condition that selects OperationalPlanningMode in
			// the internal Run, reads rows from the plan RecordStore, and passes no replication
			// number, experiment, scenario or settings.
			if (settings.GetDisableRandomness() && settings.GetGeneratePlanData())
			{
				try
				{
					DataExportResult exportResults = this.run.GetObjectDefinition().ProcessTableData(
						TableExportReason.PlanRunExperiment,
						tableDefinition => this.CreateTableReadModel(tableDefinition, result.PlanResults.RecordStore, result.TableTargetResults),
						exportLog => this.CreateExportLogReadModel(exportLog, result.PlanResults),
						settings.Workspace,
						null, null, null, null,
						progressAction,
						exportReasonFinishedAction,
						settings.ExportScriptFolder,
						showBlockMessageDiagnosticsAction);

					// Only warnings from a complete export are forwarded here. The timestamp is an
					// OLE Automation date, a double counting days.
					if (exportResults.Complete && !string.IsNullOrWhiteSpace(exportResults.Message))
					{
						exportProgressResultAction(DateTime.UtcNow.ToOADate(), "WARNING: Warnings while exporting at the end of plan run.", exportResults.Message, string.Empty);
					}
				}
				catch (Exception ex)
				{
					// A thrown export is reported as a warning with its message and stack trace.
					// The replication result is still returned.
					exportProgressResultAction(DateTime.UtcNow.ToOADate(), $"WARNING: Could not export at the end of plan run.", $"Message: '{ex.Message}'", $"Details:'{ex.StackTrace}'");
				}
			}
			else if (includeChangedTables | anyChangesInOutputs)
			{
				// The non-short-circuit | gives the same result as || here. Rows come from the
				// plan RecordStore when includeChangedTables is set, otherwise from the result's
				// table store. This matches where the internal Run wrote them, since
				// forceUpdateReadModel guarantees a ReportModel in the first case.
				try
				{
					DataExportResult exportResults = this.run.GetObjectDefinition().ProcessTableData(
						TableExportReason.EndOfReplication,
						tableDefinition => this.CreateTableReadModel(tableDefinition, includeChangedTables ? result.PlanResults.RecordStore : result.GetTableStore(), result.TableTargetResults),
						exportLog => this.CreateExportLogReadModel(exportLog, result.PlanResults),
						settings.Workspace,
						result.ReplicationNumber, result.ExperimentName, result.ScenarioName,
						settings,
						progressAction,
						exportReasonFinishedAction,
						settings.ExportScriptFolder,
						showBlockMessageDiagnosticsAction);

					if (exportResults.Complete && !string.IsNullOrWhiteSpace(exportResults.Message))
					{
						exportProgressResultAction(DateTime.UtcNow.ToOADate(), $"WARNING: Warnings while exporting at the end of replication run.", exportResults.Message, string.Empty);
					}
				}
				catch (Exception ex)
				{
					exportProgressResultAction(DateTime.UtcNow.ToOADate(), $"WARNING: Could not export at the end of replication run.", $"Message: '{ex.Message}'", $"Details:'{ex.StackTrace}'");
				}
			}

			return result;
		}

		/// <summary>
		/// Row and target stores are passed from the result of the final attempt.
		/// </summary>
		private ITableBindingManager CreateTableReadModel(BoundTable tableDefinition, TableStore rows, GroupStore targets)
		{
			return new ExportableRunTable(tableDefinition, rows, targets);
		}
		/// <summary>
		/// readModel is the final attempt's PlanResults and may be null when no ReportModel was
		/// built.
		/// </summary>
		private ITableBindingManager CreateExportLogReadModel(ExportLogBase exportLog, ReportModel readModel)
		{
			return new ExportableConnectorTable(exportLog, readModel);
		}

		/// <summary>
		/// Method that runs the replication.
		/// </summary>
		/// <param name="startRunCancellationToken">A cancellation token that can be evaluated to determine if the run should stop, and specifically the running of the run should be allowed to start if the token indicates a cancellation is requested.</param>
		/// <param name="endRunCancellationToken">A cancellation token that can be evaluated to determine if the run should stop.  When it is canceled the run ends with a timeout.</param>
		/// <param name="progressInterval">The minimum time between two progress reports.</param>
		/// <returns>The results of the replication run.</returns>
		internal ReplicationResult Run(
			ReplicationRunSettings settings,
			System.Threading.CancellationToken startRunCancellationToken,
			System.Threading.CancellationToken endRunCancellationToken,
			TimeSpan progressInterval,
			Action<double, double, bool, int> progressInformationAction,
			int numberOfAttempts,
			Dictionary<string, object> reportedStatisticsResults,
			Func<ITableStore> getTempDbStore,
			bool forceCellChangeExport,
			out bool retryRun,
			bool forceUpdateReadModel = false)
		{
			// Created before the try so that even a failed attempt returns a result carrying
			// experiment, scenario and replication number.
			var result = new ReplicationResult(settings.ExperimentName, settings.ScenarioName, settings.ReplicationNumber);
			ModelRun modelRun = null;

			// initialize retry run to false
			retryRun = false;

			try
			{
				// Wall-clock local time. The matching end time is set in the finally block, so
				// both are recorded on every path.
				result.SetStartTime(DateTime.Now);
				// Stays false until InitializeRun returns. Progress reports made during
				// initialization therefore carry false in their flag argument.
				bool isStarted = false;
				// Starting at now means the first progress report waits a full interval.
				DateTime lastReportTime = DateTime.UtcNow;
				// All trackers stay null unless a ReportModel is built, and in that case ModelRun
				// receives nulls for every one of them.
				ReportModel readModel = null;
				Bindings.UsageTracker resourceUsageTracker = null;
				ResourceCapacityRecordTracker resourceCapacityTracker = null;
				Recording.ResourceStateRecorder resourceStateTracker = null;
				ValueProviders.UsageTracker usageTracker = null;
				ConstraintRecordRegistry constraintRecords = null;
				ObservationTracker observationTracker = null;
				TallyRecordFactory tallyRecords = null;
				MaterialUsageRecorder materialUsageRecorder = null;
				Recording.InventoryReviewPolicyRuntimeLog inventoryReviewRecorder = null;
				TaskRecordTracker taskRecords = null;
				Recording.TaskStateRecorder gridColumnRecorder = null;
				ResourceInfoRecordCreator resourceInfoRecords = null;
				PeriodicStatisticCollector periodicStatisticCollector = null;
				PeriodicStatisticRecorder periodicStatisticRecorder = null;
				PeriodicTallyRecorder periodicTallyRecorder = null;

				// Each log block on the ReportModel gets exactly one tracker built over it,
				// together with a collection or settings object from the session's object
				// definition. Keep block and tracker pairs together when adding or removing one.
				if (settings.GetGeneratePlanData() | forceUpdateReadModel)
				{
					readModel = new ReportModel();
					readModel.SummaryBlock = new global::Properties.ResourceUsageLog(settings.Model, true, true);
					readModel.LegendBlock = new ResourceCapacityLog(settings.Model, true);
					readModel.ChartBlock = new ResourceStateLog(settings.Model, true, true);
					readModel.ValueBlock = new UsageLog(settings.Model, true);
					readModel.DetailBlock = new ConstraintLog(settings.Model, true, true);
					readModel.GridLayoutBlock = new ObservationLog(settings.Model, true);
					readModel.GridPanelBlock = new TallyObservationLog(settings.Model, true);
					readModel.GridCellBlock = new MaterialUsageLog(settings.Model, true);
					readModel.FooterBlock = new InventoryReviewLog(settings.Model, true);
					readModel.GridRowBlock = new TaskLog(settings.Model, true);
					readModel.GridColumnBlock = new GridColumnBlock(settings.Model, true);
					readModel.IndexBlock = new ResourceInfoLog(settings.Model, true);
					readModel.GroupBoxBlock = new PeriodicOutputStatisticLog(settings.Model, true);
					readModel.GroupLayoutBlock = new PeriodicStateStatisticLog(settings.Model, true);
					readModel.GroupHeaderBlock = new PeriodicTallyStatisticLog(settings.Model, true);
					resourceUsageTracker = new Bindings.UsageTracker(readModel.SummaryBlock, settings.Model.GetObjectDefinition().getAnimationSettings(), null, int.MaxValue, null);
					resourceCapacityTracker = new ResourceCapacityRecordTracker(readModel.LegendBlock, settings.Model.GetObjectDefinition().getDataCollection(), null);
					resourceStateTracker = new Recording.ResourceStateRecorder(readModel.ChartBlock, settings.Model.GetObjectDefinition().getTagCollection(), null);
					usageTracker = new ValueProviders.UsageTracker(readModel.ValueBlock, settings.Model.GetObjectDefinition().getResourceSettings(), null, int.MaxValue, null);
					constraintRecords = new ConstraintRecordRegistry(readModel.DetailBlock, settings.Model.GetObjectDefinition().getExpressionStore(), null);
					observationTracker = new ObservationTracker(readModel.GridLayoutBlock, settings.Model.GetObjectDefinition().GetResourceCollection(), null);
					tallyRecords = new TallyRecordFactory(readModel.GridPanelBlock, settings.Model.GetObjectDefinition().GetNodeCollection(), null);
					materialUsageRecorder = new MaterialUsageRecorder(readModel.GridCellBlock, settings.Model.GetObjectDefinition().getViewSettings(), null);
					inventoryReviewRecorder = new Recording.InventoryReviewPolicyRuntimeLog(readModel.FooterBlock, settings.Model.GetObjectDefinition().getTaskSettings(), null);
					taskRecords = new TaskRecordTracker(readModel.GridRowBlock, settings.Model.GetObjectDefinition().getStateCollection(), null);
					gridColumnRecorder = new Recording.TaskStateRecorder(readModel.GridColumnBlock, settings.Model.GetObjectDefinition().getStatisticsSettings(), null);
					resourceInfoRecords = new ResourceInfoRecordCreator(readModel.IndexBlock, settings.Model.GetObjectDefinition().getSourceCollection(), null);
					periodicStatisticCollector = new PeriodicStatisticCollector(readModel.GroupBoxBlock, settings.Model.GetObjectDefinition().GetLinkCollection(), null);
					periodicStatisticRecorder = new PeriodicStatisticRecorder(readModel.GroupLayoutBlock, settings.Model.GetObjectDefinition().GetRouteCollection(), null);
					periodicTallyRecorder = new PeriodicTallyRecorder(readModel.GroupHeaderBlock, settings.Model.GetObjectDefinition().GetPathCollection(), null);
				}
				NestingCounter expressionContext = new NestingCounter(null);
				// An error reporter that builds a message causes the run to abort with a
				// DorvetecRuntimeException. That exception is caught below, and its message is
				// reported without a stack trace.
				ModelSession.TraceCallback traceCallback = (time, context, instance, property, message, foreignElementRunSpace) =>
				{
					string errorMessage = null;
					// When no message can be built, the callback returns and the run carries on.
					// Only a built message aborts the run.
					if (!global::Properties.ErrorReporter.TryBuildErrorMessage(expressionContext, time, context, instance, property, message, foreignElementRunSpace, out errorMessage, false))
					{
						return;
					}
					throw new GalteZa.DorvetecRuntimeException(errorMessage);
				};
				// Operational planning mode is used only for a non-random run that generates plan
				// data. This is the same condition that picks the plan-run export in the public
				// Run.
				ModelSession.RunMode runMode = ModelSession.RunMode.ExperimentMode;
				if (settings.GetDisableRandomness() && settings.GetGeneratePlanData())
				{
					runMode = ModelSession.RunMode.OperationalPlanningMode;
				}

				// run main simulation
				modelRun = new ModelRun(this.run, this.run.GetRunSettings(), settings.ReplicationNumber, settings.Workspace, settings, settings.ReplicationNumber, runMode, resourceUsageTracker, resourceStateTracker, resourceCapacityTracker, constraintRecords, usageTracker, observationTracker, tallyRecords, materialUsageRecorder, inventoryReviewRecorder, taskRecords, gridColumnRecorder, resourceInfoRecords, periodicStatisticCollector, periodicStatisticRecorder, periodicTallyRecorder, settings.GetDisableRandomness(), false);
				// Registered before InitializeRun, so the error callback is in place for
				// everything the run does from initialization on.
				modelRun.SetRuntimeErrorHandler(traceCallback);

				// Samples are installed only when the array is non-null and non-empty. The sample
				// index is then recorded on the result so it can be matched to the sample row.
				if (settings.GetInputParameterSamples() != null && settings.GetInputParameterSamples().Length != 0)
				{
					modelRun.SetCommandSource(InputSampleCollection.Create(settings.GetInputParameterSamples()));
					result.SetInputParameterSamplesIndex(settings.GetInputParameterSamplesIndex());
				}

				// Returning false asks the run to stop as soon as either token is cancelled.
				// Otherwise the callback only reports throttled progress. modelRun and
				// lastReportTime are captured locals, so the ref argument updates the same
				// variable the other callback uses.
				modelRun.SetContinueCallback(() =>
				{
					if (startRunCancellationToken.IsCancellationRequested || endRunCancellationToken.IsCancellationRequested)
					{
						return false;
					}
					this.ExportStateChanged(ref lastReportTime, modelRun, isStarted, progressInterval, progressInformationAction);
					return true;
				});
				// When warnings are enabled, settings.ReportCallback must be non-null, or building
				// the handler from its Invoke method throws.
				if (settings.GetSendWarnings())
				{
					modelRun.AddWarningHandler(new ItemVisitHandler(settings.ReportCallback.Invoke));
				}
				// Passes the previous attempt's stored values; the dictionary is empty on the
				// first attempt.
				modelRun.SetRunParameters(reportedStatisticsResults);
				modelRun.InitializeRun(TableOption.Option0);
				isStarted = true;

				// A zero period schedules nothing. Otherwise a pooled calendar event is scheduled
				// on the clock with WarmUpPeriod passed to SetPriority, and when it fires its
				// callback calls ReinitializeAfterWarmUp.
				if (settings.WarmUpPeriod != 0d)
				{
					CalendarEvent warmUpEvent = modelRun.GetEventPool().Rent();
					warmUpEvent.SetPriority(settings.WarmUpPeriod);
					warmUpEvent.SetCallback(new TableRowHandler(calendarEvent => modelRun.ReinitializeAfterWarmUp()));
					warmUpEvent.SetMode(TableChangeKind.Change1);
					modelRun.Clock().Schedule(warmUpEvent);
				}

				// The linked token trips when either token is cancelled. The using block disposes
				// the linked source once the clock has returned.
				using (var cancellationTokenSource = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(startRunCancellationToken, endRunCancellationToken))
				{
					System.Threading.CancellationToken linkedToken = cancellationTokenSource.Token;
					// If a token was already cancelled, the clock is never run, and the status
					// checks below decide the outcome.
					if (!linkedToken.IsCancellationRequested)
					{
						modelRun.Clock().RunWithLimits(() =>
						{
							// Halts the clock and returns without a progress report once
							// cancellation is seen.
							if (linkedToken.IsCancellationRequested)
							{
								// stop the model so that it wraps up relatively quickly
								modelRun.Clock().Halt(null);
								return;
							}
							this.ExportStateChanged(ref lastReportTime, modelRun, isStarted, progressInterval, progressInformationAction);
						}, 100000, linkedToken, null, TableOption.Option0);
					}
				}

				// Start-token cancellation wins: the status is Canceled even if the end token was
				// also cancelled. End-token cancellation alone throws TimeoutException. The catch
				// below turns that into RunTimeException with the message plus a stack trace,
				// because it is not a DorvetecRuntimeException.
				if (startRunCancellationToken.IsCancellationRequested)
				{
					result.SetStatus(GalteZa.ExperimentationStatus.Canceled);
				}
				else
				{
					if (endRunCancellationToken.IsCancellationRequested)
					{
						throw new TimeoutException(ResourceStrings.ErrorNoMoreReplicatonComputeTimeAvailable());
					}

					// The run-ending processes run after the clock stops. Both tokens are checked
					// again afterwards so that a cancellation arriving during them is still
					// honoured.
					modelRun.SiteObjectsRunSpace().InitiateAllOnRunEndingProcesses();

					if (startRunCancellationToken.IsCancellationRequested)
					{
						result.SetStatus(GalteZa.ExperimentationStatus.Canceled);
					}
					else
					{
						if (endRunCancellationToken.IsCancellationRequested)
						{
							throw new TimeoutException(ResourceStrings.ErrorNoMoreReplicatonComputeTimeAvailable());
						}

						SampleAccumulator[] inputParameterArray;

						// With no archive factory this whole block is skipped: no statistics, no
						// table target values and no state rows are produced.
						if (this.resultsArchive != null)
						{
							// One archive is created per scenario and replication number. It is
							// attached to the result below even when standard data is not
							// generated.
							IStatisticsArchive archiveReplication = this.resultsArchive.CreateArchive(settings.ScenarioName, settings.ReplicationNumber);

							if (settings.GetGenerateStandardData())
							{
								modelRun.SiteObjectsRunSpace().GetReportedStatistics(archiveReplication);
							}

							// Target values for each row are stored under table name and target
							// name, and ExportableRunTable.GetTargetValue reads them back by those
							// keys. For a model-editable table the row count is the larger of its
							// defined rows and the run's behavior count. For example, 3 defined
							// rows and 5 created at run time give 5 values per target.
							if (settings.GetGenerateTableTargetData() | forceCellChangeExport)
							{
								// all possible inquiries
								result.TableTargetResults = new GroupStore();
								foreach (BoundTable archiveEntity in this.run.GetObjectDefinition().GetScheduleHelper())
								{
									int numberOfRows = archiveEntity.Rows.Count;

									if (archiveEntity.IsModelEditable())
									{
										numberOfRows = Math.Max(numberOfRows, modelRun.SiteObjectsRunSpace().Behaviors[archiveEntity.GetBuildState()].GetCount());
									}

									archiveEntity.GetModel().ForEachTarget(target =>
									{
										BoundsValue[] rowValues = new BoundsValue[numberOfRows];
										for (int row = 0; row < rowValues.Length; ++row)
										{
											rowValues[row] = target.ComputeResult(archiveEntity, row, (ObjectRunSpace)modelRun.SiteObjectsRunSpace());
										}
										result.TableTargetResults.SetGroup(archiveEntity.Name, target.Name, rowValues);
									});
								}
							}

							// Rows go into the ReportModel's RecordStore when one exists,
							// otherwise into the result's own table store. The end-of-replication
							// export picks its source by the same rule.
							if ((readModel != null | forceCellChangeExport) && modelRun.SiteObjectsRunSpace().Behaviors != null)
							{
								foreach (RunSpaceCollection runSpaces in modelRun.SiteObjectsRunSpace().Behaviors)
								{
									string tableName = runSpaces.GetHost().GetTable().Name;
									TableStore collector = readModel?.RecordStore ?? result.GetTableStore();
									// Columns are declared from the table model's states as name
									// and export type pairs before any row is added.
									collector.SetColumns(tableName, runSpaces.GetHost().GetTable().GetModel().GetStates().Select(stateVariable => Tuple.Create(stateVariable.Name, stateVariable.ExportTableType)).ToArray());
									// The first row holds one pair per index state: its column
									// position and the name of its key table. For example, states
									// [Name, Customer, Qty], where Customer is an index into
									// Customers, give [(1, "Customers")].
									collector.AddRow(tableName, runSpaces.GetHost().GetTable().GetModel().GetStates().Select((stateVariable, index) => Tuple.Create(stateVariable is TableIndexProperty ? index : -1, DisplayName(stateVariable))).Where(column => column.Item1 != -1).ToList());
									// Then one row per run space follows, holding each state's
									// export value in state order.
									runSpaces.ForEachRunSpace(runSpace => collector.AddRow(tableName, runSpace.StateRunSpaces.Select(state => state.ExportTableValue()).ToList()));
								}
							}

							result.SetStatistics(archiveReplication);
						}

						// Null when no ReportModel was built. It is assigned even when there is no
						// archive factory.
						result.PlanResults = readModel;

						if (settings.GetResponses() != null)
						{
							// Select is lazy, so it is AddRange that actually evaluates every
							// response, while modelRun is still alive. Deferring this enumeration
							// until after modelRun is disposed in the finally block would evaluate
							// against a disposed run.
							IEnumerable<I.RunReplicationResponseResult> reportedStatisticResults = settings.GetResponses().Select(responseRequest => this.EvaluateResponse(responseRequest, modelRun));
							result.GetResponseResults().AddRange(reportedStatisticResults);
						}

						// Only parameters flagged as included are reported, each with its average
						// value.
						inputParameterArray = modelRun.SiteObjectsRunSpace().Bindings;
						if (inputParameterArray != null)
						{
							foreach (SampleAccumulator inputParameter in inputParameterArray)
							{
								if (inputParameter.IsParameterIncluded())
								{
									result.GetInputParameterResults().Add(new I.RunReplicationInputParameterResult()
									{
										Name = inputParameter.GetParameter().Name,
										Value = inputParameter.GetAverage()
									});
								}
							}
						}

						// The host callback sees the run space before the status is set, so an
						// exception it throws turns the attempt into a RunTimeException.
						if (settings.Host != null)
						{
							settings.Host(modelRun.SiteObjectsRunSpace(), settings.UserState);
						}

						// gather reported statistic values that were defined by the model developer
						if (modelRun.SuspendedFlag() && modelRun.SiteObjectsRunSpace().Behaviors != null)
						{
							// For a suspended run, each table's state is stored in the shared temp
							// store under "ReplicationStateValues". It is kept by table name,
							// replacing any earlier attempt's entry, and the next attempt reads it
							// through SetRunParameters.
							foreach (RunSpaceCollection runSpaces in modelRun.SiteObjectsRunSpace().Behaviors)
							{
								string foreignElementName = runSpaces.GetHost().GetTable().Name;
								ITableStore sharedDataExchangeStore = getTempDbStore();
								reportedStatisticsResults[foreignElementName] = runSpaces.GetHost().InitializeStore(runSpaces, "ReplicationStateValues", sharedDataExchangeStore);
							}
						}

						// Set only after all gathering above has succeeded. A failure anywhere
						// before this point leaves RunTimeException instead.
						result.SetStatus(GalteZa.ExperimentationStatus.CompletedSuccessfully);

						// get the files that were written, if any
						if (modelRun.WrittenFiles.Count > 0)
						{
							// Each written file is reported with its requested name as
							// OriginalFileName and the name actually written as WrittenFileName.
							result.WrittenFiles = modelRun.WrittenFiles.Select(writtenFile => new I.RunReplicationWrittenFiles()
							{
								OriginalFileName = writtenFile.Key,
								WrittenFileName = writtenFile.Value
							}).ToArray();
						}
					}
				}

				// Only a successful attempt that left the model suspended is retried. This is the
				// same condition under which reportedStatisticsResults was filled, so a canceled
				// or failed attempt never repeats.
				retryRun = result.Status == GalteZa.ExperimentationStatus.CompletedSuccessfully && modelRun.SuspendedFlag();

				// ensure all callbacks are fully terminated at this point
				modelRun.EndRun(null, startRunCancellationToken);
			}
			catch (Exception ex)
			{
				// A model error raised through the trace callback keeps just its message. Any
				// other exception, TimeoutException included, also gets its stack trace appended.
				result.SetStatus(GalteZa.ExperimentationStatus.RunTimeException);
				result.ErrorMessage = ex.Message;
				if (!(ex is GalteZa.DorvetecRuntimeException))
				{
					result.ErrorMessage = result.ErrorMessage + "\nStack trace:\n" + ex.StackTrace;
				}
			}
			finally
			{
				// Simulation end time is recorded only when the ModelRun was constructed. The run
				// is disposed here, so nothing returned may depend on a live run space.
				result.SetEndTime(DateTime.Now);
				if (modelRun != null)
					result.SetEndSimulationTime(modelRun.Clock().CurrentHours());
				modelRun?.Dispose();
			}
			return result;
		}

		/// <summary>
		/// Compilation runs under compileLock because it uses the session's shared object
		/// definition, while evaluation runs outside the lock. On a compile failure only Name and
		/// Error are set.
		/// </summary>
		private I.RunReplicationResponseResult EvaluateResponse(I.RunReplicationResponseRequest request, ModelRun modelRun)
		{
			I.RunReplicationResponseResult response = new I.RunReplicationResponseResult() { Name = request.Name };
			IExpressionNode expression = null;
			string error = null;
			lock (this.compileLock)
			{
				expression = ExpressionCompiler.CompileWithParse(request.Expression, this.run.GetObjectDefinition(), null, null, false, false, true, out error);
			}
			if (expression == null)
			{
				response.Error = error;
			}
			else
			{
				App.Experiments.ErrorReporter errors = new App.Experiments.ErrorReporter();
				// Evaluated against the finished run's run space. Evaluation errors are collected
				// in the reporter rather than thrown.
				ExpressionValue value = expression.GetExpressionValue(null, modelRun.SiteObjectsRunSpace(), null, UnitType.Unspecified, 0, this.run.UnitConversions, false, errors);
				// Non-numeric results become NaN instead of failing. For example, a string-valued
				// expression yields Value NaN with no error.
				if (value.ResultType == Dorvetec.ExpressionResultType.Number)
				{
					response.Value = (double)value;
				}
				else
				{
					response.Value = double.NaN;
				}
				if (errors.HasErrors)
				{
					// Any evaluation error marks the response with "-" while keeping the computed
					// value.
					response.Error = "-";
				}
				response.DisplayName = request.DisplayName;
			}
			return response;
		}

		private static string DisplayName(StateVariableDefinition stateVariable)
		{
			// Returns the key table name for an index state with a key table, otherwise null. It
			// fills the second item of the index-column row written into the table store.
			if (stateVariable is TableIndexProperty indexProperty && indexProperty.KeyTable != null)
				return indexProperty.KeyTable.Name;
			return null;
		}

		/// <summary>
		/// Releases all resources used by the current instance of the <see cref="ReplicationRun"/> class, which make the state invalid and it can no longer be used.
		/// </summary>
		public void Dispose()
		{
			// Disposes the session itself, so GetRun and both Run methods must not be used
			// afterwards.
			this.run?.Dispose();
		}

		#region Helpers
		/// <summary>
		/// Adapter over a table binding manager. Metadata and column calls are forwarded to the
		/// wrapped definition, while rows and cell values come from the derived classes. Members
		/// that would change bindings or export are not supported, so ProcessTableData can only
		/// read through it.
		/// </summary>
		private abstract class ExportableTableBase : ITableBindingManager, ITableExporter
		{
			private readonly ITableBindingManager wrapped;
			public abstract object GetNativeObject(int row, object column, int currentColumn, TableExportReason reason);
			public abstract string GetString(int row, object column, int currentColumn, TableExportReason reason);
			public abstract IEnumerable<object> GetRows(TableExportReason reason);
			public ITableBindingManager GetWrapped() => this.wrapped;
			public ExportableTableBase(ITableBindingManager definition)
			{
				this.wrapped = definition;
			}

			public IEnumerable<NamedDataBinding> ExportBindings { get => this.GetWrapped().ExportBindings; }
			public NamedDataBinding ActiveExportBinding { get => this.GetWrapped().ActiveExportBinding; }
			public NamedDataBinding ActiveImportBinding { get => this.GetWrapped().ActiveImportBinding; }
			public Storage.ObjectDefinition Parent { get => this.GetWrapped().Parent; }
			public string Name { get => this.GetWrapped().Name; }
			public NamedDataBinding AddBinding(ImporterItem model) => this.GetWrapped().AddBinding(model);
			/// <summary>
			/// Throws NotSupportedException, so code handling these wrappers must not ask them
			/// whether they are export candidates.
			/// </summary>
			public bool IsExportCandidate(TableExportReason reason) => throw new NotSupportedException();
			public DataExportResult Export(TableExportReason reason, IAddInDataCache dataCache, IExportContext2 exportContext, IGridDataOpenExportReplicationContext replicationContext = null, IReplicationContext replication = null, Action<string> progressAction = null, Action<string, DataExportResult> exportReasonFinishedAction = null, string exportScriptDataFolder = null, Action<string> showBlockMessageDiagnosticsAction = null) => throw new NotSupportedException();
			public NamedDataBinding GetBindingByName(string name) => this.GetWrapped().GetBindingByName(name);
			public NamedDataBinding GetBindingInfoFor(ImporterItem model) => this.GetWrapped().GetBindingInfoFor(model);
			/// <summary>
			/// Made virtual so ExportableConnectorTable can take columns from its export log
			/// instead of the wrapped definition.
			/// </summary>
			public virtual object GetColumnByName(string name) => this.GetWrapped().GetColumnByName(name);
			public virtual string GetColumnName(object column) => this.GetWrapped().GetColumnName(column);
			public virtual object[] GetColumns() => this.GetWrapped().GetColumns();
			public List<GridDataExporter.ExportColumnInfo> GetExportColumns(TableExportReason reason) => this.GetWrapped().GetExportColumns(reason);
			public void NotifyAddInTableColumnPropertyChanged(ImporterItem model, object column, string propName) => this.GetWrapped().NotifyAddInTableColumnPropertyChanged(model, column, propName);
			public void NotifyAddInTablePropertyChanged(ImporterItem model, string propName) => this.GetWrapped().NotifyAddInTablePropertyChanged(model, propName);
			public void SetActiveExportBinding(NamedDataBinding binding) => throw new NotSupportedException();
			public object SaveDataBindingsFor(ImporterItem model) => throw new NotSupportedException();
			public void RestoreImportDataBindings(object savedState) => throw new NotSupportedException();
			public void RestoreExportDataBindings(object savedState) => throw new NotSupportedException();
			public void NotifyGridDataExporterRemoved(GridDataExporter model) => throw new NotSupportedException();
		}
		/// <summary>
		/// Serves a bound table's cells from the replication's stored rows and target results
		/// instead of the live table.
		/// </summary>
		private class ExportableRunTable : ExportableTableBase
		{
			private readonly BoundTable table;
			private readonly List<List<object>> rows;
			private readonly Dictionary<string, List<BoundsValue>> targets;
			public ExportableRunTable(BoundTable tableDefinition, TableStore rowStore, GroupStore targetStore) : base(tableDefinition)
			{
				this.table = tableDefinition;

				List<List<object>> elements = null;
				// The comparison with true also covers a null row store, where the conditional
				// access yields null. In that case, or when the table has no stored rows, rows
				// stays null and every row value reads as null.
				if (rowStore?.Rows.TryGetValue(this.table.Name, out elements) == true)
				{
					this.rows = elements;
				}

				// Null when there is no target store or no group for this table, and then every
				// target value is Empty.
				this.targets = targetStore?.GetGroup(this.table.Name);
			}

			public override IEnumerable<object> GetRows(TableExportReason reason)
			{
				// The stored rows, possibly null, are handed to the table, which decides which
				// rows each export reason includes.
				return this.table.GetRowsForExport(reason, this.rows);
			}

			/// <summary>
			/// A column's SortOrder is used as its index into the stored row, and a row or column
			/// out of range yields null. A TableRowKey value is unwrapped to its index. For
			/// example, SortOrder 2 on the row [a, b, key] returns key's index.
			/// </summary>
			private object GetRowValue(int row, StateVariableDefinition column)
			{
				if (this.rows == null)
				{
					return null;
				}
				else if (row >= 0 && row < this.rows.Count)
				{
					var rowValues = this.rows[row];

					if (column.SortOrder >= 0 && column.SortOrder < rowValues.Count)
					{
						var rowValue = rowValues[column.SortOrder];
						if (rowValue is TableRowKey)
						{
							rowValue = ((TableRowKey)rowValue).GetIndex();
						}
						return rowValue;
					}
				}

				return null;
			}

			/// <summary>
			/// A matched value is built from default(TargetResult), not Empty. With includeCounts
			/// it carries lower, label, bounds type, upper and margin; without it, only lower and
			/// label. An unknown target or an out-of-range row returns Empty.
			/// </summary>
			private TargetResult GetTargetValue(int row, TableTarget column, bool includeCounts)
			{
				if (this.targets == null)
				{
					return TargetResult.Empty;
				}

				if (this.targets.TryGetValue(column.Name, out List<BoundsValue> targetResults) && targetResults != null && row >= 0 && row < targetResults.Count)
				{
					var targetValue = targetResults[row];
					TargetResult targetResult = default(TargetResult);

					if (includeCounts)
					{
						targetResult = targetResult.WithPlan(targetValue.Lower, targetValue.Label, targetValue.BoundsType, targetValue.Upper, targetValue.Margin);
					}
					else
					{
						targetResult = targetResult.WithInteractive(targetValue.Lower, targetValue.Label);
					}

					return targetResult;
				}

				return TargetResult.Empty;
			}

			public override object GetNativeObject(int row, object column, int currentColumn, TableExportReason reason)
			{
				// The table formats the cell and calls back into GetRowValue and GetTargetValue
				// for the stored data.
				return this.table.GetCellNativeObject(row, column, currentColumn, reason, this.GetRowValue, this.GetTargetValue);
			}
			public override string GetString(int row, object column, int currentColumn, TableExportReason reason)
			{
				// Same lookups as GetNativeObject, but the table renders the cell as a string.
				return this.table.GetCellString(row, column, currentColumn, reason, this.GetRowValue, this.GetTargetValue);
			}
		}
		/// <summary>
		/// Serves an export log's columns, rows and cells from the log itself. Rows are drawn from
		/// the run's ReportModel.
		/// </summary>
		private class ExportableConnectorTable : ExportableTableBase
		{
			private readonly ExportLogBase exportLog;
			private readonly ReportModel readModel;

			public ExportableConnectorTable(ExportLogBase exportLog, ReportModel readModel) : base(exportLog)
			{
				this.exportLog = exportLog;
				this.readModel = readModel;
			}
			public override string GetColumnName(object column)
			{
				return this.exportLog.GetColumnName(column);
			}
			public override object GetColumnByName(string name)
			{
				return this.exportLog.GetColumnByName(name);
			}
			public override object[] GetColumns()
			{
				return this.exportLog.GetColumns();
			}
			public override IEnumerable<object> GetRows(TableExportReason reason)
			{
				// The ReportModel may be null when the run built no record logs, and that value is
				// passed straight to the log.
				return this.exportLog.GetRowsFromSource(reason, this.readModel);
			}
			public override object GetNativeObject(int row, object column, int currentColumn, TableExportReason reason)
			{
				return this.exportLog.GetNativeObject(row, column, currentColumn, reason);
			}
			public override string GetString(int row, object column, int currentColumn, TableExportReason reason)
			{
				return this.exportLog.GetString(row, column, currentColumn, reason);
			}
		}
		#endregion
	}
}
