/*
 * Implements ILicenseManager with fixed, inert answers: no license, no features, zero counts and
 * empty identity strings, and methods that would act do nothing. StartDate and EndMaintenanceDate
 * are DateTime.MinValue, while KillDate is DateTime.MaxValue.
 */
using System;
using System.Collections.Generic;
using Expressions2;

namespace Calendars
{
    internal class NullLicenseProvider : ILicenseManager
    {
        public bool ManageLicensing(bool interactive, string context)
        {
            return false;
        }

        public bool Authenticate(string credentials, out int errorCode, out string errorMessage)
        {
            // Authentication always fails with code -1 and a fixed message, and it raises no
            // event.
            errorCode = -1;
            errorMessage = "Not used";
            return false;
        }

        public void Selected(bool isSelected)
        {
        }

        public void FeatureStart(string featureName)
        {
        }

        public void FeatureEnd(string featureName)
        {
        }

        public void ShutdownLicensing()
        {
        }

        public string UserName => string.Empty;

        public string Organization => string.Empty;

        public string SerialNumber => string.Empty;

        public bool HasLicense => false;

        public bool IsRoamedLicense => false;

        public string FailureSummary => null;

        public bool HasFeature(char feature)
        {
            return false;
        }

        public int GetCount(char feature)
        {
            return 0;
        }

        public DateTime StartDate => DateTime.MinValue;

        public DateTime KillDate => DateTime.MaxValue;

        public DateTime EndMaintenanceDate => DateTime.MinValue;

        public IEnumerable<string> InstalledLicenseSummaries => null;

        public event EventHandler<AuthenticationEventArgs> AuthenticationCompleted;

        /// <summary>
        /// Raises AuthenticationCompleted with empty texts. The optional flags default to false, so
        /// subscribers see an unsuccessful, non-retryable result. Nothing happens when no handler
        /// is attached.
        /// </summary>
        public void RaiseAuthenticationCompleted()
        {
            if (AuthenticationCompleted != null)
            {
                AuthenticationCompleted(this, new AuthenticationEventArgs(string.Empty, string.Empty));
            }
        }

        public bool IsThisOneOfYours(string candidate)
        {
            return false;
        }

        /// <summary>
        /// Reads as null and ignores any value that is set, so no choice is stored.
        /// </summary>
        public bool? ReturnLicenseOnExit
        {
            get { return null; }
            set { }
        }
    }
}
