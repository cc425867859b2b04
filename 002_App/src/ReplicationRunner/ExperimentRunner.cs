/*
 * Runs an experiment's outstanding replications through an experimentation context and collects
 * their results. Run first counts the work: every active scenario that satisfies its constraints
 * contributes its required minus completed replications, or a single given scenario contributes a
 * fixed count. SubmitReplications then queues one job per replication, ordered so that replication
 * 1 of every scenario goes before replication 2 of any. Run then waits for results until that many
 * have finished, reporting progress and recording results as they come.
 */
using Experimentation;
using System;
using System.Collections.Generic;
using GalteZa.Extensions;
using System.Threading;
using GalteZa;

namespace ReplicationRunner
{
	internal class ExperimentRunner : IExperimentRunner
	{
		/// <summary>
		/// When null, the runner works over all scenarios of the experiment; otherwise only this
		/// one is run.
		/// </summary>
		private readonly ScenarioInstance scenario;
		private readonly int replicationCount;
		/// <summary>
		/// One queued replication; scenarioIndex orders scenarios that share a replication number.
		/// </summary>
		internal class ReplicationJob
		{
			internal int replicationNumber;
			internal int scenarioIndex;
			internal IScenario scenario;
		}
		internal ExperimentRunner(ScenarioInstance scenario, int replicationCount)
		{
			this.scenario = scenario;
			this.replicationCount = replicationCount;
		}

		public void Run(IExperimentationContext context)
		{
			List<IScenario> list = new List<IScenario>();
			int num = 0;
			if (this.scenario == null)
			{
				foreach (IScenario current in context.Experiment.Scenarios)
				{
					if (current.Active && current.SatisfiesAllConstraints())
					{
						// A scenario with 10 required and 7 completed contributes 3; one already
						// complete or over-complete is skipped.
						int num2 = current.ReplicationsRequired - current.ReplicationsCompleted;
						if (num2 > 0)
						{
							list.Add(current);
							num += num2;
						}
					}
				}
			}
			else
			{
				// In single-scenario mode the list stays empty and SubmitReplications uses the
				// stored scenario instead.
				num += this.replicationCount;
			}
			// With nothing outstanding nothing is submitted and the context is never waited on.
			if (num != 0)
			{
				CancellationTokenSource cts = new CancellationTokenSource();
				this.SubmitReplications(context, list, cts);
				int num3 = 0;
				while (num3 < num)
				{
					// A null result ends the wait early, even if fewer results than submitted have
					// arrived.
					IReplicationResults replicationResults = context.WaitForResults();
					if (replicationResults == null)
					{
						break;
					}
					ExperimentationStatus status = replicationResults.Status;
					// Only statuses in the range Successful through Error (a failed replication)
					// count toward completion.
					if (status >= ExperimentationStatus.CompletedSuccessfully && status <= ExperimentationStatus.Error)
					{
						num3++;
					}
					// Only successful or cancelled results are recorded and reported; an Error
					// result counts toward completion but is not recorded.
					if (status == ExperimentationStatus.CompletedSuccessfully || status == ExperimentationStatus.Cancelled)
					{
						// With 8 replications and 2 counted, progress is 0.25, reported as 25.
						double num4 = (double)num3 / (double)num;
						context.ReportProgress((int)(num4 * 100.0), null);
						context.RecordReplicationResults(replicationResults);
					}
				}
				cts.Cancel();
			}
		}

		private void SubmitReplications(IExperimentationContext context, List<IScenario> scenarios, CancellationTokenSource cts)
		{
			List<ReplicationJob> list = new List<ReplicationJob>();
			int i = 0;
			// Scenario indexes start at 1 in this branch; the single-scenario branch leaves them
			// at 0.
			if (this.scenario == null)
			{
				foreach (IScenario item in scenarios)
				{
					i++;
					// Replication numbers are 1-based and continue after the completed ones: 7
					// completed of 10 gives jobs 8, 9 and 10.
					for (int j = item.ReplicationsCompleted; j < item.ReplicationsRequired; j++)
					{
						list.Add(new ReplicationJob
						{
							scenario = item,
							scenarioIndex = i,
							replicationNumber = j + 1
						});
					}
					if (cts.IsCancellationRequested)
					{
						return;
					}
				}
			}
			else
			{
				for (int k = 0; k < this.replicationCount; k++)
				{
					list.Add(new ReplicationJob
					{
						scenario = this.scenario,
						scenarioIndex = i,
						replicationNumber = k + 1
					});
				}
			}
			// Sorting by replication number, then scenario index, interleaves scenarios: A and B
			// needing replications 1 and 2 are submitted as A1, B1, A2, B2.
			list.Sort((first, second) =>
			{
				int result = first.replicationNumber - second.replicationNumber;
				if (result == 0)
				{
					result = first.scenarioIndex - second.scenarioIndex;
				}
				return result;
			});
			foreach (ReplicationJob job in list)
			{
				context.SubmitReplication(job.scenario, job.replicationNumber, null);
				if (cts.IsCancellationRequested)
				{
					return;
				}
			}
		}
	}
}
