/*
 * Carries the outcome of an authentication attempt to event handlers: two texts plus success and
 * retryable flags, all fixed at construction and read through getter methods.
 */
using System;

namespace Expressions2
{
    internal class AuthenticationEventArgs : EventArgs
    {
        private readonly string primaryText;
        private readonly string secondaryText;
        private readonly bool success;
        private readonly bool retryable;

        /// <summary>
        /// Both flags default to false when omitted, so a two-argument call describes a failed,
        /// non-retryable attempt.
        /// </summary>
        public AuthenticationEventArgs(string primaryText, string secondaryText, bool success = false, bool retryable = false)
        {
            this.primaryText = primaryText;
            this.secondaryText = secondaryText;
            this.success = success;
            this.retryable = retryable;
        }

        public string GetPrimaryText()
        {
            return primaryText;
        }

        public string GetSecondaryText()
        {
            return secondaryText;
        }

        public bool IsSuccess()
        {
            return success;
        }

        public bool IsRetryable()
        {
            return retryable;
        }
    }
}
