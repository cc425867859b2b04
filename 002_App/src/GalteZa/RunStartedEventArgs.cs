using System;

namespace GalteZa
{
    /// <summary>
    /// Raised when an experiment run starts.
    /// </summary>
    public class RunStartedEventArgs : EventArgs
    {
        public RunStartedEventArgs()
        {
        }
    }
}
