/*
 * Carries experiment progress to event handlers. The base arguments keep the percentage and user
 * state, and this type adds a status text, the completed replication count and the experimentation
 * status, all fixed at construction.
 */
using System.ComponentModel;

namespace ReplicationRunner
{
    internal class ExperimentProgressEventArgs : ProgressChangedEventArgs
    {
        public string Text { get; }
        public int CompletedReplications { get; }
        public GalteZa.ExperimentationStatus Status { get; }

        public ExperimentProgressEventArgs(int progressPercentage, string text, int completedReplications, GalteZa.ExperimentationStatus status, object userState)
            : base(progressPercentage, userState)
        {
            Text = text;
            CompletedReplications = completedReplications;
            Status = status;
        }
    }
}
