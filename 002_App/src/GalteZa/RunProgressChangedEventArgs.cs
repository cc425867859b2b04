using System;

namespace GalteZa
{
    /// <summary>
    /// Raised as an experiment run progresses.
    /// </summary>
    public class RunProgressChangedEventArgs : EventArgs
    {
        public RunProgressChangedEventArgs(int progressPercentage)
        {
            ProgressPercentage = progressPercentage;
        }

        public int ProgressPercentage { get; private set; }
    }
}
