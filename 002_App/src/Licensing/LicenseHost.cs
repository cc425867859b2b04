using System;
using QlmLicenseLib;

namespace Licensing
{
    /// <summary>
    /// Holds the licence library's licence object and runs the checks the licence classes ask of
    /// it: validating the stored keys at startup, trying a given key, and storing keys.
    /// </summary>
    internal class LicenseHost
    {
        /// <summary>
        /// Statuses that make a licence unusable.
        /// </summary>
        private const ELicenseStatus InvalidStatuses = ELicenseStatus.EKeyInvalid | ELicenseStatus.EKeyProductInvalid | ELicenseStatus.EKeyMachineInvalid | ELicenseStatus.EKeyExpired;

        protected QlmLicense cr;

        private ELicenseStatus lastStatus = ELicenseStatus.EKeyInvalid;

        public LicenseHost()
        {
            this.cr = new QlmLicense();
        }

        /// <summary>
        /// For hosts whose licence object the derived class supplies.
        /// </summary>
        protected LicenseHost(QlmLicense license)
        {
            this.cr = license;
        }

        public QlmLicense GetQlmLicense()
        {
            if (this.cr == null)
            {
                throw new InvalidOperationException("The licence host has no licence object.");
            }
            return this.cr;
        }

        /// <summary>
        /// Validates the keys stored on this computer. activatedHere tells whether an activation
        /// key is stored here; message gets the reason when the licence is not valid.
        /// </summary>
        public virtual bool ValidateLicenseAtStartup(string computerName, ELicenseBinding licenseBinding, ref bool activatedHere, ref string message)
        {
            QlmLicense license = this.GetQlmLicense();
            string activationKey = null;
            string computerKey = null;
            if (!license.ReadKeys(ref activationKey, ref computerKey) || string.IsNullOrWhiteSpace(activationKey))
            {
                activatedHere = false;
                this.lastStatus = license.GetStatus();
                message = "No licence key is stored on this computer.";
                return false;
            }
            activatedHere = true;
            string computerId = licenseBinding == ELicenseBinding.ComputerName && !string.IsNullOrEmpty(computerName) ? computerName : license.GetComputerID(licenseBinding);
            return this.Validate(computerKey, computerId, ref message);
        }

        /// <summary>
        /// Tries an existing activation of the given keys on the computer id (worked out from the
        /// binding when empty). The keys stay stored only when they are valid.
        /// </summary>
        public bool A(string activationKey, string computerKey, ref string computerId, ELicenseBinding licenseBinding, ref bool activatedHere, ref string message)
        {
            QlmLicense license = this.GetQlmLicense();
            if (string.IsNullOrWhiteSpace(computerId))
            {
                computerId = license.GetComputerID(licenseBinding);
            }
            string previousActivationKey = null;
            string previousComputerKey = null;
            bool hadKeys = license.ReadKeys(ref previousActivationKey, ref previousComputerKey);
            license.StoreKeys(activationKey, computerKey);
            activatedHere = !string.IsNullOrWhiteSpace(activationKey);
            if (this.Validate(computerKey, computerId, ref message))
            {
                return true;
            }
            if (hadKeys)
            {
                license.StoreKeys(previousActivationKey, previousComputerKey);
            }
            else
            {
                license.DeleteKeysEx(true, true, false, false, out string deleteMessage);
            }
            return false;
        }

        /// <summary>
        /// Whether the last check found a key that still has to be activated on this computer.
        /// </summary>
        public bool E()
        {
            return (this.lastStatus & (ELicenseStatus.EKeyMachineInvalid | ELicenseStatus.EKeyNeedsActivation)) != 0;
        }

        /// <summary>
        /// Whether the last check found an expired licence, which a new activation renews.
        /// </summary>
        public bool c()
        {
            return (this.lastStatus & ELicenseStatus.EKeyExpired) != 0;
        }

        /// <summary>
        /// The activation key stored on this computer, or an empty string.
        /// </summary>
        public string hzg()
        {
            string activationKey = null;
            string computerKey = null;
            return this.GetQlmLicense().ReadKeys(ref activationKey, ref computerKey) ? activationKey ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// Stores the product key (and computer key, when one is given) and validates them on the
        /// computer id (this computer's when empty). computerKeyRequired tells whether a computer key
        /// must still be got by activation; errorMessage gets the reason when the keys are not valid.
        /// </summary>
        public void StoreKeys(string productKey, string computerKey, string computerId, ref bool computerKeyRequired, ref string errorMessage)
        {
            QlmLicense license = this.GetQlmLicense();
            license.StoreKeys(productKey, computerKey);
            if (string.IsNullOrEmpty(computerId))
            {
                computerId = license.GetComputerID(ELicenseBinding.ComputerName);
            }
            computerKeyRequired = string.IsNullOrEmpty(computerKey);
            string message = null;
            if (!this.Validate(computerKey, computerId, ref message))
            {
                errorMessage = message;
            }
        }

        private bool Validate(string computerKey, string computerId, ref string message)
        {
            QlmLicense license = this.GetQlmLicense();
            string validationMessage = license.ValidateLicenseEx(computerKey ?? string.Empty, computerId);
            this.lastStatus = license.GetStatus();
            if (license.IsValid() && (this.lastStatus & InvalidStatuses) == 0)
            {
                return true;
            }
            message = string.IsNullOrEmpty(validationMessage) ? "The licence is not valid (" + this.lastStatus + ")." : validationMessage;
            return false;
        }
    }
}
