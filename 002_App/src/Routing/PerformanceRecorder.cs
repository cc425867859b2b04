/*
 * Measures simulation speed by sampling at intervals of simulated time through a recurring
 * calendar event started by Begin. Each sample records the simulated time reached, the wall-clock
 * time spent since the previous sample, and whether a replication was running. SetPhase also
 * samples. Past 2000 records the list is halved and the interval doubles, keeping it bounded.
 */
using App.Experiments;
using Constraints;
using Scheduling;
using System;
using System.Collections.Generic;
using Dorvetec.Engine.Profiling;

namespace Routing
{
	internal class PerformanceRecorder
	{
		private const int MaxRecords = 2000;

		private static readonly TimeSpan InitialInterval = TimeSpan.FromSeconds(1.0);

		private readonly List<Dorvetec.Engine.Profiling.SimulationPerformanceRecord> records = new List<Dorvetec.Engine.Profiling.SimulationPerformanceRecord>();

		private TimeSpan lastWallClock = TimeSpan.Zero;

		private ModelSession.RunRequest? phase;

		public List<Dorvetec.Engine.Profiling.SimulationPerformanceRecord> Records()
		{
			return records;
		}

		private void AddRecord(DateTime simulationTime, TimeSpan wallClockTime, bool isAnimated)
		{
			TimeSpan zero = TimeSpan.Zero;
			if (Records().Count > 0)
			{
				zero = simulationTime - Records()[Records().Count - 1].SimulationDateTime;
			}
			Records().Add(new Dorvetec.Engine.Profiling.SimulationPerformanceRecord(simulationTime, zero, wallClockTime, isAnimated));
		}

		private bool Compact()
		{
			// Merging needs pairs, so an odd count waits one more record: 2001 records stay as
			// they are, while 2002 merge into 1001.
			if (Records().Count > MaxRecords && Records().Count % 2 == 0)
			{
				for (int i = 0; i < Records().Count; i += 2)
				{
					Dorvetec.Engine.Profiling.SimulationPerformanceRecord first = Records()[i];
					Dorvetec.Engine.Profiling.SimulationPerformanceRecord second = Records()[i + 1];
					// Each pair keeps the later time, sums both spans and both wall-clock times,
					// and counts as animated if either half was.
					Records()[i / 2] = new Dorvetec.Engine.Profiling.SimulationPerformanceRecord(second.SimulationDateTime, first.SimulationTimeSpan + second.SimulationTimeSpan, first.WallClockTime + second.WallClockTime, first.IsAnimated || second.IsAnimated);
				}
				Records().RemoveRange(Records().Count / 2, Records().Count / 2);
				return true;
			}
			return false;
		}

		public void Clear()
		{
			records.Clear();
		}

		public void Begin(Calendar calendar, ProfilerHost host)
		{
			// The interval is in simulated hours, starting at one second (1/3600 hour), and lives
			// in the closure so that doublings persist across firings.
			double interval = InitialInterval.TotalHours;
			lastWallClock = TimeSpan.Zero;
			phase = null;
			CalendarEvent tick = calendar.Pool().Rent();
			tick.SetActive(false);
			tick.SetMode(TableChangeKind.Change1);
			tick.SetCallback(new TableRowHandler(delegate (CalendarEvent firedEvent)
			{
				// The first firing, scheduled at priority 0, only sets the wall-clock baseline;
				// later firings take a sample.
				if (firedEvent.Priority() == 0d)
				{
					lastWallClock = host.Elapsed();
				}
				else
				{
					Sample(calendar, host);
					if (Compact())
					{
						interval *= 2d;
					}
				}
				tick.SetPriority(calendar.CurrentHours() + interval);
				calendar.Schedule(tick);
			}));
			tick.SetPriority(0d);
			calendar.Schedule(tick);
		}

		private bool IsRunning()
		{
			ModelSession.RunRequest? current = phase;
			ModelSession.RunRequest valueOrDefault = current.GetValueOrDefault();
			if (current.HasValue)
			{
				// Only the ReplicationRunning phase counts as animated; no phase yet, or any other
				// phase, records false.
				return valueOrDefault == ModelSession.RunRequest.ReplicationRunning;
			}
			return false;
		}

		private void Sample(Calendar calendar, ProfilerHost host)
		{
			TimeSpan timeSpan = host.Elapsed();
			AddRecord(calendar.CurrentTime(), timeSpan - lastWallClock, IsRunning());
			lastWallClock = timeSpan;
		}

		public void SetPhase(ModelSession.RunRequest newPhase, Calendar calendar, ProfilerHost host)
		{
			phase = newPhase;
			Sample(calendar, host);
		}
	}
}
