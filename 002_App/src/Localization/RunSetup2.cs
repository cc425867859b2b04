/*
 * Pairs a model session with an index for run-start events, and provides a read-only copy of run
 * timing settings. RunSetup2 takes its five values once, from another IRunSetup or from explicit
 * arguments. The interface's setters are kept, but each one throws, so the values never change
 * after construction.
 */
using System;
using GalteZa;

namespace Localization
{
    class RunStartedEventArgs2 : EventArgs
    {
        private App.Experiments.ModelSession session;

        private int index;

        /// <summary>
        /// Stores the session reference and index as given, without checking either.
        /// </summary>
        internal RunStartedEventArgs2(App.Experiments.ModelSession d, int num)
        {
            session = d;
            index = num;
        }

        public App.Experiments.ModelSession Run()
        {
            return session;
        }

        public int Index()
        {
            return index;
        }
    }

    class RunSetup2 : IRunSetup
    {
        private readonly RunStartingTimeType startingTimeType;
        private readonly DateTime startingTime;
        private readonly RunEndingTimeType endingTimeType;
        private readonly DateTime endingTime;
        private readonly TimeSpan warmupPeriod;

        /// <summary>
        /// Reads each setting once, so later changes to setup do not show here; a null setup throws
        /// on the first property read.
        /// </summary>
        public RunSetup2( IRunSetup setup )
        {
            startingTimeType = setup.StartingTimeType;
            startingTime = setup.StartingTime;
            endingTime = setup.EndingTime;
            endingTimeType = setup.EndingTimeType;
            warmupPeriod = setup.WarmupPeriod;
        }

        /// <summary>
        /// The arguments come in the order start type, start time, end type, end time, warmup.
        /// </summary>
        public RunSetup2( RunStartingTimeType startType,
               DateTime dateTime,
               RunEndingTimeType endType,
               DateTime dateTime2,
               TimeSpan timeSpan )
        {
            startingTimeType = startType;
            startingTime = dateTime;
            endingTime = dateTime2;
            endingTimeType = endType;
            warmupPeriod = timeSpan;
        }

        public RunStartingTimeType StartingTimeType
        {
            get => startingTimeType;
            // Throws NotSupportedException so the copy stays fixed even through the IRunSetup
            // interface.
            set => throw new NotSupportedException();
        }

        public DateTime StartingTime
        {
            get => startingTime;
            set => throw new NotSupportedException();
        }

        public RunEndingTimeType EndingTimeType
        {
            get => endingTimeType;
            set => throw new NotSupportedException();
        }

        public DateTime EndingTime
        {
            get => endingTime;
            set => throw new NotSupportedException();
        }

        public TimeSpan WarmupPeriod
        {
            get => warmupPeriod;
            set => throw new NotSupportedException();
        }
    }
}
