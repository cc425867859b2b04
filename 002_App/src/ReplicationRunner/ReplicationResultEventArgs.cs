/*
 * Event arguments pairing a replication result with a label and a flag marking whether it is the
 * final result; all three are set once in the constructor.
 */
using System;

using App.Experiments;

namespace ReplicationRunner
{
    internal class ReplicationResultEventArgs : EventArgs
    {
        public ReplicationResultEventArgs(ReplicationResult results, string label, bool isFinal)
        {
            Results = results;
            Label = label;
            IsFinal = isFinal;
        }

        public ReplicationResult Results { get; private set; }
        public string Label { get; private set; }
        public bool IsFinal { get; private set; }
    }
}
