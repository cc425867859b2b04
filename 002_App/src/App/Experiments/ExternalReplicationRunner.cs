/*
 * Implements the replication runner's hooks for work that runs on the local machine. Model and
 * table data files are named directly by the request and opened from disk, so every "wait for
 * availability" hook completes at once without asking the node client. Results are not uploaded;
 * each set is handed to the postResults delegate under a freshly generated identifier. The runner
 * cache and the cancellation-source map are created here and exposed to the base class through
 * overridden properties.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DorvetecReplicationRunnerContracts;
using Descriptors;
using Constraints;
using Scheduling;
using ReplicationRunner;

namespace App.Experiments
{
	/// <summary>
	/// Keeps the values the base runner asks for through its abstract members; nothing here changes
	/// after construction.
	/// </summary>
	internal class ExternalReplicationRunner : ExternalReplicationRunnerBase
	{
		private readonly ServiceContainer applicationContext;
		private readonly IExternalReplicationRunnerNodeClient callback;
		private readonly IStatisticsArchiveFactory archiveFactory;
		private readonly TextWriter traceWriter;
		/// <summary>
		/// Receives the statistics identifier, the archive, the report model and the groups for
		/// each posted result set.
		/// </summary>
		private readonly Action<string, IStatisticsArchive, ReportModel, GroupStore> postResults;
		private readonly TaskCache<Task<ReplicationRun>> runnerCache;
		private readonly ConcurrentDictionary<string, CancellationTokenSource> cancellationTokenSources;
		private readonly int numberOfThreads;

		public ExternalReplicationRunner(ServiceContainer applicationContext, IExternalReplicationRunnerNodeClient callback, IStatisticsArchiveFactory archiveFactory, int maxThreads, TextWriter traceWriter, Action<string, IStatisticsArchive, ReportModel, GroupStore> postResults)
		{
			this.applicationContext = applicationContext;
			this.callback = callback;
			this.archiveFactory = archiveFactory;
			this.traceWriter = traceWriter;
			this.postResults = postResults;
			// Starts from GetProcessorCount(); a positive maxThreads replaces it with the smaller
			// of the machine's processor count and the cap. With 8 processors, maxThreads 4 gives
			// 4, maxThreads 16 gives 8, and 0 or less keeps the default.
			this.numberOfThreads = this.GetProcessorCount();
			if (maxThreads > 0)
			{
				this.numberOfThreads = Math.Min(Environment.ProcessorCount, maxThreads);
			}
			this.cancellationTokenSources = new ConcurrentDictionary<string, CancellationTokenSource>();
			this.runnerCache = new TaskCache<Task<ReplicationRun>>();
		}

		protected override TaskCache<Task<ReplicationRun>> RunnerCache
		{
			get
			{
				return this.runnerCache;
			}
		}

		protected override ConcurrentDictionary<string, CancellationTokenSource> CancellationTokenSources
		{
			get
			{
				return this.cancellationTokenSources;
			}
		}

		protected override ServiceContainer ApplicationContext
		{
			get
			{
				return this.applicationContext;
			}
		}

		protected override int NumberOfThreads
		{
			get
			{
				return this.numberOfThreads;
			}
		}

		protected override IExternalReplicationRunnerNodeClient GetCallback()
		{
			return this.callback;
		}

		/// <summary>
		/// Runs the action synchronously on the calling thread and always reports success, so a
		/// throwing action propagates to the caller instead of returning false.
		/// </summary>
		protected override bool TryMakeCallback(Action action)
		{
			action();
			return true;
		}

		/// <summary>
		/// The request's file name is used as the model path as it stands; no download or copy
		/// takes place.
		/// </summary>
		protected override Task<string> WaitForModelToBeAvailable(RunReplicationRequest request, IExternalReplicationRunnerNodeClient client)
		{
			return Task.FromResult(request.FileName);
		}

		protected override Task WaitForSupportFilesToBeAvailable(RunReplicationRequest request, IExternalReplicationRunnerNodeClient client)
		{
			 return Task.CompletedTask;
		}

		protected override Stream GetModelStream(string modelFileName)
		{
			 // Read-only, but sharing Read, Write and Delete lets other processes keep the file
			 // open for writing or remove it while the model is read; the buffer is 512 bytes.
			 return new FileStream(modelFileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, 512, FileOptions.None);
		}

		protected override Task<ExternalReplicationRunnerBase.TableDataEntry> WaitForTableDataToBeAvailable(RunReplicationRequest request, RunReplicationRequestTableData tableData, IExternalReplicationRunnerNodeClient client)
		{
			// The table data's own DataFileName becomes the path later passed to
			// GetTableDataStream.
			return Task.FromResult(new ExternalReplicationRunnerBase.TableDataEntry
			{
				FileName = tableData.DataFileName,
				TableData = tableData
			});
		}

		protected override Stream GetTableDataStream(string dataFileName, ModelSession tableData)
		{
			// Opens the file with the same sharing and buffer as GetModelStream; the session
			// argument is not used.
			return new FileStream(dataFileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, 512, FileOptions.None);
		}

		protected override IStatisticsArchiveFactory GetArchiveFactory()
		{
			return this.archiveFactory;
		}

		protected override ExternalReplicationRunnerBase.PostedResults PostResults(IStatisticsArchive archive, ReportModel reportModel, GroupStore groups)
		{
			// A new GUID string per call, so two postings of the same archive get different
			// identifiers.
			string text = Guid.NewGuid().ToString();
			this.postResults(text, archive, reportModel, groups);
			// The repository address stays null because results go to the delegate rather than to
			// a remote store.
			return new ExternalReplicationRunnerBase.PostedResults
				{
					StatisticsID = text,
					StatisticsRepositoryAddress = null
				};
		}

		protected override void TraceInfo(string message)
		{
			// With no writer, trace messages are dropped.
			if (this.traceWriter != null)
			{
				this.traceWriter.WriteLine(message);
			}
		}

		protected override Version RunnerVersion
		{
			get
			{
				 // GetType() reports the runtime type, so this is the version of the assembly that
				 // defines that type.
				 return base.GetType().Assembly.GetName().Version;
			}
		}

		public override void Dispose()
		{
			// The cache is released before the base class is disposed.
			if (this.runnerCache != null)
			{
				this.runnerCache.Dispose();
			}
			base.Dispose();
		}
	}
}
