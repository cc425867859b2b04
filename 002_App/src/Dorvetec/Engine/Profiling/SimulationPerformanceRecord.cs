/*
 * Holds one immutable profiling sample: the simulated time it was taken at, how much simulated
 * time passed since the previous sample, the wall-clock time that took, and whether the run was
 * animated, plus a localized tooltip built from them.
 */
using Localization;
using System;
using System.Globalization;
using System.Reflection;

namespace Dorvetec.Engine.Profiling
{
	[Obfuscation(Exclude = true)]
	internal struct SimulationPerformanceRecord
	{
		public DateTime SimulationDateTime { get; }

		public TimeSpan SimulationTimeSpan { get; }

		public TimeSpan WallClockTime { get; }

		public double WallClockTimeSeconds => WallClockTime.TotalSeconds;

		public bool IsAnimated { get; }

		/// <summary>
		/// The rate argument is simulated seconds per wall-clock second, so 60 s simulated over 2 s
		/// of wall clock gives 30.
		/// </summary>
		public string Tooltip => string.Format(CultureInfo.CurrentCulture, ResourceStrings.TracePerformanceObservation(), SimulationDateTime, SimulationTimeSpan.TotalSeconds / WallClockTimeSeconds, IsAnimated ? ResourceStrings.TracePerformanceObservationRun() : ResourceStrings.TracePerformanceObservationFastForward());

		public SimulationPerformanceRecord(DateTime simulationDateTime, TimeSpan simulationTimeSpan, TimeSpan wallClockTime, bool isAnimated)
		{
			SimulationDateTime = simulationDateTime;
			SimulationTimeSpan = simulationTimeSpan;
			WallClockTime = wallClockTime;
			IsAnimated = isAnimated;
		}
	}
}
