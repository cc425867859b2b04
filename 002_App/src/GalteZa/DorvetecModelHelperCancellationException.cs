using System;

namespace GalteZa
{
    /// <summary>
    /// Thrown when a model helper add-in cancels an operation; carries the add-in's title and details.
    /// </summary>
    public class DorvetecModelHelperCancellationException : Exception
    {
        public DorvetecModelHelperCancellationException(string title, string details, string message) : base(message)
        {
            Title = title;
            Details = details;
        }

        public string Title { get; private set; }
        public string Details { get; private set; }
    }
}
