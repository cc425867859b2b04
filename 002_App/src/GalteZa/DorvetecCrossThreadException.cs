using System;

namespace GalteZa
{
    /// <summary>
    /// Thrown when the API is used from a thread other than the one that owns the model.
    /// </summary>
    public class DorvetecCrossThreadException : InvalidOperationException
    {
        public DorvetecCrossThreadException()
        {
        }

        public DorvetecCrossThreadException(string message) : base(message)
        {
        }
    }
}
