using System;

namespace GalteZa
{
    /// <summary>
    /// Error raised by the engine while running a model or serving an API call.
    /// </summary>
    public class DorvetecRuntimeException : Exception
    {
        public DorvetecRuntimeException(string message) : base(message)
        {
        }

        public DorvetecRuntimeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
