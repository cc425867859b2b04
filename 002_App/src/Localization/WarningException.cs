using System;

namespace Localization
{
    /// <summary>
    /// Exception whose Message falls back to a resource string when it was built without one.
    /// </summary>
    internal class WarningException : Exception
    {
        private string message;

        //------------------------------------------------------------

        /// <summary>
        /// Constructs an exception that uses the default message
        /// </summary>
        public WarningException()
            : this(null)
        {
        }

        //------------------------------------------------------------

        /// <summary>
        /// Constructs an exception with the given string.  The String will be the exception's message
        /// </summary>
        /// <param name="message">The exception's message</param>
        public WarningException(string message)
        {
            // May be null; Message then substitutes the default instead of returning null.
            this.message = message;
        }
        //------------------------------------------------------------

        /// <summary>
        /// The exception's message, or the default message when none was given
        /// </summary>
        /// <returns>A string containing the exception's message</returns>
        public override string Message
        {
            get
            {
                // Only null triggers the fallback; an empty string is returned as it stands.
                if (this.message == null)
                    return ResourceStrings.DefaultLicenseExceptionMessage();
                else
                    return this.message;

            }
        }
    }
}
