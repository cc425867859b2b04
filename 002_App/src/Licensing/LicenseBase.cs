using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Expressions2;
using Localization;
using ComponentExtensions;
using Support;
using QlmLicenseLib;
using StringExtensions = ComponentExtensions.StringExtensions;

namespace Licensing
{
    /// <summary>
    /// Class that manages licensing for Dorvetec software
    /// </summary>
    abstract class LicenseBase
    {
        /// <summary>
        /// The name of the license file that can be stored in the ProgramData directory or the Public user's Documents folder
        /// </summary>
        private const string LicenseFile = "LicenseFile.xml";

        private const int CookieUserName = 1;
        private const int CookieOrganization = 2;
        private const int CookieSlotThree = 3;
        private const int CookieMaintenanceDate = 4;
        private const int CookieSlotFive = 5;
        private const int CookieSlotSix = 6;
        protected const int CookieSlotSeven = 7;
        private const int CookieExperimenters = 8;
        private const int CookieSchedulers = 9;
        private const int CookieOptQuest = 10;

        private string UserNameVal;

        private string OrganizationVal;

        private string SerialNumberVal;

        /// <summary>
        /// Indicates whether the license information has been retrieved from the license file.
        /// </summary>
        protected bool LicenseChecked;

        /// <summary>
        /// Indicates whether the installation has a valid Dorvetec license
        /// </summary>
        protected bool HasValidLicense;

        /// <summary>
        /// Indicates whether the installation is running from a roamed (soft) license activation.
        /// </summary>
        protected bool IsRoamed;

        /// <summary>
        /// Summary of why the Dorvetec software is not licensed.
        /// </summary>
        protected string FailureReason;

        #region Product Features

        // Local values
        private DateTime StartDateVal = DateTime.MinValue;
        private DateTime KillDateVal = DateTime.MinValue;
        private DateTime EndMaintenanceDateVal = DateTime.MinValue;

        [Flags]
        private enum FeatureTier
        {
            Evaluation = 1,
            Expired = 2,
            Developer = 4,
            Sandbox = 8,
            Professional = 16,
            Enterprise = 32,
            Premium = 64,
            Unlimited = 65
        }

        [Flags]
        private enum AddonFlags
        {
            BaseAccess = 1,
            PortalAccess = 2,
            BasicAccess = 3,
            StandardAccess = 4,
            ExtendedAccess = 5,
            FullAccess = 6,
            OptQuestAccess = 64,
            AdvancedAccess = 128
        }

        [Flags]
        private enum ModuleFlags
        {
            BaseModule = 1,
            StandardModule = 2,
            AdvancedModule = 4,
            ReportingModule = 8,
            AnalyticsModule = 9,
            IntegrationModule = 10,
            ScheduleModule = 11,
            EnterpriseModule = 12,
            ExperimentModule = 3,
            ConnectorModule = 5,
            SupportModule = 9
        }

        #endregion Product Features

        /// <summary>
        /// Maximum experimenter count allowed by the license
        /// </summary>
        protected int ExperimenterCount;
        /// <summary>
        /// Maximum scheduler count allowed by the license
        /// </summary>
        protected int SchedulerCount;
        /// <summary>
        /// Maximum OptQuest user count allowed by the license
        /// </summary>
        protected int OptQuestCount;

        /// <summary>
        /// Gets the license manager that holds the QLM license object
        /// </summary>
        protected LicenseHost LicenseManager;

        /// <summary>
        /// Source of the license entries
        /// </summary>
        protected readonly LicenseSource LicenseSource;

        private string BaseLicenseName;

        /// <summary>
        /// Gets or sets a valid license description
        /// </summary>
        /// <returns></returns>
        protected abstract void GetLicense();

        /// <summary>
        /// Obtain the name of the cookie name used to store license cookies.
        /// </summary>
        protected abstract string COOKIE_NAME { get; }

        /// <summary>
        /// Creates the license object and its license manager.
        /// </summary>
        /// <param name="baseLicenseName"></param>
        /// <param name="licenseSource"></param>
        public LicenseBase(string baseLicenseName, LicenseSource licenseSource)
        {
            BaseLicenseName = baseLicenseName;
            LicenseSource = licenseSource;
            // A QLM settings file beside the assembly selects the settings-based manager; without
            // one the default host is used.
            if (File.Exists(GetLicenseFilePath()))
                LicenseManager = new SettingsLicenseManager(GetLicenseFilePath());
            else
                LicenseManager = new LicenseHost();
            LicenseManager.GetQlmLicense().SdkLicense = "YOUR-QLM-SDK-LICENSE-KEY";
            // Validation stays local; RefreshFromServer is the only place in this class that
            // contacts the server.
            LicenseManager.GetQlmLicense().ValidateOnServer = false;
        }

        /// <summary>
        /// Checks whether the license grants portal access
        /// </summary>
        /// <returns></returns>
        protected bool IsLicenseValid()
        {
            if (LicenseManager.GetQlmLicense().IsValid() == false)
                return false;

            AddonFlags portalFeatures = (AddonFlags)LicenseManager.GetQlmLicense().GetFeatures(2);
            // Feature set 2 holds the add-on bits; portal access needs the PortalAccess bit (2) to
            // be set.
            return portalFeatures.HasFlag(AddonFlags.PortalAccess);
        }

        /// <summary>
        /// Queries the license server for the license info and updates the local values. Returns true if anything changed.
        /// </summary>
        /// <returns></returns>
        protected bool RefreshFromServer()
        {
            // Get the stored product keys
            QlmLicense qlm = LicenseManager.GetQlmLicense();
            string actKey, compKey;
            // Without stored keys there is nothing to ask the server about, so nothing changes.
            if (ReadStoredKeys(out actKey, out compKey)== false)
                return false;

            // Check the server for a license
            string actLicenseFileXml;
            string activationInfo;
            ILicenseInfo info;

            try
            {
                // Passing false here is part of the server request; the license XML and activation
                // info come back through the out parameters.
                info = qlm.GetLicenseInfo(qlm.DefaultWebServiceUrl, actKey, false, out actLicenseFileXml, out activationInfo);
            }
            catch (QlmExceptionDebugger)
            {
                // On a debugger exception during the license check, return false
                return false;
            }

            // A null result leaves every local value and cookie as it was.
            if (info != null)
            {
                bool changed = false;
                // Check for update server's kill date info
                DateTime oldKillDate = KillDate;
                // If expiration date is 0, use max so it never expires!
                if (info.ExpiryDate == DateTime.MinValue)
                    KillDate = DateTime.MaxValue;
                else
                    KillDate = info.ExpiryDate;

                if (KillDate != oldKillDate)
                    changed = true;

                // The maintenance date, user and organization are replaced only when they differ,
                // so each difference also marks the result as changed.
                if (EndMaintenanceDate != info.MaintenanceRenewalDate)
                {
                    SetEndMaintenanceDate(info.MaintenanceRenewalDate);
                    changed = true;
                }

                if (UserName != info.FullName)
                {
                    SetUserName(info.FullName);
                    changed = true;
                }

                if (Organization != info.Company)
                {
                    SetOrganization(info.Company);
                    changed = true;
                }

                // The serial number is updated only when the server returns license XML that has
                // at least one row.
                if (string.IsNullOrWhiteSpace(actLicenseFileXml) == false)
                {
                    System.Data.DataSet ds = new System.Data.DataSet("info");
                    System.Xml.XmlTextReader r = new System.Xml.XmlTextReader(actLicenseFileXml, System.Xml.XmlNodeType.Document, null);
                    // Clearing the resolver keeps the reader from loading external entities or
                    // DTDs named in the server-supplied XML.
                    r.XmlResolver = null;
                    ds.ReadXml(r);

                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // LicenseID comes from the first row of the first table DataSet builds
                        // from the activation license XML; the value is expected to be a boxed
                        // int, so the cast and the serial number depend on that column type.
                        var licenseIDInt = (int)ds.Tables[0].Rows[0]["LicenseID"];
                        this.SetSerialNumber(licenseIDInt.ToString());
                    }
                }

                //
                // Product Properties
                //
                string productPropertiesXml = qlm.GetProductProperties(qlm.DefaultWebServiceUrl, actKey, out activationInfo);
                // An empty properties reply leaves the three counts untouched.
                if (string.IsNullOrWhiteSpace(productPropertiesXml) == false)
                {
                    int experimenterCount = ExperimenterCount;
                    int schedulerCount = SchedulerCount;
                    int optQuestCount = OptQuestCount;
                    QlmProductProperties pp = new QlmProductProperties();
                    string message;
                    // Counts are taken only from properties whose signature matches the license's
                    // RSA public key; unsigned or altered properties leave every count at zero.
                    if (pp.ValidateSignature(productPropertiesXml, LicenseManager.GetQlmLicense().RsaPublicKey, out message))
                    {
                        pp.Deserialize(productPropertiesXml);

                        // Read Product Properties
                        UpdateProductProperties(pp);
                    }
                    else
                    {
                        // Properties could not be verified so clear the counts
                        ExperimenterCount = 0;
                        SchedulerCount = 0;
                        OptQuestCount = 0;
                    }
                    // Compares against the counts captured before validation, so a failed
                    // signature that zeroes nonzero counts still reports a change and rewrites the
                    // cookies.
                    if (ExperimenterCount != experimenterCount
                     || SchedulerCount != schedulerCount
                     || OptQuestCount != optQuestCount)
                        changed = true;

                }

                // Update cookies if values changed
                if (changed)
                    SaveCookies();

                return changed;
            }

            return false;
        }

        /// <summary>
        /// Check if license file for this product is digitally correct
        /// </summary>
        /// <returns></returns>
        protected bool LoadLicenseFile()
        {
            string strErrMsg;
            string licenseFile = GetLicenseFile();
            // Null means neither candidate location holds a license file.
            if (licenseFile == null)
                return false;
            string xml = File.ReadAllText(licenseFile);
            // The file is read only after its signature verifies, so a hand-edited license file is
            // rejected before any of its values are used.
            if (LicenseManager.GetQlmLicense().ValidateSignature(xml, LicenseManager.GetQlmLicense().RsaPublicKey, out strErrMsg) == false)
                return false;

            ILicenseInfo info = LicenseManager.GetQlmLicense().ReadLicenseXml(xml, string.Empty, out strErrMsg);
            if (info != null)
            {
                // Validate serial/activation/computer keys 
                string actKey, compKey;
                if (ReadStoredKeys(out actKey, out compKey) == false)
                    return false;

                // The file must match both stored keys; dashes, surrounding spaces and letter case
                // are ignored, so "AB-12" and "ab12" count as equal.
                if (!ValidateKeys(info.ActivationKey, actKey) || !ValidateKeys(info.ComputerKey, compKey))
                    return false;

                bool changed = false;
                // Check for changed data.
                if (EndMaintenanceDate != info.MaintenanceRenewalDate)
                {
                    SetEndMaintenanceDate(info.MaintenanceRenewalDate);
                    changed = true;
                }

                // Get Company from Users Info
                var userInfo = XDocument.Parse(xml).Descendants("QuickLicenseManager");
                string value = userInfo.Elements("userCompany")?.FirstOrDefault()?.Value;
                if (value != null && Organization != value)
                {
                    SetOrganization(value);
                    changed = true;
                }
                value = userInfo.Elements("userFullName")?.FirstOrDefault()?.Value;
                if (value != null && UserName != value)
                {
                    SetUserName(value);
                    changed = true;
                }

                // Read Product Properties from info
                QlmProductProperties pp = new QlmProductProperties(info.ProductProperties);
                // Product properties are always applied, so a count missing from the file resets
                // that count to zero.
                if (UpdateProductProperties(pp))
                    changed = true;

                // If values changed, store cookies
                if (changed)
                    SaveCookies();

                return changed;
            }
            return false;
        }

        /// <summary>
        /// Reads Product Properties and updates values. Change flag is set to true if anything changed.
        /// </summary>
        /// <param name="pp"></param>
        /// <returns></returns>
        private bool UpdateProductProperties(IQlmProductProperties pp)
        {
            bool changed = false;

            // Read Product Properties
            int experimenterCount = ExperimenterCount;
            object pp1 = pp.GetProperty(string.Empty, "ExperimenterCount")?.PropValue;
            // Only a boxed int is accepted; a missing property or any other type, such as the
            // string "5", sets the count to zero.
            if (pp1 != null && pp1 is int)
                ExperimenterCount = (int)pp1;
            else
                ExperimenterCount = 0;
            if (ExperimenterCount != experimenterCount)
                changed = true;

            int schedulerCount = SchedulerCount;
            pp1 = pp.GetProperty(string.Empty, "SchedulerCount")?.PropValue;
            if (pp1 != null && pp1 is int)
                SchedulerCount = (int)pp1;
            else
                SchedulerCount = 0;
            if (SchedulerCount != schedulerCount)
                changed = true;

            int optQuestCount = OptQuestCount;
            pp1 = pp.GetProperty(string.Empty, "OptQuestCount")?.PropValue;
            if (pp1 != null && pp1 is int)
                OptQuestCount = (int)pp1;
            else
                OptQuestCount = 0;
            if (OptQuestCount != optQuestCount)
                changed = true;

            return changed;
        }

        /// <summary>
        /// Gets the path to the local license file override if it exists
        /// </summary>
        /// <returns></returns>
        private string GetLicenseFile()
        {
            // Find dorvetec Directory in the Public Documents
            string sFullFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Dorvetec", LicenseBase.LicenseFile);

            if (File.Exists(sFullFilePath))
                return sFullFilePath;

            // Find dorvetec Directory in ProgramData

            string licenseFileDirectoryName = LicenseManager.GetQlmLicense().StoreKeysCommonDataFolder;

            // The ProgramData folder name comes from the QLM key-store setting, so it follows
            // whatever folder QLM stores keys in.
            sFullFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), licenseFileDirectoryName, LicenseBase.LicenseFile);
            if (File.Exists(sFullFilePath))
                return sFullFilePath;
            return null;
        }


        /// <summary>
        /// Updates the failure summary from the current license status and the end maintenance date
        /// </summary>
        protected void UpdateFailureSummary()
        {
            ELicenseStatus status = LicenseManager.GetQlmLicense().GetStatus();
            // The bit test only applies when no maintenance date is known; any later maintenance
            // check in this method can overwrite the reason it sets.
            if ((ELicenseStatus.EKeyProductInvalid & status) == ELicenseStatus.EKeyProductInvalid
             && EndMaintenanceDate == DateTime.MinValue)
            {
                // May need to re-create deployable key and reinstall!
                FailureReason = MessageCatalog.ReinstallReason;
                HasValidLicense = false;
            }
            // Maintenance is compared with the build's release date when one is set, so a build
            // released after maintenance ended is refused even if today's date is earlier.
            DateTime now = BuildInfo.ReleaseDate.Ticks > 0 ? BuildInfo.ReleaseDate : DateTime.Now;
            // MinValue means no maintenance date is known, so that case is never treated as
            // expired.
            if (EndMaintenanceDate != DateTime.MinValue && EndMaintenanceDate < now)
            {
                FailureReason = ResourceStrings.LicensingFailureBadVersion();
                HasValidLicense = false;
            }
        }

        /// <summary>
        /// Return product key and computer key.
        /// </summary>
        /// <param name="strProductKey"></param>
        /// <param name="strComputerKey"></param>
        /// <returns></returns>
        protected bool ReadStoredKeys(out string strProductKey, out string strComputerKey)
        {
            strProductKey = strComputerKey = null;
            return LicenseManager.GetQlmLicense().ReadKeys(ref strProductKey, ref strComputerKey);
        }

        /// <summary>
        /// Returns true if the passed in keys match, false otherwise
        /// </summary>
        /// <param name="strKey1"></param>
        /// <param name="strKey2"></param>
        /// <returns></returns>
        protected bool ValidateKeys(string strKey1, string strKey2)
        {
            // Dashes and outer spaces are removed so differently formatted keys compare equal.
            strKey1 = strKey1.Replace("-", "").Trim();
            strKey2 = strKey2.Replace("-", "").Trim();
            return StringExtensions.IsSameIgnoreCase(strKey1, strKey2);
        }

        /// <summary>
        /// Stores the product key and checks the resulting license status.
        /// </summary>
        /// <param name="strProductKey"></param>
        /// <returns></returns>
        protected bool ActivateProductKey(string strProductKey)
        {
            bool calcKeyRequired = false;
            string keyErrorMsg = null;
            // Only the product key is stored; the computer and activation arguments are empty.
            LicenseManager.StoreKeys(strProductKey, string.Empty, string.Empty, ref calcKeyRequired, ref keyErrorMsg);
            ELicenseStatus status = LicenseManager.GetQlmLicense().GetStatus();
            // Activation counts as successful unless the status carries the machine-invalid bit;
            // other failure bits are not checked here.
            return ((status & ELicenseStatus.EKeyMachineInvalid) != ELicenseStatus.EKeyMachineInvalid);
        }

        /// <summary>
        /// Puts license information inside the QLM cookies for this product
        /// </summary>
        protected void SaveCookies()
        {
            QlmLicense qlm = LicenseManager.GetQlmLicense();
            bool cookiesUpdated, cookiesFailed;
            string errorMessage;
            // Every slot is rewritten on each save; slots 3, 5 and 6 receive null, and each call
            // overwrites the previous out results.
            qlm.StoreCookie(UserName, COOKIE_NAME, CookieUserName, out cookiesUpdated, out cookiesFailed, out errorMessage);
            qlm.StoreCookie(Organization, COOKIE_NAME, CookieOrganization, out cookiesUpdated, out cookiesFailed, out errorMessage);
            qlm.StoreCookie((string)null, COOKIE_NAME, CookieSlotThree, out cookiesUpdated, out cookiesFailed, out errorMessage);
            // The maintenance date is stored as ticks so LoadCookies can rebuild the exact
            // DateTime.
            qlm.StoreCookie(EndMaintenanceDate.Ticks.ToString(), COOKIE_NAME, CookieMaintenanceDate, out cookiesUpdated, out cookiesFailed, out errorMessage);
            qlm.StoreCookie((string)null, COOKIE_NAME, CookieSlotFive, out cookiesUpdated, out cookiesFailed, out errorMessage);
            qlm.StoreCookie((string)null, COOKIE_NAME, CookieSlotSix, out cookiesUpdated, out cookiesFailed, out errorMessage);
            qlm.StoreCookie(ExperimenterCount.ToString(), COOKIE_NAME, CookieExperimenters, out cookiesUpdated, out cookiesFailed, out errorMessage);
            qlm.StoreCookie(SchedulerCount.ToString(), COOKIE_NAME, CookieSchedulers, out cookiesUpdated, out cookiesFailed, out errorMessage);
            qlm.StoreCookie(OptQuestCount.ToString(), COOKIE_NAME, CookieOptQuest, out cookiesUpdated, out cookiesFailed, out errorMessage);
        }

        /// <summary>
        /// Retrieves license information stored via the SaveCookies() function.
        /// </summary>
        protected void LoadCookies()
        {
            QlmLicense qlm = LicenseManager.GetQlmLicense();
            string cookieValue;
            if (qlm.ReadCookie(COOKIE_NAME, CookieUserName, out cookieValue))
                SetUserName(cookieValue);
            if (qlm.ReadCookie(COOKIE_NAME, CookieOrganization, out cookieValue))
                SetOrganization(cookieValue);
            long lKeyDate;
            // A missing or unparsable date cookie leaves the current maintenance date unchanged.
            if (qlm.ReadCookie(COOKIE_NAME, CookieMaintenanceDate, out cookieValue) && long.TryParse(cookieValue, out lKeyDate))
                SetEndMaintenanceDate(new DateTime(lKeyDate));
            // A count that fails to parse becomes zero, while a missing cookie leaves the current
            // count as it is.
            if (qlm.ReadCookie(COOKIE_NAME, CookieExperimenters, out cookieValue) && !int.TryParse(cookieValue, out ExperimenterCount))
                ExperimenterCount = 0;
            if (qlm.ReadCookie(COOKIE_NAME, CookieSchedulers, out cookieValue) && !int.TryParse(cookieValue, out SchedulerCount))
                SchedulerCount = 0;
            if (qlm.ReadCookie(COOKIE_NAME, CookieOptQuest, out cookieValue) && !int.TryParse(cookieValue, out OptQuestCount))
                OptQuestCount = 0;
        }

        /// <summary>
        /// Removes license information. Override in derived classes to remove additional licensing info.
        /// </summary>
        protected virtual void ClearLicenseInfo()
        {
            SetUserName(null);
            SetOrganization(null);
            SetSerialNumber(null);
            SetStartDate(DateTime.MinValue);
            KillDate = DateTime.MinValue;
            SetEndMaintenanceDate(DateTime.MinValue);
            ExperimenterCount = 0;
            SchedulerCount = 0;
            OptQuestCount = 0;

            // Deleting the cookie group keeps LoadCookies from restoring the values cleared above.
            LicenseManager.GetQlmLicense().DeleteCookie(COOKIE_NAME);
        }

        private EventHandler<AuthenticationEventArgs> AuthenticationCompletedVal;
        /// <summary>
        /// Fires after authentication has completed.
        /// </summary>
        public event EventHandler<AuthenticationEventArgs> AuthenticationCompleted
        {
            add => AuthenticationCompletedVal += value;
            remove => AuthenticationCompletedVal -= value;
        }

        /// <summary>
        /// Raises the AuthenticationCompleted event
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="organization">The organization.</param>
        /// <param name="isForcedCompletion">if set to <c>true</c> [is forced completion].</param>
        protected void RaiseAuthenticationCompleted(string userName, string organization, bool isForcedCompletion)
        {
            // Authentication is always reported as successful here, and the event only fires when
            // a handler is attached.
            if (AuthenticationCompletedVal != null)
                AuthenticationCompletedVal(this, new AuthenticationEventArgs(userName, organization, true, isForcedCompletion));
        }

        /// <summary>
        /// Called whenever a license implementation is selected.
        /// </summary>
        /// <param name="isCached"></param>
        public virtual void Selected(bool isCached)
        {
        }

        /// <summary>
        ///  Starts a License Manager controlled Feature.
        /// </summary>
        /// <param name="featureName"></param>
        public void FeatureStart(string featureName)
        {
        }

        /// <summary>
        /// Ends a License Manager controlled feature. Calls must be paired.
        /// </summary>
        /// <param name="featureName"></param>
        public void FeatureEnd(string featureName)
        {
        }

        /// <summary>
        /// The name of the licensed user
        /// </summary>
        public string UserName
        {
            get => UserNameVal;
        }

        /// <summary>
        /// Sets the name of the licensed user
        /// </summary>
        /// <param name="value"></param>
        protected void SetUserName(string value)
        {
            UserNameVal = value;
        }

        /// <summary>
        /// Gets the organization purchasing the license
        /// </summary>
        public string Organization
        {
            get => OrganizationVal;
        }

        /// <summary>
        /// Sets the organization purchasing the license
        /// </summary>
        /// <param name="value"></param>
        protected void SetOrganization(string value)
        {
            OrganizationVal = value;
        }

        /// <summary>
        /// Gets the serial number of the license
        /// </summary>
        public string SerialNumber
        {
            get => SerialNumberVal;
        }

        /// <summary>
        /// Sets the serial number of the license
        /// </summary>
        /// <param name="value"></param>
        protected void SetSerialNumber(string value)
        {
            SerialNumberVal = value;
        }

        /// <summary>
        /// Convenience property to determine whether the Dorvetec software is licensed.
        /// Calls GetLicense() if not already called anywhere.
        /// </summary>
        public virtual bool HasLicense
        {
            get
            {
                // The first read triggers GetLicense, which is expected to set LicenseChecked.
                if (LicenseChecked == false)
                    GetLicense();

                return HasValidLicense;
            }
        }

        /// <summary>
        /// True if roamed license
        /// </summary>
        public bool IsRoamedLicense
        {
            // A roamed flag without a valid license reports false.
            get { return HasValidLicense && IsRoamed; }
        }

        /// <summary>
        /// If not licensed, gets an explanation as to why.
        /// </summary>
        public string FailureSummary => FailureReason;

        /// <summary>
        /// Determines whether the license has a specific enumerated feature.
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public bool HasFeature(char feature)
        {
            if (LicenseManager.GetQlmLicense().IsValid() == false)
                return false;

            // Feature sets 0, 1 and 2 hold the tier, the module value and the add-on bits.
            FeatureTier dorvetecFeatures = (FeatureTier)LicenseManager.GetQlmLicense().GetFeatures(0);
            ModuleFlags addinFeatures = (ModuleFlags)LicenseManager.GetQlmLicense().GetFeatures(1);
            AddonFlags portalFeatures = (AddonFlags)LicenseManager.GetQlmLicense().GetFeatures(2);
            switch (feature)
            {
                // Tier and module codes need an exact value match, so a combination such as
                // Premium with another tier bit matches none of these codes.
                case ';':
                    return dorvetecFeatures == FeatureTier.Enterprise;
                case 'R':
                    return dorvetecFeatures == FeatureTier.Premium;
                case '*':
                    return dorvetecFeatures == FeatureTier.Professional;
                case '=':
                    return dorvetecFeatures == FeatureTier.Sandbox;
                case '[':
                    return dorvetecFeatures == FeatureTier.Developer;
                case '!':
                    return dorvetecFeatures == FeatureTier.Expired;
                case '~':
                    return dorvetecFeatures == FeatureTier.Evaluation;
                case '(':
                    return addinFeatures == ModuleFlags.StandardModule;
                case '#':
                    return addinFeatures == ModuleFlags.ExperimentModule;
                case '-':
                    return addinFeatures == ModuleFlags.AdvancedModule;
                case '$':
                    return addinFeatures == ModuleFlags.ConnectorModule;
                case '<':
                    return addinFeatures == ModuleFlags.ReportingModule;
                case '>':
                    return addinFeatures == ModuleFlags.AnalyticsModule;
                case '%':
                    // Add-on codes test single bits, so other bits may also be present.
                    return portalFeatures.HasFlag(AddonFlags.AdvancedAccess);
                case '&':
                    return portalFeatures.HasFlag(AddonFlags.OptQuestAccess);
                case 'Q':
                    return portalFeatures.HasFlag(AddonFlags.BaseAccess);
                case '_':
                    // Product ID 2 is the portal product, and '_' also depends on the last license
                    // check having succeeded.
                    return (HasValidLicense && LicenseManager.GetQlmLicense().ProductID == 2);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns counts based on certain codes
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public int GetCount(char code)
        {
            // Counts are reported only for a valid license of product 2; every other case,
            // including 'R' and 'T', gives 0.
            if (HasValidLicense && LicenseManager.GetQlmLicense().ProductID == 2)
            {
                switch (code)
                {
                    case 'R':
                    case 'T':
                        break;
                    case 'U':
                        // The user count comes from QLM's number of licenses rather than from a
                        // stored cookie.
                        return LicenseManager.GetQlmLicense().NumberOfLicenses;
                    case 'E':
                        return ExperimenterCount;
                    case 'S':
                        return SchedulerCount;
                    case 'Q':
                        return OptQuestCount;
                }
            }
            return 0;
        }
        /// <summary>
        /// The date that the license was started.
        /// </summary>
        public DateTime StartDate
        {
            get => StartDateVal;
        }

        /// <summary>
        /// Sets the date that the license was started.
        /// </summary>
        /// <param name="value"></param>
        protected void SetStartDate(DateTime value)
        {
            StartDateVal = value;
        }

        /// <summary>
        /// The date that the license will expire.
        /// </summary>
        public virtual DateTime KillDate
        {
            get => KillDateVal;
            protected set => KillDateVal = value;
        }

        /// <summary>
        /// The date that the license is no longer maintained.
        /// </summary>
        public DateTime EndMaintenanceDate
        {
            get => EndMaintenanceDateVal;
        }

        /// <summary>
        /// Sets the date that the license is no longer maintained.
        /// </summary>
        /// <param name="value"></param>
        protected void SetEndMaintenanceDate(DateTime value)
        {
            EndMaintenanceDateVal = value;
        }

        /// <summary>
        /// Gets the installed license summaries.
        /// </summary>
        /// <value>The installed license summaries.</value>
        public IEnumerable<string> InstalledLicenseSummaries
        {
            get
            {
                if (HasValidLicense)
                {
                    // Product 1 has no summary. Product 2 lists its users plus any nonzero counts,
                    // for example "Dorvetec Portal: Users:5 Experimenters:2".
                    switch (LicenseManager.GetQlmLicense().ProductID)
                    {
                        case 1:
                            return null;
                        case 2:
                            {
                                string strDorvetecPortalSummary = $"Dorvetec Portal: Users:{LicenseManager.GetQlmLicense().NumberOfLicenses}";
                                if (ExperimenterCount > 0)
                                    strDorvetecPortalSummary += $" Experimenters:{ExperimenterCount}";
                                if (SchedulerCount > 0)
                                    strDorvetecPortalSummary += $" Schedulers:{SchedulerCount}";
                                if (OptQuestCount > 0)
                                    strDorvetecPortalSummary += $" OptQuest users:{OptQuestCount}";
                                return Enumerable.Repeat(strDorvetecPortalSummary, 1);
                            }
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Gets the license entry for the given key
        /// </summary>
        /// <returns></returns>
        public LicenseSource.LicenseEntry GetLicenseEntry(string productId)
        {
            return LicenseSource.ClassifyLicense(productId);
        }

        public ELicenseStatus GetLicenseStatus()
        {
            return LicenseManager.GetQlmLicense().GetStatus();
        }

        /// <summary>
        /// Gets the path of the QLM settings file for this license beside the assembly.
        /// </summary>
        /// <returns></returns>
        public string GetLicenseFilePath()
        {
            // For example, a base name of "Dorvetec" gives QLM\Dorvetec 1.0.lw.xml next to the assembly.
            string keyName = BaseLicenseName + " 1.0.lw.xml";
            string localPath = GetType().Assembly.CodeBase;
            // CodeBase is a URI, so the file scheme is removed to leave a local path before the
            // directory is taken.
            if (localPath.StartsWith("file:///"))
                localPath = localPath.Replace("file:///", "");
            return Path.Combine(Path.GetDirectoryName(localPath), "QLM", keyName);
        }
    }
}
