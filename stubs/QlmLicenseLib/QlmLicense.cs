// Stand-in for the licence library QlmLicenseLib (a licence server that can't be had): always refuses.
// No server is reachable, no signature verifies, no key activates and the status is never valid, so the
// engine's licence check stays in force. Keys, cookies and settings given to it are only kept in memory.
namespace QlmLicenseLib
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    public class QlmLicense
    {
        internal const string NoServerMessage = "No licence server can be reached; the licence cannot be checked.";

        private readonly Dictionary<string, string> cookies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string storedActivationKey;
        private string storedComputerKey;

        public string SdkLicense { get; set; }

        public bool ValidateOnServer { get; set; }

        public string ApplicationVersion { get; set; }

        /// <summary>No web service is known; null unless a settings file names one.</summary>
        public string DefaultWebServiceUrl => GetSetting("DefaultWebServiceUrl") ?? GetSetting("WebServiceUrl");

        /// <summary>No public key is shipped, so no signature can be verified.</summary>
        public string RsaPublicKey => GetSetting("RsaPublicKey");

        /// <summary>Folder name under the common data folder where keys and licence files are kept.</summary>
        public string StoreKeysCommonDataFolder => GetSetting("StoreKeysCommonDataFolder") ?? "LicenseKeys";

        public int ProductID => 0;

        public int NumberOfLicenses => 0;

        public DateTime ExpiryDate => DateTime.MinValue;

        public int FloatingLicenseMaxOfflineDuration => 0;

        public bool IsValid()
        {
            // This is always false, whatever keys were stored, unlike QLM, which checks the stored
            // licence keys.
            return false;
        }

        public ELicenseStatus GetStatus()
        {
            // Neither the product nor this machine holds a valid key.
            return ELicenseStatus.EKeyInvalid | ELicenseStatus.EKeyProductInvalid | ELicenseStatus.EKeyMachineInvalid;
        }

        /// <summary>Feature bits of the given feature set; an unlicensed product has none.</summary>
        public int GetFeatures(int featureSet)
        {
            return 0;
        }

        public bool PingEx(string webServiceUrl, out string message, out DateTime serverTime)
        {
            message = NoServerMessage;
            serverTime = DateTime.MinValue;
            return false;
        }

        public ILicenseInfo GetLicenseInfo(string webServiceUrl, string activationKey, bool includeActivations, out string licenseXml, out string activationInfo)
        {
            licenseXml = null;
            activationInfo = NoServerMessage;
            return null;
        }

        public string GetProductProperties(string webServiceUrl, string activationKey, out string message)
        {
            message = NoServerMessage;
            return null;
        }

        /// <summary>No server holds an activation log, so none is read.</summary>
        public void GetActivationLog(string webServiceUrl, string activationKey, ref string activationLog, out string message)
        {
            activationLog = null;
            message = NoServerMessage;
        }

        public bool ValidateSignature(string signedXml, string rsaPublicKey, out string errorMessage)
        {
            // The signed XML and the key are ignored, so this always fails; QLM checks the
            // signature against the given RSA public key.
            errorMessage = "The signature cannot be verified: no licence key is available.";
            return false;
        }

        public ILicenseInfo ReadLicenseXml(string licenseXml, string computerKey, out string errorMessage)
        {
            errorMessage = "The licence file cannot be read: its signature cannot be verified.";
            return null;
        }

        public string GetComputerID(ELicenseBinding binding)
        {
            if (binding == ELicenseBinding.ComputerName)
            {
                return Environment.MachineName;
            }
            return new QlmHardware().GetUniqueSystemIdentifier1();
        }

        public void ActivateLicense(string webServiceUrl, string activationKey, string computerId, string computerName, string version, string userData, out string response)
        {
            // No request is sent and the reply is always this fixed text; QLM sends the activation
            // to the given web service and returns its reply.
            response = NoServerMessage;
        }

        /// <summary>Reads an activation reply; without a server there is never a successful one.</summary>
        public bool ParseResults(string response, ref ILicenseInfo licenseInfo, ref string message)
        {
            message = string.IsNullOrEmpty(response) ? NoServerMessage : response;
            return false;
        }

        public string ValidateLicenseEx(string computerKey, string computerId)
        {
            return "The licence is not valid on this computer.";
        }

        public bool ReleaseLicense(string webServiceUrl, string activationKey, string computerId, string computerKey, bool deleteKeys, out string response)
        {
            response = NoServerMessage;
            return false;
        }

        public void StoreKeys(string activationKey, string computerKey)
        {
            storedActivationKey = activationKey;
            storedComputerKey = computerKey;
        }

        public bool ReadKeys(ref string activationKey, ref string computerKey)
        {
            if (string.IsNullOrEmpty(storedActivationKey) && string.IsNullOrEmpty(storedComputerKey))
            {
                return false;
            }
            activationKey = storedActivationKey;
            computerKey = storedComputerKey;
            return true;
        }

        public bool DeleteKeysEx(bool deleteUserKeys, bool deleteMachineKeys, bool deleteLicenseFile, bool deleteCookies, out string message)
        {
            if (deleteUserKeys || deleteMachineKeys)
            {
                storedActivationKey = null;
                storedComputerKey = null;
            }
            if (deleteCookies)
            {
                cookies.Clear();
            }
            message = string.Empty;
            return true;
        }

        public void StoreCookie(string value, string cookieName, int slot, out bool updated, out bool failed, out string errorMessage)
        {
            string name = CookieKey(cookieName, slot);
            if (value == null)
            {
                updated = cookies.Remove(name);
            }
            else
            {
                cookies[name] = value;
                updated = true;
            }
            failed = false;
            errorMessage = string.Empty;
        }

        public bool ReadCookie(string cookieName, int slot, out string value)
        {
            return cookies.TryGetValue(CookieKey(cookieName, slot), out value);
        }

        public void DeleteCookie(string cookieName)
        {
            string prefix = cookieName + "#";
            List<string> names = new List<string>();
            foreach (string name in cookies.Keys)
            {
                if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    names.Add(name);
                }
            }
            foreach (string name in names)
            {
                cookies.Remove(name);
            }
        }

        /// <summary>Reads the settings file: each element with text (or a value attribute) becomes a setting.</summary>
        public void LoadSettings(string settingsFile)
        {
            settings.Clear();
            XmlDocument document = new XmlDocument { XmlResolver = null };
            document.Load(settingsFile);
            foreach (XmlElement element in document.GetElementsByTagName("*"))
            {
                string value = element.HasAttribute("value") ? element.GetAttribute("value") : (element.HasChildNodes && element.ChildNodes.Count == 1 && element.FirstChild is XmlText ? element.InnerText : null);
                if (value != null)
                {
                    settings[element.LocalName] = value.Trim();
                }
            }
        }

        public bool ValidateSettingsFile(string settingsFile, out string reasonInvalid)
        {
            if (!File.Exists(settingsFile))
            {
                reasonInvalid = "The licence settings file does not exist: " + settingsFile;
                return false;
            }
            try
            {
                XmlDocument document = new XmlDocument { XmlResolver = null };
                document.Load(settingsFile);
            }
            catch (XmlException ex)
            {
                reasonInvalid = "The licence settings file is not valid XML: " + ex.Message;
                return false;
            }
            reasonInvalid = null;
            return true;
        }

        private string GetSetting(string name)
        {
            return settings.TryGetValue(name, out string value) && value.Length > 0 ? value : null;
        }

        private static string CookieKey(string cookieName, int slot)
        {
            return cookieName + "#" + slot;
        }
    }
}
