/*
 * Manages a floating, network-shared license: it finds the shared license file or database, checks
 * out a seat for this machine, keeps it while the program runs and gives it back when asked.
 * GetLicense creates the floating manager, opens the stored location, then validates and activates
 * through ValidateFloatingLicense and ActivateFloatingLicense, or accepts a roamed seat from
 * cookies when the store can't be reached. A background loop started by OnInitialized polls the
 * seat and moves connectionState between Connected and Disconnected, which HasLicense reads.
 * ManageLicensing and Authenticate change the location and format, ReleaseLicense returns the
 * seat, and ShutdownLicensing or Dispose stop the loop.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using QlmLicenseLib;

namespace Support
{
    /// <summary>
    /// Floating-license driver built on the base license class; it owns the floating manager, the
    /// monitor task and the cached roaming expiry.
    /// </summary>
    internal class FileLicenseDriver : Licensing.LicenseBase, Expressions2.ILicenseManager, IDisposable
    {
        /// <summary>
        /// Callback that lets the host choose the license store; ManageLicensing hands it the
        /// current location and format by ref.
        /// </summary>
        public interface ILicenseLocationHandler
        {
            /// <summary>
            /// Returns the value that ManageLicensing passes back, and sets changed to true when
            /// location or format was edited, which makes the driver release its seat and license
            /// again.
            /// </summary>
            bool SelectLocation(FileLicenseDriver driver, ref string location, ref FloatingDbFormat format, out bool changed);
        }

        /// <summary>
        /// Connection state as seen by the monitor loop; the first member is the default, so a new
        /// driver counts as Connected.
        /// </summary>
        private enum ConnectionState
        {
            Connected,
            Disconnected
        }


        /// <summary>
        /// Joined with keyPart2 from GetLicense and keyPart3 through TextShifter.ShiftAndConcat to
        /// form the password passed to InitializeDb.
        /// </summary>
        private const string KeyPart1 = "<key-part-1>";

        /// <summary>
        /// Default format; it selects QlmFloatingLicenseMgr, and every other format selects
        /// QlmFloatingLicenseMgrDb.
        /// </summary>
        private const FloatingDbFormat FileXmlFormat = (FloatingDbFormat)1;

        /// <summary>
        /// Format that Authenticate sets for a .mdb path.
        /// </summary>
        private const FloatingDbFormat AccessFileFormat = (FloatingDbFormat)6;

        /// <summary>
        /// A licenseStatus with this bit set keeps the monitor loop from polling.
        /// </summary>
        private const ELicenseStatus InvalidStatusFlag = (ELicenseStatus)1;

        /// <summary>
        /// The monitor polls only while at least one bit of this mask is set in licenseStatus.
        /// </summary>
        private const ELicenseStatus FloatingStatusMask = (ELicenseStatus)6;

        private const QlmActivationStatus NoCookieStatus = (QlmActivationStatus)1;

        private const QlmActivationStatus ConnectionErrorStatus = (QlmActivationStatus)2;

        private const QlmActivationStatus LocationErrorStatus = (QlmActivationStatus)3;

        private const QlmActivationStatus CorruptedDataStatus = (QlmActivationStatus)5;

        private const QlmActivationStatus NotAuthenticatedStatus = (QlmActivationStatus)6;

        private const QlmActivationStatus InvalidDataStatus = (QlmActivationStatus)7;

        private const QlmActivationStatus ServerErrorStatus = (QlmActivationStatus)8;

        /// <summary>
        /// This status and ActivatedLocalStatus are the two outcomes treated as a held seat
        /// throughout the class.
        /// </summary>
        private const QlmActivationStatus ActivatedStatus = (QlmActivationStatus)9;

        private const QlmActivationStatus ActivatedLocalStatus = (QlmActivationStatus)10;

        /// <summary>
        /// Created lazily by GetLicense or Authenticate; ManageLicensing sets it to null when the
        /// format moves to or from the XML file so that the other manager class is built.
        /// </summary>
        private IQlmFloatingLicenseMgr floatingManager;

        /// <summary>
        /// Filled by ReadFloatingLicenseLocation and edited in place by the location handler; while
        /// it is blank, GetLicense stops before opening any store.
        /// </summary>
        private string licenseLocation = string.Empty;

        /// <summary>
        /// Only MonitorConnectionAsync changes this; while it is Disconnected, HasLicense returns
        /// false.
        /// </summary>
        private ConnectionState connectionState;

        private FloatingDbFormat dbFormat = FileXmlFormat;

        /// <summary>
        /// Set when a lost connection comes back; it shortens the poll delay to 10 seconds and
        /// makes the next successful poll raise one clearing notice.
        /// </summary>
        private bool recentlyReconnected;

        /// <summary>
        /// Starts with the invalid bit so the monitor does nothing until ActivateFloatingLicense or
        /// ReleaseLicense reads the real status.
        /// </summary>
        private ELicenseStatus licenseStatus = InvalidStatusFlag;

        private CancellationTokenSource monitorCancellation;

        private Task monitorTask;

        /// <summary>
        /// Cache for KillDate when roamed: null means not read yet, DateTime.MinValue means read
        /// but no future expiry was found.
        /// </summary>
        private DateTime? roamingExpiry;

        /// <summary>
        /// May be null; ManageLicensing then returns false without doing anything.
        /// </summary>
        private ILicenseLocationHandler locationHandler;

        public FileLicenseDriver(ILicenseLocationHandler locationHandler, LicenseSource source)
            : base("Dorvetec", source)
        {
            this.locationHandler = locationHandler;
        }
        /// <summary>
        /// The synchronizer argument is not used; this only starts the connection monitor.
        /// </summary>
        public void OnInitialized(ISynchronizeInvoke synchronizer)
        {
            this.StartConnectionMonitor();
        }
        /// <summary>
        /// Resets every license flag first, so any early return leaves the driver checked but
        /// unlicensed with FailureReason possibly unset.
        /// </summary>
        protected override void GetLicense()
        {
            string error;
            bool needsLocation = false;
            bool needsReactivation = true;
            string keyPart2 = "<key-part-2>";
            base.LicenseChecked = true;
            this.HasValidLicense = false;
            this.IsRoamed = false;
            this.roamingExpiry = null;
            base.FailureReason = null;
            // The manager class follows the format saved in settings; a missing or unparsable
            // value falls back to the XML file format.
            if (this.floatingManager == null)
            {
                try
                {
                    if (!Enum.TryParse<FloatingDbFormat>(new Scheduling.SettingsFile().GetValue("QlmFloatingDbFormat"), out this.dbFormat))
                    {
                        this.dbFormat = FileXmlFormat;
                    }
                    if (this.dbFormat == FileXmlFormat)
                    {
                        this.floatingManager = new QlmFloatingLicenseMgr(Environment.MachineName, base.LicenseManager.GetQlmLicense());
                    }
                    else
                    {
                        this.floatingManager = new QlmFloatingLicenseMgrDb(Environment.MachineName, base.LicenseManager.GetQlmLicense());
                    }
                }
                catch (QlmExceptionDebugger)
                {
                    // Construction failed under the licensing library's debugger check; the
                    // license stays invalid.
                    return;
                }
            }
            this.floatingManager.EnableAutomaticRegistration = false;
            // Reads the saved store location into licenseLocation; blank means nothing has been
            // configured yet.
            this.floatingManager.ReadFloatingLicenseLocation(ref this.licenseLocation);
            if (!string.IsNullOrWhiteSpace(this.licenseLocation))
            {
                // The password is rebuilt on each call from the three key parts, never stored in a
                // field.
                string password = TextShifter.ShiftAndConcat(FileLicenseDriver.KeyPart1, keyPart2, FileLicenseDriver.keyPart3);
                bool databaseReady;
                bool offlineFlag;
                string offlineMessage;
                DateTime expiryDate;
                // The store could not be opened, so the code checks whether this machine still
                // holds a roamed (offline) seat.
                if (!this.floatingManager.InitializeDb(this.licenseLocation, password, false, out databaseReady, out error))
                {
                    // Roamed seat: the license is accepted from saved cookies. An ExpiryDate of
                    // DateTime.MinValue means the license has no expiry, so KillDate becomes
                    // DateTime.MaxValue.
                    if (this.floatingManager.IsOffline(out offlineFlag, out offlineMessage))
                    {
                        this.SubscribeViolation();
                        this.HasValidLicense = true;
                        this.IsRoamed = true;
                        base.LoadCookies();
                        expiryDate = this.floatingManager.QlmLicenseObject.ExpiryDate;
                        if (expiryDate == DateTime.MinValue)
                        {
                            this.KillDate = DateTime.MaxValue;
                        }
                        else
                        {
                            this.KillDate = expiryDate;
                        }
                    }
                    else
                    {
                        // The offline message takes priority over the InitializeDb error as the
                        // reason reported to the user.
                        if (!string.IsNullOrWhiteSpace(offlineMessage))
                        {
                            base.FailureReason = offlineMessage;
                        }
                        else if (!string.IsNullOrWhiteSpace(error))
                        {
                            base.FailureReason = error;
                        }
                        this.ClearLicenseInfo();
                    }
                }
                string modeMessage;
                if (databaseReady)
                {
                    // Validation also activates the seat; on failure its message becomes the
                    // reason shown.
                    if (!this.ValidateFloatingLicense(out needsLocation, out needsReactivation, out error))
                    {
                        base.FailureReason = error;
                        this.ClearLicenseInfo();
                    }
                    else
                    {
                        this.HasValidLicense = true;
                        bool roamedFlag;
                        string roamedMessage;
                        // The seat counts as roamed when the manager reports offline mode even
                        // though the store opened.
                        this.IsRoamed = this.floatingManager.IsOffline(out roamedFlag, out roamedMessage);
                        DateTime licenseExpiry = this.floatingManager.QlmLicenseObject.ExpiryDate;
                        if (licenseExpiry == DateTime.MinValue)
                        {
                            this.KillDate = DateTime.MaxValue;
                        }
                        else
                        {
                            this.KillDate = licenseExpiry;
                        }
                        string pingMessage;
                        DateTime serverDate;
                        // Additional license details come from the server when a ping answers and
                        // the refresh succeeds, otherwise from the local license file; the one
                        // that succeeds is copied into the store's user data.
                        bool serverReachable = base.LicenseManager.GetQlmLicense().PingEx(string.Empty, out pingMessage, out serverDate);
                        if (serverReachable && base.RefreshFromServer())
                        {
                            this.WriteAdditionalLicenseInfo();
                        }
                        else if (base.LoadLicenseFile())
                        {
                            this.WriteAdditionalLicenseInfo();
                        }
                        else if (!this.IsRoamed && this.KillDate == DateTime.MaxValue && this.floatingManager.SetOfflineModeEx(true, 1, out modeMessage))
                        {
                            if (serverReachable && base.RefreshFromServer())
                            {
                                this.WriteAdditionalLicenseInfo();
                            }
                            else if (base.LoadLicenseFile())
                            {
                                this.WriteAdditionalLicenseInfo();
                            }
                            this.floatingManager.SetOfflineModeEx(false, 0, out modeMessage);
                        }
                    }
                }
                if (this.HasValidLicense)
                {
                    // The base summary update can clear HasValidLicense; in that case the seat
                    // just checked out is released.
                    base.UpdateFailureSummary();
                    if (!this.HasValidLicense)
                    {
                        this.ReleaseLicense(out modeMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when activation ends in one of the two activated statuses.
        /// needsLocation is set for a missing location, a not-authenticated, server or location
        /// error, or any exception; needsReactivation ends true on every path.
        /// </summary>
        private bool ValidateFloatingLicense(out bool needsLocation, out bool needsReactivation, out string message)
        {
            bool isValid = true;
            message = string.Empty;
            needsLocation = false;
            needsReactivation = true;
            QlmActivationStatus status = default(QlmActivationStatus);
            try
            {
                if (!string.IsNullOrEmpty(this.licenseLocation))
                {
                    // A failed location check does not stop the code; activation still runs, and
                    // only the statuses tested below overwrite isValid.
                    if (!this.floatingManager.ValidateLicenseLocation(this.licenseLocation, true, out status, out message))
                    {
                        needsReactivation = true;
                        isValid = false;
                    }
                    // Activation's message replaces the one from the location check.
                    status = this.ActivateFloatingLicense(out message);
                    if (status == ActivatedStatus || status == ActivatedLocalStatus)
                    {
                        isValid = true;
                    }
                    else if (status == CorruptedDataStatus || status == InvalidDataStatus)
                    {
                        isValid = false;
                    }
                    else if (status == NoCookieStatus)
                    {
                        needsReactivation = true;
                        isValid = false;
                    }
                    else if (status == NotAuthenticatedStatus)
                    {
                        needsLocation = true;
                        needsReactivation = true;
                        isValid = false;
                    }
                    else if (status == ServerErrorStatus || status == LocationErrorStatus)
                    {
                        needsLocation = true;
                        needsReactivation = true;
                        isValid = false;
                    }
                }
                else
                {
                    needsLocation = true;
                    needsReactivation = true;
                    isValid = false;
                }
            }
            catch (System.Exception)
            {
                needsLocation = true;
                needsReactivation = true;
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Checks a seat out for this machine name. On success it validates, hooks the violation
        /// event, loads extra details from user data and saves cookies so a later offline start can
        /// use them; licenseStatus is refreshed on every outcome.
        /// </summary>
        private QlmActivationStatus ActivateFloatingLicense(out string message)
        {
            message = string.Empty;
            QlmActivationStatus status = this.floatingManager.ActivateFloatingLicense(Environment.MachineName, out message);
            if (status == ActivatedStatus || status == ActivatedLocalStatus)
            {
                int registered;
                int inUse;
                string validationMessage;
                this.floatingManager.ValidateLicense(out registered, out inUse, out validationMessage);
                this.SubscribeViolation();
                this.ReadAdditionalLicenseInfo();
                base.SaveCookies();
            }
            // The monitor loop relies on this status to decide whether to poll.
            this.licenseStatus = base.LicenseManager.GetQlmLicense().GetStatus();
            return status;
        }

        /// <summary>
        /// Returns the seat; event unhooking and clearing of details happen only when the release
        /// call succeeds, while stored keys are deleted and the status recomputed on every call.
        /// </summary>
        private void ReleaseLicense(out string message)
        {
            message = string.Empty;
            if (this.floatingManager.ReleaseFloatingLicense(Environment.MachineName, out message))
            {
                this.UnsubscribeViolation();
                this.ClearLicenseInfo();
            }
            string deleteMessage;
            base.LicenseManager.GetQlmLicense().DeleteKeysEx(true, true, false, false, out deleteMessage);
            // Revalidating with an empty key leaves licenseStatus describing an unlicensed state,
            // which stops the monitor polling.
            this.floatingManager.QlmLicenseObject.ValidateLicenseEx(string.Empty, Environment.MachineName);
            this.licenseStatus = this.floatingManager.QlmLicenseObject.GetStatus();
        }

        /// <summary>
        /// Loads end-of-maintenance date, user name and organization from the store's user-data
        /// XML, as written by WriteAdditionalLicenseInfo. A missing element or attribute leaves the
        /// value as it was; parse errors are only traced.
        /// </summary>
        private void ReadAdditionalLicenseInfo()
        {
            string userData;
            string userDataMessage;
            if (!this.floatingManager.GetUserData1(out userData, out userDataMessage))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(userData))
            {
                return;
            }
            try
            {
                XElement root = XDocument.Parse(userData).Element("DorvetecUserData1");
                if (root != null)
                {
                    XElement info = root.Element("AdditionalLicenseInfo");
                    if (info != null)
                    {
                        string value = info.Attribute("EndMaintenanceDateTicks")?.Value;
                        // Ticks are parsed as a long; for example "638000000000000000" becomes the
                        // DateTime with that tick count, and a blank or non-numeric attribute is
                        // skipped.
                        if (long.TryParse(value, out long ticks))
                        {
                            this.SetEndMaintenanceDate(new DateTime(ticks));
                        }
                        value = info.Attribute("UserName")?.Value;
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            this.SetUserName(value);
                        }
                        value = info.Attribute("Organization")?.Value;
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            this.SetOrganization(value);
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                Trace.TraceError("XML Exception getting addition license information. Message: " + ex.Message);
            }
            catch (System.Exception ex2)
            {
                Trace.TraceError("General Exception getting addition license information. Message: " + ex2.Message);
            }
        }

        /// <summary>
        /// Writes the same XML that ReadAdditionalLicenseInfo expects, so the details stored with
        /// one seat can be read back by another machine or a later start.
        /// </summary>
        private void WriteAdditionalLicenseInfo()
        {
            XElement userData = new XElement("DorvetecUserData1", new XElement("AdditionalLicenseInfo", new XAttribute("EndMaintenanceDateTicks", this.EndMaintenanceDate.Ticks.ToString()), new XAttribute("UserName", this.UserName), new XAttribute("Organization", this.Organization)));
            StringWriter writer = new StringWriter();
            userData.Save(writer);
            string message;
            this.floatingManager.SetUserData1(writer.ToString(), out message);
        }

        private void SubscribeViolation()
        {
            this.floatingManager.OnFloatingLicenseViolation += this.HandleLicenseViolation;
        }

        private void UnsubscribeViolation()
        {
            this.floatingManager.OnFloatingLicenseViolation -= this.HandleLicenseViolation;
        }

        public void HandleLicenseViolation(object sender, QlmFloatingLicenseViolationEventArgs e)
        {
        }

        /// <summary>
        /// Switches roaming on or off and mirrors the result in IsRoamed and the roaming cookie.
        /// For example, going offline for 8 hours at 09:00 stores the ticks of 17:00 under
        /// COOKIE_NAME, and KillDate later returns that time; going back online stores null in the
        /// cookie.
        /// </summary>
        public bool SetOfflineMode(bool goOffline, int hours, out string message)
        {
            bool succeeded = this.floatingManager.SetOfflineModeEx(goOffline, hours, out message);
            if (succeeded == true)
            {
                string cookieMessage;
                if (goOffline == true)
                {
                    bool stored;
                    bool storedFlag;
                    this.IsRoamed = true;
                    this.roamingExpiry = DateTime.Now.AddHours((double)hours);
                    this.floatingManager.QlmLicenseObject.StoreCookie(this.roamingExpiry.Value.Ticks.ToString(), this.COOKIE_NAME, 7, out stored, out storedFlag, out cookieMessage);
                    return succeeded;
                }
                this.IsRoamed = false;
                this.roamingExpiry = null;
                bool cleared;
                bool clearedFlag;
                this.floatingManager.QlmLicenseObject.StoreCookie(null, this.COOKIE_NAME, 7, out cleared, out clearedFlag, out cookieMessage);
            }
            return succeeded;
        }

        /// <summary>
        /// Returns the largest offline duration the license allows, taken straight from the license
        /// object.
        /// </summary>
        public int UpdateFailureSummary()
        {
            return this.floatingManager.QlmLicenseObject.FloatingLicenseMaxOfflineDuration;
        }

        [Conditional("DEBUG")]
        private void DebugTrace(string message)
        {
        }

        /// <summary>
        /// Cookie key holding the roaming expiry ticks, read by KillDate and written by
        /// SetOfflineMode.
        /// </summary>
        protected override string COOKIE_NAME
        {
            get
            {
                return "FloatingActivationStore";
            }
        }

        /// <summary>
        /// The null check means repeated calls start only one loop; StopConnectionMonitor's
        /// continuation resets it so a new loop can start.
        /// </summary>
        private void StartConnectionMonitor()
        {
            if (this.monitorCancellation == null)
            {
                this.monitorCancellation = new CancellationTokenSource();
                this.monitorTask = this.MonitorConnectionAsync(this.monitorCancellation.Token);
            }
        }
        /// <summary>
        /// Polls the seat until cancelled. A lost seat switches to Disconnected and raises a
        /// warning; in that state each pass tries to activate again, and success switches back and
        /// raises a recovery notice.
        /// </summary>
        private async Task MonitorConnectionAsync(CancellationToken token)
        {
            string message = string.Empty;
            while (!token.IsCancellationRequested)
            {
                // Polls only for a non-roamed seat whose status has no invalid bit and at least
                // one floating bit.
                if (!this.IsRoamedLicense && (this.licenseStatus & InvalidStatusFlag) != InvalidStatusFlag && (this.licenseStatus & FloatingStatusMask) != 0)
                {
                    // The activation check blocks, so it runs on the thread pool; cancelling the
                    // token before it starts ends the loop with a cancellation exception.
                    QlmActivationStatus status = await Task.Run<QlmActivationStatus>(() => this.floatingManager.IsFloatingLicenseActivated(Environment.MachineName, out message), token);
                    switch (this.connectionState)
                    {
                        case ConnectionState.Connected:
                            if (status == ActivatedStatus || status == ActivatedLocalStatus)
                            {
                                if (this.recentlyReconnected)
                                {
                                    this.RaiseAuthenticationCompleted(string.Empty, string.Empty, false);
                                    this.recentlyReconnected = false;
                                }
                            }
                            else
                            {
                                // For location, cookie, connection and authentication errors an
                                // immediate retry is skipped; for any other failed status one
                                // re-activation is tried first.
                                if (status != LocationErrorStatus && status != NoCookieStatus && status != ConnectionErrorStatus && status != NotAuthenticatedStatus)
                                {
                                    status = this.floatingManager.ActivateFloatingLicense(Environment.MachineName, out message);
                                    if (status == ActivatedStatus || status == ActivatedLocalStatus)
                                    {
                                        // The retry worked, so this break leaves the switch while
                                        // the state is still Connected and no warning is raised.
                                        break;
                                    }
                                }
                                this.connectionState = ConnectionState.Disconnected;
                                this.RaiseAuthenticationCompleted($"Dorvetec's connection to the licensing server was lost. Dorvetec will periodically attempt to re-establish a connection, during which time it may temporarily stop responding. [{status}]", string.Empty, true);
                            }
                            break;
                        case ConnectionState.Disconnected:
                            status = this.floatingManager.ActivateFloatingLicense(Environment.MachineName, out message);
                            if (status == ActivatedLocalStatus || status == ActivatedStatus)
                            {
                                this.connectionState = ConnectionState.Connected;
                                this.RaiseAuthenticationCompleted("Dorvetec's connection to the licensing server has been re-established.", string.Empty, false);
                                this.recentlyReconnected = true;
                            }
                            break;
                    }
                }
                try
                {
                    // Waits 10 seconds after a reconnect and 30 seconds otherwise; cancellation
                    // during the wait is swallowed and the loop condition then ends the loop.
                    await Task.Delay(TimeSpan.FromSeconds(this.recentlyReconnected ? 10 : 30), token);
                }
                catch (OperationCanceledException)
                { }
            }
        }

        /// <summary>
        /// Cancels the loop and defers disposal to OnMonitorStopped so the token source is not
        /// disposed while the task may still be using it.
        /// </summary>
        private void StopConnectionMonitor()
        {
            if (this.monitorCancellation == null)
            {
                return;
            }
            this.monitorCancellation.Cancel();
            this.monitorTask.ContinueWith(this.OnMonitorStopped);
        }

        /// <summary>
        /// Lets the handler change the store. When something changed, a held seat is released if
        /// the location moved (compared without case), the new format is saved, the manager is
        /// rebuilt if needed and the license is fetched again.
        /// </summary>
        public bool ManageLicensing(bool showDialog, string argument)
        {
            if (this.locationHandler != null)
            {
                if (this.floatingManager == null)
                {
                    // Makes sure licenseLocation and dbFormat hold the saved values before the
                    // handler shows them.
                    this.GetLicense();
                }
                string previousLocation = this.licenseLocation;
                FloatingDbFormat previousFormat = this.dbFormat;
                bool changed;
                bool result = this.locationHandler.SelectLocation(this, ref this.licenseLocation, ref this.dbFormat, out changed);
                if (changed)
                {
                    if (this.HasValidLicense && !ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(previousLocation, this.licenseLocation))
                    {
                        bool offlineFlag;
                        string offlineMessage;
                        // The seat has to be back online before it can be released from the old
                        // location.
                        if (this.floatingManager.IsOffline(out offlineFlag, out offlineMessage))
                        {
                            this.floatingManager.SetOfflineMode(false, out offlineMessage);
                        }
                        string releaseMessage;
                        this.ReleaseLicense(out releaseMessage);
                    }
                    new Scheduling.SettingsFile().SetValue("QlmFloatingDbFormat", this.dbFormat.ToString());
                    if (this.dbFormat != previousFormat)
                    {
                        // Only a move to or from the XML format needs the other manager class; the
                        // existing manager is kept for changes between formats other than XML.
                        if (this.dbFormat == FileXmlFormat || previousFormat == FileXmlFormat)
                        {
                            this.floatingManager = null;
                        }
                    }
                    this.GetLicense();
                    if (!this.HasValidLicense)
                    {
                        this.ClearLicenseInfo();
                    }
                }
                return result;
            }
            return false;
        }

        protected override void ClearLicenseInfo()
        {
            this.roamingExpiry = null;
            base.ClearLicenseInfo();
        }

        /// <summary>
        /// Stores a license location given as text, accepting only an absolute UNC path to a .xml
        /// or .mdb file, such as \\server\share\lic.xml. On success the driver choice and format
        /// are saved to settings; result stays -1 on every path.
        /// </summary>
        public bool Authenticate(string path, out int result, out string message)
        {
            result = -1;
            message = null;
            Uri uri;
            if (Uri.TryCreate(path, UriKind.Absolute, out uri) && uri.IsUnc)
            {
                string extension = Path.GetExtension(path);
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(extension, ".xml"))
                {
                    this.dbFormat = FileXmlFormat;
                    // An existing manager is kept even if it was built for the other format.
                    if (this.floatingManager == null)
                    {
                        this.floatingManager = new QlmFloatingLicenseMgr(Environment.MachineName, base.LicenseManager.GetQlmLicense());
                    }
                }
                else
                {
                    if (!ComponentExtensions.StringExtensions.IsSameIgnoreCase(extension, ".mdb"))
                    {
                        message = "Path argument not recognized as either a .xml or .mdb file.";
                        return false;
                    }
                    this.dbFormat = AccessFileFormat;
                    if (this.floatingManager == null)
                    {
                        this.floatingManager = new QlmFloatingLicenseMgrDb(Environment.MachineName, base.LicenseManager.GetQlmLicense());
                    }
                }
                string storedLocation = null;
                this.floatingManager.ReadFloatingLicenseLocation(ref storedLocation);
                bool storedFlag;
                bool storedFlag2;
                if (this.floatingManager.StoreFloatingLicenseLocation(path, out storedFlag, out storedFlag2, out message))
                {
                    Scheduling.SettingsFile settings = new Scheduling.SettingsFile();
                    settings.SetValue("Driver", "QF");
                    settings.SetValue("QlmFloatingDbFormat", this.dbFormat.ToString());
                    return true;
                }
                return false;
            }
            message = "Parameter '" + path + "' does not appear to be a valid UNC path.  Note that command-line configuration of a SQL connection string is not yet supported.";
            return false;
        }

        /// <summary>
        /// Selecting resets LicenseChecked so the license is checked again; deselecting gives back
        /// an online seat.
        /// </summary>
        public override void Selected(bool selected)
        {
            if (selected)
            {
                base.LicenseChecked = false;
                // The value is not used; the read is there for the work the getter does, which
                // includes reading base.HasLicense.
                bool hasLicense = this.HasLicense;
            }
            else
            {
                this.ReleaseIfOnline();
            }
            base.Selected(selected);
        }

        /// <summary>
        /// Releases only a seat that is held and not in offline mode, so a roamed seat stays
        /// checked out when the program closes.
        /// </summary>
        private void ReleaseIfOnline()
        {
            bool offlineFlag;
            string offlineMessage;
            if (this.HasValidLicense && !this.floatingManager.IsOffline(out offlineFlag, out offlineMessage) && !offlineFlag)
            {
                string releaseMessage;
                this.ReleaseLicense(out releaseMessage);
                this.HasValidLicense = false;
                this.IsRoamed = false;
                this.roamingExpiry = null;
            }
        }

        /// <summary>
        /// Stops the monitor first so it does not try to re-activate while the seat is being
        /// returned.
        /// </summary>
        public void ShutdownLicensing()
        {
            this.StopConnectionMonitor();
            this.ReleaseIfOnline();
        }

        /// <summary>
        /// base.HasLicense is read for its effect; the answer is false while the monitor sees the
        /// connection as lost, otherwise HasValidLicense.
        /// </summary>
        public override bool HasLicense
        {
            get
            {
                bool baseHasLicense = base.HasLicense;
                if (this.connectionState == ConnectionState.Disconnected)
                {
                    return false;
                }
                return this.HasValidLicense;
            }
        }

        /// <summary>
        /// Uses the same UNC and extension test as Authenticate, so any path accepted there is
        /// claimed here.
        /// </summary>
        public bool IsThisOneOfYours(string path)
        {
            Uri uri;
            if (Uri.TryCreate(path, UriKind.Absolute, out uri) && uri.IsUnc)
            {
                string extension = Path.GetExtension(path);
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(extension, ".xml") || ComponentExtensions.StringExtensions.IsSameIgnoreCase(extension, ".mdb"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For a roamed license, returns the expiry saved in the roaming cookie if it is still in
        /// the future; otherwise the base kill date.
        /// </summary>
        public override DateTime KillDate
        {
            get
            {
                if (this.IsRoamedLicense)
                {
                    if (!this.roamingExpiry.HasValue)
                    {
                        // Marks the cookie as read before reading it, so a missing, unparsable or
                        // past value is not read again until roamingExpiry returns to null.
                        this.roamingExpiry = DateTime.MinValue;
                        string cookieValue;
                        if (this.floatingManager.QlmLicenseObject.ReadCookie(this.COOKIE_NAME, 7, out cookieValue) && long.TryParse(cookieValue, out long ticks))
                        {
                            DateTime value = new DateTime(ticks);
                            if (value > DateTime.Now)
                            {
                                this.roamingExpiry = value;
                            }
                        }
                    }
                    if (this.roamingExpiry.HasValue && this.roamingExpiry.Value != DateTime.MinValue)
                    {
                        return this.roamingExpiry.Value;
                    }
                }
                return base.KillDate;
            }
            protected set
            {
                base.KillDate = value;
            }
        }

        /// <summary>
        /// Always reports null and ignores assignments.
        /// </summary>
        public bool? ReturnLicenseOnExit
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public void Dispose()
        {
            this.StopConnectionMonitor();
        }

        /// <summary>
        /// Third part of the password built in GetLicense.
        /// </summary>
        private static string keyPart3 = "<key-part-3>";

        /// <summary>
        /// Runs as the continuation of the finished monitor task; clearing both fields lets
        /// StartConnectionMonitor create a new loop.
        /// </summary>
        private void OnMonitorStopped(Task task)
        {
            this.monitorTask.Dispose();
            this.monitorTask = null;
            this.monitorCancellation.Dispose();
            this.monitorCancellation = null;
        }
    }
}
