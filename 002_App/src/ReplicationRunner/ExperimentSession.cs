/*
 * Holds the settings for one simulation experiment, runs its scenarios, and passes progress and
 * results to listeners through a chosen task scheduler. Execute raises RunStarted. RunScenarios
 * then builds one ReplicationExperimentContext and hands it to an IExperimentRunner once per input
 * sample collection, and RunCompleted finally reports an error, a cancellation or success. The
 * internal Report, RaiseXFrom and HandleRunResults methods wrap incoming data in event args and
 * route every event through Dispatch. HandleRunResults also groups written output files by
 * original name under a lock, and MergeWrittenFiles later joins each group into one file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Experiments;
using ComponentExtensions;
using Constraints;
using Experimentation;
using Localization;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using DorvetecReplicationRunnerContracts;

namespace ReplicationRunner
{
	internal sealed partial class ExperimentSession : IDisposable
	{
		/// <summary>
		/// Raw values cast to ExperimentationStatus. Each report method stamps one of them into its
		/// progress args: StartingStatus in ReportScenarioStart, CompletedStatus in
		/// ReportReplicationCompleted, DoneStatus in ReportReplicationProgress and the isFinal test
		/// of HandleRunResults, and EndedStatus in ReportReplicationEnded.
		/// </summary>
		private const ExperimentationStatus StartingStatus = (ExperimentationStatus)1;

		private const ExperimentationStatus CompletedStatus = (ExperimentationStatus)2;

		private const ExperimentationStatus DoneStatus = (ExperimentationStatus)4;

		private const ExperimentationStatus EndedStatus = (ExperimentationStatus)6;

		/// <summary>
		/// Builds a session from an Experiment2 by passing values read from it and its model
		/// session's run settings positionally into the full constructor. The flags are combined
		/// with OR, so ResetOnStart and GenerateTableTargetData both true give Flag1 | Flag4. The
		/// experiment's Context becomes the service container searched for a synchronization
		/// context. No support files are passed, so their validation is skipped, and the experiment
		/// name starts out null.
		/// </summary>
		public ExperimentSession(Experiment2 dorvetecExperiment, IReplicationRunner replicationRunner, bool prepareModel) : 
			this(dorvetecExperiment, null, ResourceStrings.DefaultProjectName(), Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), dorvetecExperiment.GetModelId(), dorvetecExperiment.GetRunStartTime(), (dorvetecExperiment.GetAddIn() != null ? dorvetecExperiment.GetAddIn().ExperimentRunner : null), dorvetecExperiment.StartingTime, dorvetecExperiment.GetModelSession().GetRunSettings().EndTimeHours, dorvetecExperiment.GetWarmupPeriodHours(), dorvetecExperiment.GetModelSession().GetRunSettings().ComputeUpdateIntervalHours(), dorvetecExperiment.ConfidenceLevel, dorvetecExperiment.GetUpperPercentile(), dorvetecExperiment.GetLowerPercentile(), dorvetecExperiment.GetModelSession().GetRunSettings().GetWarningNotificationLevel() != 0, replicationRunner, (dorvetecExperiment.GetResetOnStart() ? ReplicationFlags.Flag1 : ReplicationFlags.None) | (dorvetecExperiment.GetGenerateTableTargetData() ? ReplicationFlags.Flag4 : ReplicationFlags.None), false, false, null, null, null, dorvetecExperiment.Context)
		{
			ModelSession modelSession = dorvetecExperiment.GetModelSession();
			Action<ModelSession> prepare;
			// The preparation callback is handed to SaveToTempFile only when prepareModel is true;
			// otherwise it gets null.
			if (!prepareModel)
			{
				prepare = null;
			}
			else
			{
				prepare = session => session.EnsureRunnableInstance();
			}
			// The temporary stream is kept open for the whole session, and its Name replaces the
			// null experiment name given to the chained constructor.
			this.lockFile = ProjectSerialization.SaveToTempFile(modelSession, prepare, true, ModelSession.RunMode.ExperimentMode);
			this.experimentName = this.lockFile.Name;
			if (dorvetecExperiment.GetModelSession() != null && dorvetecExperiment.GetModelSession().Project != null)
			{
				ProjectInfo currentFileInfo = dorvetecExperiment.GetModelSession().Project;
				// The My Documents default for the output directory is replaced only when the
				// project has a non-empty file name; the default model name is replaced whenever a
				// project exists.
				if (!string.IsNullOrEmpty(currentFileInfo.FileName))
				{
					this.outputDirectory = Path.GetDirectoryName(currentFileInfo.FileName);
				}
				this.modelName = currentFileInfo.Name;
			}
		}

		/// <summary>
		/// Stores every setting unchanged, apart from the support-file check and the choice of
		/// scheduler. Null tableExportBindings, dataConnectorConfigurations and supportFiles are
		/// accepted as they are.
		/// </summary>
		public ExperimentSession(IExperiment experiment, string experimentName, string modelName, string outputDirectory, Guid modelId, DateTime startingTime, IExperimentRunner experimentRunner, DateTime endTime, double runLengthHours, double warmupHours, double confidenceLevel, StatisticConfidenceIntervalType confidenceIntervalType, int replicationCount, int threadCount, bool exportEnabled, IReplicationRunner replicationRunner, ReplicationFlags flags, bool excludePopulationStats, bool outputCSVStats, string[] supportFiles, Dictionary<string, RunReplicationActiveTableExportBinding[]> tableExportBindings, Dictionary<string, RunReplicationActiveExportDataConnectorConfiguration[]> dataConnectorConfigurations, ServiceContainer services)
		{
			this.experiment = experiment;
			this.experimentRunner = experimentRunner;
			this.experimentName = experimentName;
			// A fresh identifier is made for every session, even when the same experiment and
			// model are run again.
			this.experimentId = Guid.NewGuid();
			this.modelName = modelName;
			this.outputDirectory = outputDirectory;
			this.modelId = modelId;
			this.startingTime = startingTime;
			this.endTime = endTime;
			this.runLengthHours = runLengthHours;
			this.warmupHours = warmupHours;
			this.confidenceLevel = confidenceLevel;
			this.confidenceIntervalType = confidenceIntervalType;
			this.replicationCount = replicationCount;
			this.threadCount = threadCount;
			this.exportEnabled = exportEnabled;
			this.replicationRunner = replicationRunner;
			this.flags = flags;
			this.excludePopulationStatistics = excludePopulationStats;
			this.outputCSVStatsFile = outputCSVStats;
			this.tableExportBindings = tableExportBindings;
			this.dataConnectorConfigurations = dataConnectorConfigurations;
			if (supportFiles != null)
			{
				foreach (string path in supportFiles)
				{
					// Every support file must be a relative path; the first absolute one throws
					// and aborts construction.
					if (!Steps2.PathNormalizer.IsRelativePath(path, Path.DirectorySeparatorChar))
					{
						throw new InvalidOperationException("Cannot use path '" + path + "' as relative path to support file.");
					}
				}
			}
			this.supportFiles = supportFiles;
			// A SynchronizationContext registered in the service slot takes precedence over the
			// one current on the constructing thread.
			this.syncContext = (services.GetSlot<SynchronizationContext>(ServiceContainer.ServiceSlot.Slot46) ?? SynchronizationContext.Current);
			// Without any context, events are dispatched on the default thread-pool scheduler.
			if (this.syncContext == null)
			{
				this.taskScheduler = TaskScheduler.Default;
				return;
			}
			// Otherwise dispatched actions are queued to the synchronization context current on
			// the constructing thread.
			this.taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
		}

		/// <summary>
		/// Runs an action inline when no scheduler is set. Otherwise it queues the action on
		/// taskScheduler and blocks until it finishes, so each raise method returns only after the
		/// handlers have run.
		/// </summary>
		private void Dispatch(Action action)
		{
			if (this.taskScheduler == null)
			{
				action();
				return;
			}
			// CancellationToken.None means a dispatched event is never skipped because the
			// experiment was cancelled.
			Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.AttachedToParent, this.taskScheduler).Wait();
		}

		internal event EventHandler<ExperimentProgressEventArgs> ScenarioStarting;

		/// <summary>
		/// Every raise method below follows this pattern. The outer check avoids queuing a task
		/// when nobody listens. The check inside the action repeats it because handlers may be
		/// removed before the queued action runs.
		/// </summary>
		private void RaiseScenarioStarting(ExperimentProgressEventArgs e)
		{
			if (this.ScenarioStarting != null)
			{
				this.Dispatch(() =>
				{
					if (this.ScenarioStarting != null)
					{
						this.ScenarioStarting(this, e);
					}
				});
			}
		}

		public event EventHandler<ExperimentProgressEventArgs> ScenarioStatusChanged;

		private void RaiseScenarioStatusChanged(ExperimentProgressEventArgs e)
		{
			if (this.ScenarioStatusChanged != null)
			{
				this.Dispatch(() =>
				{
					if (this.ScenarioStatusChanged != null)
					{
						this.ScenarioStatusChanged(this, e);
					}
				});
			}
		}

		public event EventHandler<ExperimentProgressEventArgs> RunResultAvailable;

		private void RaiseRunResultAvailable(ExperimentProgressEventArgs e)
		{
			if (this.RunResultAvailable != null)
			{
				this.Dispatch(() =>
				{
					if (this.RunResultAvailable != null)
					{
						this.RunResultAvailable(this, e);
					}
				});
			}
		}

		public event EventHandler<ExperimentProgressEventArgs> ReplicationFinished;

		private void RaiseReplicationFinished(ExperimentProgressEventArgs e)
		{
			if (this.ReplicationFinished != null)
			{
				this.Dispatch(() =>
				{
					if (this.ReplicationFinished != null)
					{
						this.ReplicationFinished(this, e);
					}
				});
			}
		}

		internal event EventHandler<MessageEventArgs> MessageAvailable;

		private void RaiseMessage(MessageEventArgs e)
		{
			if (this.MessageAvailable != null)
			{
				this.Dispatch(() =>
				{
					if (this.MessageAvailable != null)
					{
						this.MessageAvailable(this, e);
					}
				});
			}
		}

		public event EventHandler<ReplicationResultEventArgs> ReplicationResultAvailable;

		/// <summary>
		/// The event args are created inside the dispatched action, so nothing is allocated if the
		/// handler disappears first.
		/// </summary>
		private void RaiseReplicationResult(ReplicationResult result, string label, bool isFinal)
		{
			if (this.ReplicationResultAvailable != null)
			{
				this.Dispatch(() =>
				{
					if (this.ReplicationResultAvailable != null)
					{
						this.ReplicationResultAvailable(this, new ReplicationResultEventArgs(result, label, isFinal));
					}
				});
			}
		}

		internal event EventHandler<ProgressChangedEventArgs> ProgressChanged;

		private void RaiseProgressChanged(int percent, object userState)
		{
			if (this.ProgressChanged != null)
			{
				this.Dispatch(() =>
				{
					if (this.ProgressChanged != null)
					{
						this.ProgressChanged(this, new ProgressChangedEventArgs(percent, userState));
					}
				});
			}
		}

		internal event EventHandler<RunStartedEventArgs> RunStarted;

		/// <summary>
		/// The handler is invoked through OnRunStarted rather than a lambda, which performs the
		/// same second null check.
		/// </summary>
		private void RaiseRunStarted()
		{
			if (this.RunStarted != null)
			{
				this.Dispatch(new Action(this.OnRunStarted));
			}
		}

		public event EventHandler<RunCompletedEventArgs> RunCompleted;

		private void RaiseRunCompleted(Exception error, bool cancelled, string message)
		{
			if (this.RunCompleted != null)
			{
				this.Dispatch(() =>
				{
					if (this.RunCompleted != null)
					{
						this.RunCompleted(this, new RunCompletedEventArgs(error, cancelled, TimeSpan.Zero, message));
					}
				});
			}
		}

		public event EventHandler<ReplicationStartedEventArgs> ReplicationStarted;

		private void RaiseReplicationStarted(ReplicationStartedEventArgs e)
		{
			if (this.ReplicationStarted != null)
			{
				this.Dispatch(() =>
				{
					if (this.ReplicationStarted != null)
					{
						this.ReplicationStarted(this, e);
					}
				});
			}
		}

		public event EventHandler<ReplicationProgressEventArgs> ReplicationProgressed;

		private void RaiseReplicationProgressed(ReplicationProgressEventArgs e)
		{
			if (this.ReplicationProgressed != null)
			{
				this.Dispatch(() =>
				{
					if (this.ReplicationProgressed != null)
					{
						this.ReplicationProgressed(this, e);
					}
				});
			}
		}

		public event EventHandler<ScenarioStartedEventArgs> ScenarioStarted;

		private void RaiseScenarioStarted(ScenarioStartedEventArgs e)
		{
			if (this.ScenarioStarted != null)
			{
				this.Dispatch(() =>
				{
					if (this.ScenarioStarted != null)
					{
						this.ScenarioStarted(this, e);
					}
				});
			}
		}

		public event EventHandler<ReplicationWrittenEventArgs> ReplicationWritten;

		private void RaiseReplicationWritten(ReplicationWrittenEventArgs e)
		{
			if (this.ReplicationWritten != null)
			{
				this.Dispatch(() =>
				{
					if (this.ReplicationWritten != null)
					{
						this.ReplicationWritten(this, e);
					}
				});
			}
		}

		/// <summary>
		/// Exposed for other callers; the handler is a public delegate field rather than an event
		/// and is invoked with a null-conditional call.
		/// </summary>
		internal void RaiseExportCompleted(string name, SortDirection kind)
		{
			if (this.ExportCompleted != null)
			{
				this.Dispatch(() =>
				{
					this.ExportCompleted?.Invoke(this, new ImportEventArgs(name, kind));
				});
			}
		}

		internal void RaiseFileWritten(string path)
		{
			if (this.FileWritten != null)
			{
				this.Dispatch(() =>
				{
					// Written files are always reported with SortDirection.Direction1 alongside
					// the path.
					this.FileWritten?.Invoke(this, new ImportEventArgs(path, SortDirection.Direction1));
				});
			}
		}

		/// <summary>
		/// Raises exactly one RunCompleted per call when a handler is attached. A failure in
		/// RaiseRunStarted or RunScenarios is reported as an error that is not cancelled. After a
		/// normal return, a requested cancellation is reported as cancelled, even though scenarios
		/// finished without throwing.
		/// </summary>
		public void Execute(CancellationToken ct, InputSampleCollection[] samples = null, ScenarioInstance scenario = null, int instanceIdBase = 0)
		{
			bool succeeded = true;
			string message = null;
			try
			{
				this.RaiseRunStarted();
				this.RunScenarios(samples, scenario, instanceIdBase, ct, out message);
			}
			catch (Exception error)
			{
				// Clearing this flag stops the success or cancellation report below from being
				// sent a second time.
				succeeded = false;
				this.RaiseRunCompleted(error, false, message);
			}
			if (succeeded)
			{
				if (ct.IsCancellationRequested)
				{
					this.RaiseRunCompleted(null, true, message);
					return;
				}
				this.RaiseRunCompleted(null, false, message);
			}
		}

		/// <summary>
		/// The stored value becomes the first argument of every later ExperimentProgressEventArgs.
		/// For example, after UpdateProgress(40, null), a following ReportScenarioStart sends 40.
		/// </summary>
		internal void UpdateProgress(int percent, object userState)
		{
			this.activeId = percent;
			this.RaiseProgressChanged(percent, userState);
		}

		/// <summary>
		/// Records the first scenario seen under each name; a later scenario with the same name
		/// leaves the stored entry unchanged. The starting event is raised either way.
		/// </summary>
		internal void ReportScenarioStart(IScenario scenario, int replicationNumber)
		{
			IScenario knownScenario = null;
			if (!this.givenScenarios.TryGetValue(scenario.Name, out knownScenario))
			{
				knownScenario = scenario;
				this.givenScenarios.Add(scenario.Name, knownScenario);
			}
			ExperimentProgressEventArgs e = new ExperimentProgressEventArgs(this.activeId, scenario.Name, replicationNumber, StartingStatus, null);
			this.RaiseScenarioStarting(e);
		}

		/// <summary>
		/// Each of these report methods pairs one status constant with one event. Only
		/// ReportScenarioStart passes null results, because no results exist yet.
		/// </summary>
		internal void ReportReplicationCompleted(IReplicationResults results)
		{
			ExperimentProgressEventArgs e = new ExperimentProgressEventArgs(this.activeId, results.ScenarioName, results.ReplicationNumber, CompletedStatus, results);
			this.RaiseScenarioStatusChanged(e);
		}

		internal void ReportReplicationProgress(IReplicationResults results)
		{
			ExperimentProgressEventArgs e = new ExperimentProgressEventArgs(this.activeId, results.ScenarioName, results.ReplicationNumber, DoneStatus, results);
			this.RaiseRunResultAvailable(e);
		}

		internal void ReportReplicationEnded(IReplicationResults results)
		{
			ExperimentProgressEventArgs e = new ExperimentProgressEventArgs(this.activeId, results.ScenarioName, results.ReplicationNumber, EndedStatus, results);
			this.RaiseReplicationFinished(e);
		}

		internal void ReportMessage(string message)
		{
			MessageEventArgs e = new MessageEventArgs(message);
			this.RaiseMessage(e);
		}

		/// <summary>
		/// May be called concurrently, so the merge map is changed only under fileMergeLock. Null
		/// or empty WrittenFiles adds nothing but still raises the result event.
		/// </summary>
		internal void HandleRunResults(ReplicationResult replicationResults)
		{
			lock (this.fileMergeLock)
			{
				RunReplicationWrittenFiles[] writtenFiles = replicationResults.WrittenFiles;
				bool hasWrittenFiles;
				if (writtenFiles == null)
				{
					hasWrittenFiles = false;
				}
				else
				{
					hasWrittenFiles = (writtenFiles.Count<RunReplicationWrittenFiles>() > 0);
				}
				if (hasWrittenFiles)
				{
					foreach (RunReplicationWrittenFiles runReplicationWrittenFiles in replicationResults.WrittenFiles)
					{
						List<string> list;
						// Written names are appended in arrival order under their original name,
						// and MergeWrittenFiles concatenates them in that order.
						if (!this.WrittenFilesByOriginal.TryGetValue(runReplicationWrittenFiles.OriginalFileName, out list))
						{
							list = new List<string>();
							this.WrittenFilesByOriginal.Add(runReplicationWrittenFiles.OriginalFileName, list);
						}
						list.Add(runReplicationWrittenFiles.WrittenFileName);
					}
				}
			}
			// The event is raised after the lock is released, so slow handlers do not block other
			// callers. The error message serves as the label, and isFinal is true only when Status
			// equals DoneStatus.
			this.RaiseReplicationResult(replicationResults, replicationResults.ErrorMessage, replicationResults.Status == DoneStatus);
		}

		internal void RaiseReplicationStartedFrom(ReplicationStartedMessage message)
		{
			this.RaiseReplicationStarted(new ReplicationStartedEventArgs(message.RunId, message.ScenarioName, message.ReplicationNumber));
		}

		internal void RaiseReplicationProgressedFrom(ReplicationProgressMessage message)
		{
			this.RaiseReplicationProgressed(new ReplicationProgressEventArgs(message.RunId, message.ScenarioName, message.ReplicationNumber, message.Progress));
		}

		internal void RaiseScenarioStartedFrom(ScenarioStartedMessage message)
		{
			this.RaiseScenarioStarted(new ScenarioStartedEventArgs(message.RunId, message.ScenarioName, message.ReplicationNumber));
		}

		internal void RaiseReplicationWrittenFrom(ReplicationWrittenMessage message)
		{
			this.RaiseReplicationWritten(new ReplicationWrittenEventArgs(message.RunId, message.ScenarioName, message.ReplicationNumber, message.FilePath));
		}

		/// <summary>
		/// A completed-run message does not raise RunCompleted; it is handled like any replication
		/// result.
		/// </summary>
		internal void RaiseRunCompletedFrom(RunCompletedMessage message)
		{
			this.HandleRunResults(message.Result);
		}

		/// <summary>
		/// One context is shared by all sample collections and is disposed before the collections
		/// below. Its last argument is true when no scenario was given.
		/// </summary>
		private void RunScenarios(InputSampleCollection[] samples, ScenarioInstance scenario, int instanceIdBase, CancellationToken ct, out string message)
		{
			using (ReplicationExperimentContext context = new ReplicationExperimentContext(this, this.experiment, this.syncContext, ct, this.replicationRunner, this.flags, this.excludePopulationStatistics, this.outputCSVStatsFile, scenario == null))
			{
				// With no samples the runner is called once, with no scenario and base 0,
				// regardless of the scenario and instanceIdBase arguments.
				if (samples == null)
				{
					this.RunContext(context, null, 0);
				}
				else
				{
					for (int i = 0; i < samples.Length; i++)
					{
						InputSampleCollection sample = samples[i];
						context.InputParameterSamples = sample;
						// The sample index is 1-based, so three collections run with indices 1, 2
						// and 3 on the same context.
						context.InputSampleIndex = i + 1;
						this.RunContext(context, scenario, instanceIdBase);
					}
				}
				// A run that submitted no replication produces the NoScenariosSubmitted message,
				// which Execute passes on to RunCompleted.
				message = ((context.SubmittedReplicationCount == 0) ? ResourceStrings.NoScenariosSubmittedMessage() : null);
			}
			// Three full collections are forced after the context has been disposed.
			for (int j = 0; j < 3; j++)
			{
				GC.Collect();
			}
		}

		/// <summary>
		/// A runner supplied at construction is reused for every sample collection; otherwise a new
		/// ExperimentRunner is built for each call from the scenario and instanceIdBase.
		/// </summary>
		private void RunContext(ReplicationExperimentContext context, ScenarioInstance scenario, int instanceIdBase)
		{
			IExperimentRunner runner = null;
			if (this.experimentRunner != null)
			{
				runner = this.experimentRunner;
			}
			else
			{
				runner = new ExperimentRunner(scenario, instanceIdBase);
			}
			runner.Run(context);
		}

		/// <summary>
		/// The following read-only properties expose the settings fixed at construction.
		/// </summary>
		internal DateTime EndTime
		{
			get
			{
				return this.endTime;
			}
		}

		internal double RunLengthHours
		{
			get
			{
				return this.runLengthHours;
			}
		}

		internal double WarmupHours
		{
			get
			{
				return this.warmupHours;
			}
		}

		internal double ConfidenceLevel
		{
			get
			{
				return this.confidenceLevel;
			}
		}

		internal StatisticConfidenceIntervalType ConfidenceIntervalType
		{
			get
			{
				return this.confidenceIntervalType;
			}
		}

		internal int ReplicationCount
		{
			get
			{
				return this.replicationCount;
			}
		}

		internal int ThreadCount
		{
			get
			{
				return this.threadCount;
			}
		}

		internal bool ExportEnabled
		{
			get
			{
				return this.exportEnabled;
			}
		}

		internal string ExperimentName
		{
			get
			{
				return this.experimentName;
			}
		}

		internal Guid ExperimentId
		{
			get
			{
				return this.experimentId;
			}
		}

		internal string OutputDirectory
		{
			get
			{
				return this.outputDirectory;
			}
		}

		internal string ModelName
		{
			get
			{
				return this.modelName;
			}
		}

		internal Guid ModelId
		{
			get
			{
				return this.modelId;
			}
		}

		internal DateTime StartingTime
		{
			get
			{
				return this.startingTime;
			}
		}

		internal string[] SupportFiles
		{
			get
			{
				return this.supportFiles;
			}
		}

		internal Dictionary<string, RunReplicationActiveTableExportBinding[]> TableExportBindings
		{
			get
			{
				return this.tableExportBindings;
			}
		}

		internal Dictionary<string, RunReplicationActiveExportDataConnectorConfiguration[]> DataConnectorConfigurations
		{
			get
			{
				return this.dataConnectorConfigurations;
			}
		}

		/// <summary>
		/// Maps each original output file name to the files written for it, and is filled by
		/// HandleRunResults.
		/// </summary>
		private Dictionary<string, List<string>> WrittenFilesByOriginal
		{
			get
			{
				return this.perfileList;
			}
		}

		/// <summary>
		/// For each original file, writes one merged file next to it. Its name is built from the
		/// original base name plus "_" and the experiment name, the "_Merged" suffix and the
		/// original extension. For example, results.csv in experiment Exp1 gives base
		/// "results_Exp1", which MakeUniqueFileName combines with "_Merged" and ".csv". The map is
		/// read without fileMergeLock, so calls should not overlap HandleRunResults.
		/// </summary>
		public void MergeWrittenFiles()
		{
			foreach (KeyValuePair<string, List<string>> keyValuePair in this.WrittenFilesByOriginal)
			{
				// Tracks the file being read so an error message can name it. It stays empty if
				// creating the merged writer fails.
				string currentFile = string.Empty;
				int mergedCount = 0;
				string directory = DirectoryCopier.EnsureDirectory(Path.GetDirectoryName(keyValuePair.Key));
				string fileName = Path.GetFileName(keyValuePair.Key);
				string baseName = Path.GetFileNameWithoutExtension(fileName) + "_" + this.experiment.Name;
				string extension = Path.GetExtension(fileName);
				string suffix = "_Merged";
				string mergedName = DirectoryCopier.MakeUniqueFileName(baseName, suffix, extension);
				string mergedPath = Path.Combine(directory, mergedName);
				try
				{
					using (StreamWriter streamWriter = new StreamWriter(mergedPath))
					{
						this.ReportMessage(string.Format(ResourceStrings.MergingWriteSummaryMessage(), keyValuePair.Value.Count, DirectoryCopier.ShortenPath(keyValuePair.Key), DirectoryCopier.ShortenPath(mergedPath)));
						foreach (string path in keyValuePair.Value)
						{
							// Lines are copied one by one with ReadLine and WriteLine, so each
							// source's last line ends with a line break in the merged output.
							using (StreamReader streamReader = new StreamReader(currentFile = path))
							{
								string line = null;
								while ((line = streamReader.ReadLine()) != null)
								{
									streamWriter.WriteLine(line);
								}
								mergedCount++;
								this.ReportMessage(string.Format(ResourceStrings.MergingWriteItemizedMessage(), DirectoryCopier.ShortenPath(currentFile), DirectoryCopier.ShortenPath(mergedPath), mergedCount));
							}
						}
					}
				}
				catch (Exception ex)
				{
					// A failure abandons only the current group; the message names the file being
					// read and the loop moves on to the next original file.
					this.ReportMessage(string.Format(ResourceStrings.MergingWriteErrorMessage(), DirectoryCopier.ShortenPath(currentFile), ex.Message));
				}
			}
		}

		/// <summary>
		/// Closes the model lock stream, if any, which deletes its temporary file.
		/// </summary>
		public void Dispose()
		{
			if (this.lockFile != null)
			{
				this.lockFile.Dispose();
			}
		}

		/// <summary>
		/// Runs on the dispatch scheduler and creates a new RunStartedEventArgs for each raise.
		/// </summary>
		private void OnRunStarted()
		{
			if (this.RunStarted != null)
			{
				this.RunStarted(this, new RunStartedEventArgs());
			}
		}

		/// <summary>
		/// Chosen once in the full constructor; Dispatch runs actions inline only while it is null.
		/// </summary>
		private TaskScheduler taskScheduler;

		internal EventHandler<ImportEventArgs> ExportCompleted;

		public EventHandler<ImportEventArgs> FileWritten;

		private readonly IExperiment experiment;

		private readonly string experimentName;

		private readonly Guid experimentId;

		/// <summary>
		/// Temporary model stream opened by the Experiment2 constructor; it is null when the full
		/// constructor is used directly.
		/// </summary>
		private readonly FileStream lockFile;

		private readonly IExperimentRunner experimentRunner;

		private readonly string outputDirectory;

		private readonly string modelName;

		private readonly Guid modelId;

		private readonly DateTime startingTime;

		/// <summary>
		/// Captured context also given to every ReplicationExperimentContext that RunScenarios
		/// creates.
		/// </summary>
		private readonly SynchronizationContext syncContext;

		private readonly DateTime endTime;

		private readonly double runLengthHours;

		private readonly double warmupHours;

		private readonly double confidenceLevel;

		private readonly StatisticConfidenceIntervalType confidenceIntervalType;

		private readonly int replicationCount;

		private readonly int threadCount;

		private readonly bool exportEnabled;

		private readonly IReplicationRunner replicationRunner;

		private readonly ReplicationFlags flags;

		private readonly bool excludePopulationStatistics;

		private readonly bool outputCSVStatsFile;

		private readonly string[] supportFiles;

		private readonly Dictionary<string, RunReplicationActiveTableExportBinding[]> tableExportBindings;

		private readonly Dictionary<string, RunReplicationActiveExportDataConnectorConfiguration[]> dataConnectorConfigurations;

		/// <summary>
		/// Last percentage passed to UpdateProgress; it starts at 0.
		/// </summary>
		private int activeId;

		/// <summary>
		/// First scenario registered under each name by ReportScenarioStart.
		/// </summary>
		private Dictionary<string, IScenario> givenScenarios = new Dictionary<string, IScenario>();

		private readonly Dictionary<string, List<string>> perfileList = new Dictionary<string, List<string>>();

		/// <summary>
		/// Guards changes to perfileList made by HandleRunResults.
		/// </summary>
		private readonly object fileMergeLock = new object();
	}
}
