using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using ComponentExtensions;
using Expressions2;
using Licensing;
using Localization;
using Scheduling;

namespace Support
{
    /// <summary>
    /// Licensing object for Dorvetec
    /// </summary>
    /// <remarks>
    /// <para>
    /// This object licenses Dorvetec for execution given a set of specified options. 
    /// </para>
    /// </remarks>
    sealed class LicenseManager
        : ILicenseManager, IDisposable
    {
        /// <summary>
        /// Interface for a UI that wants to manage licensing features and know the outcome of licensing attempts.
        /// </summary>
        public interface ILicenseHost
        {
            /// <summary>
            /// Called when licensing might want server connection information. 
            /// </summary>
            /// <param name="manager">The object that is querying the information.</param>
            /// <param name="reason">A potential reason the UI is being asked to manage licensing (informative).</param>
            /// <returns><see langword="true"/> if the information was collected, <see langword="false" /> otherwise.</returns>
            bool RequestLicenseManagement(LicenseManager manager, string reason);

            /// <summary>
            /// Called when licensing has resolved an activation and the results are ready for the UI to consume. 
            /// </summary>
            /// <param name="edition">Activation edition.</param>
            /// <param name="version">Activation version.</param>
            /// <param name="message">Activation message.</param>
            /// <param name="email">Activation email address.</param>
            void ShowActivationResult(string edition, string version, string message, string email);

            /// <summary>
            /// Provides a token, usually intended to be bracketed by <see langword="using" />, that indicates that the
            /// licensing components need full control over the UI thread. 
            /// </summary>
            /// <returns>See the summary description.</returns>
            IDisposable AcquireUserInterface();
        }

        /// <summary>
        /// Seconds after the first heartbeat error during which failures are only traced; past this
        /// and below GracePeriodSeconds the grace period is reported once.
        /// </summary>
        private const int UnlicensedPeriodSeconds = 120;
        /// <summary>
        /// Seconds after the first heartbeat error during which HasLicense still returns true; past
        /// this the license is treated as lost.
        /// </summary>
        private const int GracePeriodSeconds = 600;
        /// <summary>
        /// Heartbeat interval handed to RlmNative.A in StartHeartbeat; OnHeartbeat is called on
        /// this cadence.
        /// </summary>
        private const int HeartbeatIntervalSeconds = 30;
        private const int ActivationCount = 1;

        private string productName;
        private ISynchronizeInvoke synchronizer;
        private IntPtr serverHandle;
        private IntPtr licenseHandle;
        private System.Timers.Timer timer;
        private string failureSummary;
        private string editionPrefix;
        private string serverString;
        private bool persistent;
        private readonly LicenseSource licenseSource;
        private ILicenseHost host;
        /// <summary>
        /// Held in a field so the delegate passed to native code stays reachable for as long as the
        /// server handle can call it.
        /// </summary>
        private RlmNative.HeartbeatCallback heartbeatCallback;
        /// <summary>
        /// UTC time of the first error in the current run of failures; null while licensing is
        /// healthy. The grace and unlicensed windows are measured from here.
        /// </summary>
        private DateTime? errorSince;
        private bool gracePeriodReported;
        private bool unlicensedReported;
        private string temporaryOrganization;
        private bool checkoutAttempted;
        private FeatureOption[] featureOptions;
        private Dictionary<char, int> featureCounts;
        private string temporaryExpiration;
        private string temporaryVersion;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Starts true so Initialize tries roaming first; it becomes false on the first Initialize
        /// that does not roam, and ShutdownLicensing also clears it.
        /// </summary>
        private bool roamingOnly = true;
        private HashSet<string> installedEditions = new HashSet<string>();
        /// <summary>
        /// Shared buffer for status-to-text conversion, used by heartbeat and error paths. It is
        /// not locked, so concurrent callers can overwrite each other's text.
        /// </summary>
        private readonly byte[] messageBuffer = new byte[513];
        private readonly List<LicenseEntry> licenseEntries = new List<LicenseEntry>();
        /// <summary>
        /// Default port returned by TryParseServerKey when the key does not parse.
        /// </summary>
        private readonly uint defaultCloudPort = 5053u;
        /// <summary>
        /// Lets StartHeartbeat skip the trace for status -126 exactly once per instance.
        /// </summary>
        private bool firstHeartbeatUnsupported = true;
        private readonly object errorLock = new object();
        /// <summary>
        /// Order matters: CheckOut's fallback loop tries editions in this order and takes the first
        /// that checks out. Key forms the feature name (editionPrefix + "-" + Key, or "dorvetec-" +
        /// Key), Code is the char used by HasFeature, and a null DisplayName hides the entry from
        /// GetFeatureOptions.
        /// </summary>
        private readonly List<ProductEntry> products = new List<ProductEntry>
        {
            new ProductEntry(';', "rps", "RPS"),
            new ProductEntry('R', "rps-rt", "RPS Runtime"),
            new ProductEntry('*', "n", "Enterprise"),
            new ProductEntry('=', "pro", "Professional"),
            new ProductEntry('[', "pro-rt", "Professional Runtime"),
            new ProductEntry('@', "e", "Team"),
            new ProductEntry('>', "ueu", "Academic"),
            new ProductEntry('<', "ue", "Academic"),
            new ProductEntry('$', "u", "Academic"),
            new ProductEntry('-', "academic", "Academic"),
            new ProductEntry('#', "student", "Student"),
            new ProductEntry('^', "sc", "Scheduling"),
            new ProductEntry('!', "d", "Design"),
            new ProductEntry('~', "x", "Express"),
            new ProductEntry('_', "portal", "Portal"),
            new ProductEntry('?', "p", null),
            new ProductEntry('%', "partner", "Partner"),
            new ProductEntry('&', "i", "Internal"),
        };

        /// <summary>
        /// Constructs a new instance of the <see cref="LicenseManager" /> class.
        /// </summary>
        /// <param name="edition">The default/preferential license edition. May affect failover behaviors.</param>
        /// <param name="server">A specific server string in the form <c>#@host</c> where '#' is the number of server instances to connect to;
        /// may be <see langword="null"/>.</param>
        /// <param name="host">A UI host that manages licensing and shows activation results, or <see langword="null" />.</param>
        /// <param name="licenseSource">A concierge object for provisioning a connection to the cloud.</param>
        /// <param name="productName">Client product name. For Portal, 'RPS'.</param>
        /// <param name="persistent">If <see langword="true" />, persistent licensing will be enabled; otherwise,
        /// licensing is limited to a single use.</param>
        public LicenseManager(string edition, string server, ILicenseHost host, LicenseSource licenseSource, string productName, bool persistent = false)
        {
            this.host = host;
            this.editionPrefix = edition;
            this.serverString = server;
            this.licenseSource = licenseSource;
            this.productName = productName;
            this.persistent = persistent;
            // Initialize opens the server and reports problems to the host, so the host must be
            // set before it runs.
            this.Initialize();
        }

        public void Synchronize(System.ComponentModel.ISynchronizeInvoke synchronizer)
        {
            this.synchronizer = synchronizer;
        }

        /// <summary>
        /// Opens the license server and fills installedEditions. In roaming mode (Driver "R" with a
        /// saved RoamedLicense and no explicit server), it opens with no license folder and keeps
        /// only the roamed license. If nothing suitable is found, it falls through to the normal
        /// folder-based open. Any nonzero status is shown through the host.
        /// </summary>
        private void Initialize()
        {
            SettingsFile settings = new SettingsFile();
            string driver = settings.GetValue("Driver");
            string roamedLicense = settings.GetValue("RoamedLicense");
            bool isRoaming = ComponentExtensions.StringExtensions.IsSameIgnoreCase(driver, "R") && !string.IsNullOrWhiteSpace(roamedLicense);
            // -1 means no status was produced, either because the native open threw or was never
            // reached; the report below then shows failureSummary instead of an RLM message.
            int status = -1;

            // Non-short-circuit '&' still evaluates isRoaming, which has no side effects, so this
            // acts as a plain logical and.
            if (this.roamingOnly & isRoaming && string.IsNullOrWhiteSpace(this.serverString))
            {
                // Exclusively do roaming. Complain if there are no licenses lying about acceptable for roaming.
                // This may not happen if the license is a temporary license, which for roaming does not fail over to other options.
                try
                {
                    this.serverHandle = RlmNative.A((string)null, this.productName, (string)null);
                    status = RlmNative.A(this.serverHandle);
                }
                catch (Exception ex)
                {
                    this.failureSummary = ex.Message;
                    Trace.WriteLine("init-r: " + ex.Message);
                }

                if (status == 0)
                {
                    this.installedEditions = this.LoadAvailableLicenses(this.GetLicenseVersion(), roamedLicense);
                }

                // An empty set gives a null FirstOrDefault, which counts as whitespace. Shutting
                // down clears serverHandle, so the IsConnected check below retries without
                // roaming.
                if (string.IsNullOrWhiteSpace(this.installedEditions.FirstOrDefault()))
                {
                    ShutdownLicensing();
                }
            }
            else
            {
                // Once any Initialize skips roaming, later Refresh calls never return to
                // roaming-only mode in this instance.
                this.roamingOnly = false;
            }

            // Skipped when the roaming branch kept its connection open.
            if (!this.IsConnected())
            {
                try
                {
                    this.serverHandle = RlmNative.A(this.GetLicenseFolder(), this.productName, (string)null);
                    status = RlmNative.A(this.serverHandle);
                }
                catch (Exception ex)
                {
                    this.failureSummary = ex.Message;
                    Trace.WriteLine("init: " + ex.Message);
                }

                // With an explicit server string, editions come from the server at checkout time,
                // so the local list stays empty, and CheckOut takes the serverString path.
                if (status == 0 && string.IsNullOrWhiteSpace(this.serverString))
                {
                    string temporaryEdition = settings.GetValue("TemporaryLicenseEdition");
                    this.installedEditions = this.LoadAvailableLicenses(this.GetLicenseVersion(), temporaryEdition);

                    if (temporaryEdition != null && this.installedEditions.Count == 0)
                    {
                        // Work around bug in RLM 12.3 where RLM_LICENSE in .rlmcreatetemp.lic is ignored
                        this.ClearTemporaryLicenseSettings();
                        this.installedEditions = this.LoadAvailableLicenses(this.GetLicenseVersion(), null);
                    }
                }
            }

            // Only reported when a host exists; without one the failure is left in failureSummary.
            if (status != 0 && this.host != null)
            {
                string message;

                if (status == -1)
                {
                    message = this.failureSummary;
                }
                else
                {
                    byte[] buffer = new byte[513];
                    message = RlmNative.aY(RlmNative.A(status, buffer));
                }

                this.host.ShowActivationResult(LicenseMessages.NetworkLicensingTitle, LicenseMessages.NetworkLicensingFailureHeading, LicenseMessages.NetworkLicensingFailureContent + Environment.NewLine + Environment.NewLine + message, null);
            }

            // Called even when opening failed; StartHeartbeat returns early if there is no server
            // handle.
            this.StartHeartbeat();
        }

        /// <summary>
        /// Full teardown and reopen under syncRoot, so it cannot overlap a checkout in HasLicense.
        /// HasLicense then attempts a fresh checkout, because CheckIn reset checkoutAttempted.
        /// </summary>
        public bool Refresh()
        {
            lock (this.syncRoot)
            {
                ShutdownLicensing();
                this.Initialize();
                return this.HasLicense;
            }
        }

        /// <summary>
        /// Gets a value that determines whether the server instance is valid.
        /// </summary>
        /// <value><see langword="true"/> if the server instance is valid; otherwise, <see langword="false" />.</value>
        public bool IsConnected()
        {
            return this.serverHandle != IntPtr.Zero;
        }

        /// <summary>
        /// Gets a value that determines whether there is a checkout handle.
        /// </summary>
        /// <value><see langword="true"/> if there is a checked-out license; otherwise, <see langword="false" />.</value>
        public bool HasRoamHandle()
        {
            return this.serverHandle != IntPtr.Zero && this.licenseHandle != IntPtr.Zero;
        }

        /// <summary>
        /// Counts as temporary if either native flag reports 1, or if the license key attribute is
        /// non-empty.
        /// </summary>
        public bool IsTemporary()
        {
            if (!this.HasRoamHandle())
            {
                return false;
            }

            if (RlmNative.t(this.licenseHandle) == 1)
            {
                return true;
            }

            if (RlmNative.x(this.licenseHandle) == 1)
            {
                return true;
            }

            return !string.IsNullOrWhiteSpace(RlmNative.aY(RlmNative.K(this.licenseHandle)));
        }

        public bool IsRoamed()
        {
            if (!this.HasRoamHandle())
            {
                return false;
            }

            return RlmNative.s(this.licenseHandle) == 1;
        }

        /// <summary>
        /// Gets a value that indicates whether the license server has reserved all licensed items of this edition/version for
        /// future checkout by this computer.
        /// </summary>
        public bool IsRehosted()
        {
            if (!this.HasRoamHandle())
            {
                return false;
            }

            // Rehosted licenses are recognised only by a key attribute that starts with "rehost=".
            return RlmNative.aY(RlmNative.K(this.licenseHandle))?.StartsWith("rehost=") ?? false;
        }

        /// <summary>
        /// Gets a value that indicates whether the license server is a cloud server.
        /// </summary>
        public bool IsCloudLicense()
        {
            if (!this.HasRoamHandle())
            {
                return false;
            }

            // A cloud license is detected by the server host name containing "rlmcloud.com".
            return RlmNative.aY(RlmNative.T(this.licenseHandle))?.Contains("rlmcloud.com") ?? false;
        }

        public int GetSeatCount()
        {
            if (!this.HasRoamHandle())
            {
                return 0;
            }

            return RlmNative.m(this.licenseHandle);
        }

        /// <summary>
        /// Retrieves the host name for the license server. May be null or empty. 
        /// </summary>
        /// <returns>Zero or more characters.</returns>
        public string GetServerAddress()
        {
            string address = this.HasRoamHandle() ? RlmNative.aY(RlmNative.T(this.licenseHandle)) : null;
            if (address == null)
            {
                address = string.Empty;
            }

            return address;
        }

        public string GetLicenseKey()
        {
            string key = this.HasRoamHandle() ? RlmNative.aY(RlmNative.K(this.licenseHandle)) : null;
            if (key == null)
            {
                key = string.Empty;
            }

            return key;
        }

        /// <summary>
        /// Retrieves identifying information about the license server connection. 
        /// </summary>
        /// <returns>Zero or more characters.</returns>
        public string GetLicenseInfo()
        {
            // Joins the non-empty native attributes 1, 20, 14, 3 and 6, in that order, with single
            // spaces.
            if (!this.IsConnected())
                return string.Empty;
            List<string> lines = new List<string>();
            // Each attribute value must fit in 77 bytes. The buffer is cleared before each call so
            // a shorter value does not keep the tail of the previous one.
            byte[] buffer = new byte[77];
            AddAttribute(1);
            AddAttribute(20);
            AddAttribute(14);
            AddAttribute(3);
            AddAttribute(6);
            return string.Join(" ", (IEnumerable<string>)lines);

            void AddAttribute(int attribute)
            {
                Array.Clear(buffer, 0, buffer.Length);
                if (RlmNative.A(this.serverHandle, attribute, buffer) != IntPtr.Zero)
                {
                    // The trailing NULs left from clearing are trimmed; decoding assumes UTF-8.
                    string text = Encoding.UTF8.GetString(buffer).TrimEnd('\0');
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        lines.Add(text);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves a string identifying the edition of the license. 
        /// </summary>
        /// <returns>The display name of the edition, or the raw license name if it is not a known edition. May return string.Empty but never null. </returns>
        public string GetEditionName()
        {
            string license = null;
            if (this.HasRoamHandle())
            {
                license = RlmNative.aY(RlmNative.S(this.licenseHandle));
                foreach (var product in this.products)
                {
                    // Comparison is exact and case-sensitive, and always uses the "dorvetec-"
                    // prefix rather than editionPrefix.
                    if (license == "dorvetec-" + product.Key)
                    {
                        return product.DisplayName;
                    }
                }

            }

            if (license == null)
            {
                license = string.Empty;
            }

            return license;
        }


        private string GetLicenseFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dorvetec");
        }

        private string GetLicenseFilePath(string fileName)
        {
            return Path.Combine(this.GetLicenseFolder(), fileName);
        }

        private static string GetActivationUrl()
        {
            string url = new SettingsFile().GetValue("ActivationUrl");
            if (!string.IsNullOrWhiteSpace(url))
            {
                return url;
            }
            // Fallback activation endpoint, used when the settings file has no ActivationUrl.
            return "http://activation.example";
        }


        public LicenseSource.LicenseEntry GetPortalOption(string name)
        {
            return this.licenseSource.ClassifyLicense(name);
        }

        /// <summary>
        /// Use license server information to configure the method that the Dorvetec licensing will use to obtain licenses.
        /// Calling this method sets the server license configuration file and optionally sets a cloud connection.
        /// </summary>
        /// <param name="server">The server string. Can be <see langword="null"/>. Format must be '#@host' where '#' is the number of servers licensed.</param>
        /// <param name="count">The number of instances licensed for use by the host.</param>
        /// <param name="cloudConnection">Cloud connection string. Can be <see langword="null"/>.</param>
        /// <param name="error">The reason for failure, or <see langword="null"/> on success.</param>
        public void WriteLicenseFiles(string server, int count, string cloudConnection, out string error)
        {
            error = null;
            string path = null;

            try
            {
                if (!Directory.Exists(this.GetLicenseFolder()))
                {
                    Directory.CreateDirectory(this.GetLicenseFolder());
                }
            }
            catch 
            {
                throw;
            }

            if (!string.IsNullOrWhiteSpace(server))
            {
                path = Path.Combine(this.GetLicenseFolder(), "Server.lic");

                try
                {
                    using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        // One RLM SERVER line, for example "SERVER host ANY 5053".
                        sw.WriteLine(string.Format("SERVER {0} ANY {1}", server, count));
                    }
                }
                catch (Exception ex)
                {
                    error = "There was a problem writing to the file '" + path + "'.\nError message: " + ex.Message;
                }
            }

            if (!string.IsNullOrWhiteSpace(cloudConnection))
            {
                if (!this.TryGetCloudLicenseFileName(cloudConnection, ref path))
                {
                    error += "The cloud connection string \"" + cloudConnection + "\" is invalid.";
                }
                else
                {
                    // Receives a bare file name from TryGetCloudLicenseFileName and resolves it
                    // into the license folder.
                    path = Path.Combine(this.GetLicenseFolder(), path);

                    try
                    {
                        using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            sw.WriteLine(cloudConnection);
                        }
                    }
                    catch (Exception ex)
                    {
                        error += "There was a problem writing to the file '" + path + "'.\nError message: " + ex.Message;
                    }
                }
            }

            // Refresh closes and reopens the server so the new license files are read.
            if (error == null)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Checks out the current license for roaming.
        /// Updates the preferred licensing method for the user to roam.
        /// </summary>
        /// <param name="days">The number of days to roam the license.</param>
        /// <param name="reason">The failure reason, if the result is <see langword="false" />.</param>
        /// <returns><see langword="true"/> if the roaming license can be acquired; <see langword="false" /> otherwise.</returns>
        /// <remarks>
        /// <para>
        /// If the roam succeeds the roamed license is recorded in the user's settings.
        /// The next time the user runs Dorvetec, the Dorvetec license manager will use the roamed license to checkout a license.
        /// </para>
        /// </remarks>
        public bool RoamLicense(int days, ref string reason)
        {
            if (this.IsCloudLicense())
            {
                reason = "Roaming is currently disabled for cloud licensing.";
                return false;
            }

            SettingsFile settings = new SettingsFile();
            bool success = false;
            settings.SetValue("Roam", days.ToString());
            // The current license name must be captured before CheckIn clears licenseHandle.
            string license = RlmNative.aY(RlmNative.S(this.licenseHandle));
            this.CheckIn();
            int status = this.CheckOut(license, false);

            if (status == 0)
            {
                success = true;
                settings.SetValue("RoamedLicense", license);
                this.CheckIn();
            }
            else
            {
                byte[] buffer = new byte[513];
                reason = RlmNative.aY(RlmNative.A(status, buffer));
                // Removing Roam on failure keeps later checkouts from requesting a roam.
                settings.RemoveValue("Roam");
            }

            // Checks out again on both paths, because the session was left checked in above.
            this.CheckOut(license, false);
            return success;
        }

        /// <summary>
        /// Unregisters the 'roam' request string so that the next time the user runs Dorvetec, the standard method of checking
        /// out the user's licenses will be used.
        /// </summary>
        /// <param name="reason">The failure reason, if the result is <see langword="false" />.</param>
        /// <returns><see langword="true" /> if the user's license was successfully checked back in; <see langword="false" /> otherwise.</returns>
        public bool ReturnRoamedLicense(ref string reason)
        {
            if (this.IsRehosted())
            {
                reason = "Roaming is currently disabled for cloud licensing.";
                return false;
            }

            if (!this.IsRoamed())
            {
                reason = "No roamed license to return";
                return false;
            }

            SettingsFile settings = new SettingsFile();
            string previousRoam = settings.GetValue("Roam");
            // A negative roam value passed as RLM_ROAM is what triggers the return on the next
            // checkout.
            settings.SetValue("Roam", "-1");
            string license = RlmNative.aY(RlmNative.S(this.licenseHandle));
            this.CheckIn();
            int status = this.CheckOut(license, false);

            if (status != 0)
            {
                settings.SetValue("Roam", previousRoam);
                // ignoreRoam=true sends RLM_ROAM=0, so this recovery checkout does not repeat the
                // failed return.
                this.CheckOut(license, true);
                byte[] buffer = new byte[513];
                reason = RlmNative.aY(RlmNative.A(status, buffer));
                return false;
            }

            settings.RemoveValue("Roam");
            settings.RemoveValue("RoamedLicense");
            // Checks in and out again so the session holds an ordinary license once roaming
            // settings are gone.
            this.CheckIn();
            this.CheckOut(license, false);
            return true;
        }


        /// <summary>
        /// Creates a temporary license from the checked-out cloud license.
        /// </summary>
        /// <param name="days">Not used.</param>
        /// <param name="reason">The failure reason, if the result is <see langword="false" />.</param>
        /// <returns><see langword="true" /> if the license can be acquired; <see langword="false" /> otherwise.</returns>
        private bool CreateTemporaryLicense(int days, ref string reason)
        {
            if (!this.HasLicense)
            {
                return false;
            }

            if (this.IsTemporary())
            {
                return false;
            }

            if (!this.IsCloudLicense())
            {
                return false;
            }

            if (this.IsRehosted())
            {
                return false;
            }

            IntPtr request = RlmNative.aw(this.serverHandle);
            if (request == IntPtr.Zero)
            {
                return false;
            }

            // Attribute 4 carries the current license handle and attribute 3 the value 10. Only
            // the status of the final create call is checked; the two set calls are overwritten.
            int status = RlmNative.hzf(request, 4, this.licenseHandle);
            status = RlmNative.hzf(request, 3, new IntPtr(10));
            status = RlmNative.A(this.serverHandle, request);
            // The request is freed before the status is inspected, so nothing below may touch it.
            RlmNative.aX(request);

            if (status != 0)
            {
                reason = RlmNative.aY(RlmNative.A(status, this.messageBuffer));
                Trace.WriteLine($"rlm_create_temp_license failed with status {status}: {reason}");
                return false;
            }

            this.OnTemporaryLicenseCreated();
            // Refresh lets the new temporary license be picked up on the next checkout.
            return this.Refresh();
        }

        /// <summary>
        /// Returns the temporary edition license checked out by rlm_create_temp_license so that the next time
        /// the user runs Dorvetec, the standard method of checking out licenses will be used.
        /// </summary>
        /// <param name="reason">The failure reason, if the result is <see langword="false" />.</param>
        /// <returns><see langword="true" /> if the user's license was successfully checked back in; <see langword="false" /> otherwise.</returns>
        private bool ReturnTemporaryLicense(ref string reason)
        {
            if (!this.IsRehosted())
            {
                reason = "No roamed license to return";
                return false;
            }

            // -1 is accepted because it means the license was already checked in.
            int i = RlmNative.ax(this.licenseHandle);
            if (i != 0 && i != -1 /*already checked back in*/)
            {
                reason = RlmNative.aY(RlmNative.A(i, this.messageBuffer));
                Trace.WriteLine($"rlm_return_temp_license returned stat = {i}: {reason}");
                return false;
            }

            // Cleared first so Refresh's CheckIn does not hand the returned handle back to native
            // code.
            this.licenseHandle = IntPtr.Zero;
            bool flag = this.Refresh();
            // Runs after Refresh, so the reload above may still have seen the old temporary
            // settings.
            this.ClearTemporaryLicenseSettings();

            if (!flag)
            {
                // It's possible to fail to get a license from the perpetual server,
                // for example if the user's withdrawn the temporary license,
                // but there's another license available. If so, HasLicense will be true,
                // even though we failed to get a new license, which is what's normally
                // supposed to happen. Easier to test success than failure, so:
                flag = this.HasLicense;
            }

            // Status of the handle after Refresh, used only to fill reason and the trace; it does
            // not change the result.
            if ((i = RlmNative.hzf(this.licenseHandle)) != 0)
            {
                reason = RlmNative.aY(RlmNative.A(i, this.messageBuffer));
                Trace.WriteLine($"rlm_license_stat = {i}: {reason}");
            }

            return flag;
        }

        private void OnTemporaryLicenseCreated()
        {
        }

        /// <summary>
        /// Temporary organization, version and expiration come from settings only for rehosted
        /// licenses. They override the native values in Organization, EndMaintenanceDate and
        /// KillDate.
        /// </summary>
        private void LoadTemporaryLicenseSettings()
        {
            if (this.IsRehosted())
            {
                SettingsFile settings = new SettingsFile();
                this.temporaryOrganization = settings.GetValue("TemporaryLicenseOrganization");
                this.temporaryVersion = settings.GetValue("TemporaryLicenseVersion");
                this.temporaryExpiration = settings.GetValue("TemporaryLicenseExpiration");
            }
        }

        /// <summary>
        /// Clears both the stored settings and the cached fields, so the override getters go back
        /// to native values.
        /// </summary>
        private void ClearTemporaryLicenseSettings()
        {
            SettingsFile settings = new SettingsFile();
            settings.RemoveValue("TemporaryLicenseEdition");
            settings.RemoveValue("TemporaryLicenseOrganization");
            this.temporaryOrganization = null;
            settings.RemoveValue("TemporaryLicenseVersion");
            this.temporaryVersion = null;
            settings.RemoveValue("TemporaryLicenseExpiration");
            this.temporaryExpiration = null;
        }

        private void RaiseAuthenticationCompleted(string primaryText, string secondaryText, bool isSuccess = false, bool isRetryable = false)
        {
            if (this.AuthenticationCompleted != null)
            {
                this.AuthenticationCompleted.Invoke(this, new AuthenticationEventArgs(primaryText, secondaryText, isSuccess, isRetryable));
            }
        }

        /// <summary>
        /// Provides an opportunity to manage licensing if a license feature is required; this call will block until the user
        /// has indicated they're finished.
        /// </summary>
        /// <param name="saveAfterManaging">Not used.</param>
        /// <param name="reason">Why this UI is being invoked.</param>
        /// <returns><see langword="true" /> if a manager was found to handle the event.</returns>
        public bool ManageLicensing(bool saveAfterManaging, string reason)
        {
            if (this.host != null)
            {
                if (this.roamingOnly)
                {
                    using (this.host.AcquireUserInterface())
                    {
                        this.Refresh();
                    }
                }
                else
                {
                    // The property read is kept for its side effect: a checkout attempt and error
                    // tracking.
                    this.HasLicense.ToString(); // Trigger check out, wait to see the result.
                }

                if (this.host.RequestLicenseManagement(this, reason))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Accepts three key forms, tried in this order: a 16-digit activation key (activated
        /// online and saved as a .lic), a host:port server address, or a CUSTOMER cloud line.
        /// status -1 means unrecognized or failed; 0 means success.
        /// </summary>
        public bool Authenticate(string key, out int status, out string message)
        {
            status = -1;

            if (activationKeyPattern.IsMatch(key))
            {
                status = 0;
                message = null;
                // Activation output buffer of up to 3072 bytes plus a terminator.
                byte[] license = new byte[3073];
                int result = -1;

                try
                {
                    result = RlmNative.A(this.serverHandle, GetActivationUrl(), key, ActivationCount, license, System.IntPtr.Zero);
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    Trace.WriteLine("auth: " + ex.Message);
                }

                // result stays -1 when the native call threw, so that case skips the error-text
                // lookup below and keeps the exception message.
                if (result >= 0)
                {
                    string filename = key + ".lic";
                    // Avoids overwriting earlier activations: "key.lic", then "key (1).lic", "key
                    // (2).lic", and so on.
                    for (int i = 1; File.Exists(this.GetLicenseFilePath(filename)); i++)
                    {
                        filename = $"{key} ({i}).lic";
                    }

                    using (var stream = File.OpenWrite(this.GetLicenseFilePath(filename)))
                    {
                        // Writes up to the first NUL. Without one, the last byte is left off, as
                        // it is the terminator slot.
                        int length = Array.IndexOf(license, (byte)0);
                        if (length == -1)
                        {
                            length = license.Length - 1;
                        }

                        stream.Write(license, 0, length);
                    }
                    // Returns straight away, so the shared Refresh at the end is not reached for
                    // activation keys.
                    this.Refresh();
                    return true;
                }
                else
                {
                    status = result;
                    if (result != -1)
                    {
                        byte[] buffer = new byte[513];
                        message = "Error requesting activation." + Environment.NewLine + RlmNative.aY(RlmNative.A(IntPtr.Zero, this.serverHandle, buffer));
                    }
                }
            }
            else if (this.ParseServerAddress(key) is { } address)
            {
                // Setup cloud license
                this.WriteLicenseFiles(address.Host, (int)address.Port, string.Empty, out message);
                // The port is written as the instance count in the SERVER line, so "host:5053"
                // becomes "SERVER host ANY 5053".
                status = message == null ? 0 : -1;
            }
            else if (this.IsCustomerKey(key))
            {
                // Setup concierge
                this.WriteLicenseFiles(string.Empty, 0, key, out message);
                status = message == null ? 0 : -1;
            }
            else
            {
                message = "This key, '" + key + "', was not recognized";
            }

            // Server and customer keys already refreshed inside WriteLicenseFiles, so this is a
            // second refresh.
            if (status == 0 && message == null)
            {
                this.Refresh();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Enables or disables licensing when the client's selection state changes.
        /// </summary>
        /// <param name="selected"><see langword="true"/> if the client elects to enlist a license service; <see langword="false" /> otherwise.</param>
        public void Selected(bool selected)
        {
            if (selected)
            {
                if (!this.IsConnected())
                {
                    this.Initialize();
                    if (!this.IsConnected())
                    {
                        return;
                    }
                }

                // Without this reset, a failed earlier attempt would stop HasLicense from checking
                // out again.
                this.checkoutAttempted = false;
                if (this.HasLicense)
                {
                    this.StartHeartbeat();
                }
            }
            else
            {
                ShutdownLicensing();
            }
        }

        /// <summary>
        /// Can indicate that the specified feature is in use.
        /// </summary>
        /// <param name="feature">The name of the feature.</param>
        public void FeatureStart(string feature)
        {
        }

        /// <summary>
        /// Can indicate that the specified feature is no longer in use.
        /// </summary>
        /// <param name="feature">The name of the feature.</param>
        public void FeatureEnd(string feature)
        {
        }

        /// <summary>
        /// Returns any checked-out licenses and closes and shuts down the licensing interactions.
        /// </summary>
        public void ShutdownLicensing()
        {
            this.ResetLicenseError();
            this.CheckIn();

            try
            {
                RlmNative.b(this.serverHandle);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("close: " + ex.Message);
            }
            finally
            {
                this.serverHandle = IntPtr.Zero;
                this.roamingOnly = false;
                // Cached options depend on licenseEntries, which the next Initialize reloads.
                this.featureOptions = null;
            }
        }

        /// <summary>
        /// Version string "yyyy.MM" from the build release date, for example a March build gives
        /// "yyyy.03". The current date is used when ReleaseDate is unset.
        /// </summary>
        private string GetLicenseVersion()
        {
            DateTime now = BuildInfo.ReleaseDate.Ticks > 0 ? BuildInfo.ReleaseDate : DateTime.Now;
            return now.Year.ToString() + "." + now.Month.ToString("00");
        }

        /// <summary>
        /// Returns 0 if a license is already held. Otherwise it tries, in order: the explicit
        /// server string, then a named/roamed/installed product, then every edition in products
        /// order. Returns an RLM status, or -1 with failureSummary filled in.
        /// </summary>
        private int CheckOut(string license = null, bool ignoreRoam = false)
        {
            if (this.HasRoamHandle())
            {
                return 0;
            }

            string version = this.GetLicenseVersion();
            if (!string.IsNullOrEmpty(this.serverString))
            {
                int count = 1;
                if (this.persistent)
                {
                    // Persistent mode requests the whole available count of that feature instead
                    // of a single seat.
                    count = this.CountAvailableLicenses(this.editionPrefix + "-" + this.serverString, version);
                }
                this.licenseHandle = RlmNative.A(this.serverHandle, this.editionPrefix + "-" + this.serverString, version, count);
                int status = RlmNative.hzf(this.licenseHandle);
                if (status != 0)
                {
                    RlmNative.B(this.licenseHandle);
                    this.licenseHandle = IntPtr.Zero;
                }
                return status;
            }

            int nonet = 0;
            int exh = 0;
            int unle = 0;
            int notl = 0;
            this.failureSummary = null;
            SettingsFile settings = new SettingsFile();
            // RLM_ROAM is set only around the single checkout and then cleared with an empty
            // value, so later checkouts are not affected.
            string roamVariable = "RLM_ROAM=";
            string roamDays = settings.GetValue("Roam");
            string product;

            if (this.roamingOnly)
            {
                product = this.installedEditions.FirstOrDefault();
            }
            else if (license != null)
            {
                product = license;
            }
            else
            {
                product = settings.GetValue("RoamedLicense");
            }

            if (!string.IsNullOrEmpty(product))
            {
                // ignoreRoam forces "0", so no roam is requested. A null Roam setting gives
                // "RLM_ROAM=".
                string roamValue = (!ignoreRoam) ? roamDays : "0";
                RlmNative.A(roamVariable + roamValue);
                this.licenseHandle = RlmNative.A(this.serverHandle, product, version, 1);
                RlmNative.A(roamVariable);
                int status = RlmNative.hzf(this.licenseHandle);
                if (status == 0)
                {
                    this.LoadTemporaryLicenseSettings();
                    return 0;
                }
                // -3 drops the saved roam settings, so the next start does not retry that roamed
                // license.
                if (status == -3)
                {
                    roamDays = null;
                    settings.RemoveValue("Roam");
                    settings.RemoveValue("RoamedLicense");
                }

                RlmNative.B(this.licenseHandle);
                this.licenseHandle = IntPtr.Zero;
                return status;
            }

            foreach (var entry in this.products)
            {
                product = this.editionPrefix + "-" + entry.Key;
                // An empty installedEditions list means every edition is tried blindly.
                if (this.installedEditions.Count <= 0 || this.installedEditions.Contains(product, StringComparer.InvariantCultureIgnoreCase))
                {
                    this.licenseHandle = RlmNative.A(this.serverHandle, product, version, 1);
                    int status = RlmNative.hzf(this.licenseHandle);

                    if (status == 0)
                    {
                        if (!string.IsNullOrEmpty(roamDays))
                        {
                            settings.SetValue("RoamedLicense", product);
                        }
                        this.LoadTemporaryLicenseSettings();
                        return 0;
                    }

                    RlmNative.B(this.licenseHandle);
                    this.licenseHandle = IntPtr.Zero;

                    // These statuses end the scan at once and the failure is reported as a
                    // communication problem; other statuses are counted and the next edition is
                    // tried.
                    if (status is -34 or -17 or -20 or -43 or -70 or -21)
                    {
                        if (status == -70)
                        {
                            this.failureSummary += "RLMCloud returned RLM_EL_BADHANDSHAKE";
                        }
                        this.failureSummary += ResourceStrings.LicensingFailureCommCatchAll();
                        return status;
                    }
                    else if (status == -22)
                    {
                        exh++;
                    }
                    else if (status == -6)
                    {
                        unle++;
                    }
                    else if (status == -3)
                    {
                        notl++;
                    }
                    else if (status == -37)
                    {
                        nonet++;
                    }
                }
            }
            // Each failure category is added to the summary once, however many editions hit it.
            if (exh > 0)
            {
                this.failureSummary += ResourceStrings.LicensingFailureAllInUse();
            }
            if (unle > 0)
            {
                this.failureSummary += ResourceStrings.LicensingFailureBadVersion();
            }
            if (notl > 0)
            {
                this.failureSummary += ResourceStrings.LicensingFailureExpired();
            }
            if (nonet > 0)
            {
                this.failureSummary += ResourceStrings.LicensingFailureNotStarted();
            }

            return -1;
        }

        /// Retrieves a list of installed Dorvetec product editions on this computer.
        private HashSet<string> LoadAvailableLicenses(string version, string product = null)
        {

            this.licenseEntries.Clear();
            HashSet<string> items = new HashSet<string>();

            if (this.IsConnected())
            {

                var data = RlmNative.hzf(this.serverHandle, product, version);

                if (data != IntPtr.Zero)
                {

                    RlmNative.Z(data);

                    do
                    {

                        string edition = RlmNative.aY(RlmNative.aA(data));
                        string entryVersion = RlmNative.aY(RlmNative.aC(data));
                        string expires = RlmNative.aY(RlmNative.ab(data));
                        string organization = RlmNative.aY(RlmNative.aG(data));
                        string serial = RlmNative.aY(RlmNative.aO(data));
                        string user = RlmNative.aY(RlmNative.ac(data));
                        string server = RlmNative.aY(RlmNative.aB(data));
                        int count = RlmNative.aD(data);
                        int inUse = RlmNative.aE(data);
                        int restrict = RlmNative.aR(data);
                        int subscrib = RlmNative.ar(data);
                        int produkt = RlmNative.aq(data);
                        int support = RlmNative.aQ(data);
                        int url = RlmNative.an(data);
                        // The native flag and int fields go into LicenseEntry in constructor order
                        // (isFloating, isNodeLocked, showDetails, isHidden, seatCount).
                        this.licenseEntries.Add(new LicenseEntry(edition, entryVersion, expires, count, inUse, organization, serial, restrict == 1, subscrib == 1, produkt == 1, support == 1, url));
                        items.Add(edition);
                    }
                    while (RlmNative.z(data) == 0);

                }

                // Called even when data is zero, so the native free must tolerate a zero pointer.
                RlmNative.y(data);
            }

            return items;
        }

        /// Retrieves a count of available licenses on the license server.
        private int CountAvailableLicenses(string product, string version)
        {
            int num = 0;
            if (this.IsConnected())
            {
                IntPtr intPtr = RlmNative.hzf(this.serverHandle, product, version);
                if (intPtr != IntPtr.Zero)
                {
                    RlmNative.Z(intPtr);
                    do
                    {
                        RlmNative.aD(intPtr);
                        num += RlmNative.aD(intPtr);
                    }
                    while (RlmNative.z(intPtr) == 0);
                }
                RlmNative.y(intPtr);
            }
            return num;
        }

        /// <summary>
        /// Always leaves licenseHandle zero and checkoutAttempted false, even when the native call
        /// throws.
        /// </summary>
        private void CheckIn()
        {

            try
            {
                RlmNative.B(this.licenseHandle);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("in: " + ex.Message);
            }
            finally
            {
                this.licenseHandle = IntPtr.Zero;
                this.checkoutAttempted = false;
            }

        }

        /// <summary>
        /// Registers OnHeartbeat for automatic heartbeats every HeartbeatIntervalSeconds. Status
        /// -126 is not traced the first time; later failures are only traced.
        /// </summary>
        private void StartHeartbeat()
        {
            if (!this.IsConnected())
            {
                return;
            }

            if (this.heartbeatCallback == null)
            {
                this.heartbeatCallback = this.OnHeartbeat;
            }

            int status = RlmNative.A(this.serverHandle, HeartbeatIntervalSeconds, 1, this.heartbeatCallback);
            if (status != 0 && status == -126 && this.firstHeartbeatUnsupported)
            {
                // Does not complain about lack of heartbeat support the first time.
                this.firstHeartbeatUnsupported = false;
                return;
            }

            if (status != 0)
            {
                Trace.WriteLine($"rlm_auto_hb failed with status {status}");
            }
        }

        /// <summary>
        /// Native callback, possibly off the UI thread. Errors escalate by time since errorSince:
        /// under 120 s only traced; 120–600 s the grace period is reported once; 600 s and over the
        /// unlicensed state is raised on every failing beat. Success clears the error state.
        /// </summary>
        private void OnHeartbeat(IntPtr handle, IntPtr license, int status, IntPtr data)
        {
            if (status != 0)
            {
                // Must come first: it sets errorSince when this is the first error, and the reads
                // below take .Value.
                this.RecordLicenseError(status);
                string text = RlmNative.aY(RlmNative.A(status, this.messageBuffer));
                if ((DateTime.UtcNow - this.errorSince.Value).TotalSeconds < UnlicensedPeriodSeconds)
                {
                    Trace.WriteLine($"Licensing still in error after {(DateTime.UtcNow - this.errorSince.Value).TotalSeconds:F0}s; status = {status} '{text}'.");
                    return;
                }
                else if ((DateTime.UtcNow - this.errorSince.Value).TotalSeconds < GracePeriodSeconds)
                {
                    Trace.WriteLine($"Licensing still in error after {(DateTime.UtcNow - this.errorSince.Value).TotalSeconds:F0}s; status = {status} '{text}'. Now in grace period.");
                    if (!this.gracePeriodReported)
                    {
                       this.RaiseAuthenticationCompleted(LicenseMessages.ConnectionLostMessage, string.Empty, true, true);
                       this.gracePeriodReported = true;
                    }
                }
                else
                {
                    this.RaiseAuthenticationCompleted(string.Empty, string.Empty, true, false);
                    Trace.WriteLine($"Licensing still in error after {(DateTime.UtcNow - this.errorSince.Value).TotalSeconds:F0}s; status = {status} '{text}'. Now unlicensed.");
                    return;
                }
            }
            else
            {
                Trace.WriteLine("Licensing restored.");
                if (this.gracePeriodReported)
                {
                    this.RaiseAuthenticationCompleted(LicenseMessages.ConnectionRestoredMessage, string.Empty, true, false);

                    // Needs a synchronizer set through A before a recovery follows a reported
                    // grace period; it posts the delayed clear to that thread.
                    this.synchronizer.BeginInvoke(new Action(this.ScheduleErrorClear), null);

                    this.gracePeriodReported = false;
                    this.unlicensedReported = false;
                }
                this.errorSince = null;
            }
        }

        /// <summary>
        /// Records a licensing error code for subsequent handling.
        /// </summary>
        /// <param name="status">A code from the Reprise license manager API.</param>
        private void RecordLicenseError(int status)
        {
            if (status == 0)
            {
                return;
            }

            lock (this.errorLock)
            {
                if (this.errorSince == null)
                {
                    this.errorSince = DateTime.UtcNow;
                    this.gracePeriodReported = false;
                    this.unlicensedReported = false;
                    string text = RlmNative.aY(RlmNative.A(status, this.messageBuffer));
                    Trace.WriteLine($"Licensing in error; status = {status} '{text}'. Waiting to report grace period.");
                }
            }
        }

        private void ResetLicenseError()
        {
            this.errorSince = null;
            this.gracePeriodReported = false;
            this.unlicensedReported = false;
            this.RaiseAuthenticationCompleted(string.Empty, string.Empty, true, false);
        }

        /// <summary>
        /// Raises a cleared status 30 s after recovery, but only if no new error has begun by then.
        /// </summary>
        private void ScheduleErrorClear()
        {
            Task.Delay(30000).ContinueWith(task =>
            {
                if (this.errorSince == null)
                {
                    this.RaiseAuthenticationCompleted(string.Empty, string.Empty, true, false);
                }
            });
        }

        /// <summary>
        /// Returns <see langword="true"/> if we're in grace period and ignoring licensing errors.
        /// </summary>
        /// <returns><see langword="true" /> if the licensing outcome should be ignored; <see langword="false" /> if not.</returns>
        private bool IsInGracePeriod()
        {
            // True while fewer than GracePeriodSeconds (600) have passed since the first error.
            if (this.errorSince != null)
            {
                if ((DateTime.UtcNow - this.errorSince.Value).TotalSeconds < GracePeriodSeconds)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Gets the effective user name associated with the checked out license.
        /// </summary>
        /// <returns>Always empty.</returns>
        public string UserName => string.Empty;

        public string Organization
        {
            get
            {
                if (!this.IsConnected())
                {
                    return string.Empty;
                }

                // The temporary organization setting wins over the native value; a null native
                // value gives empty.
                return this.temporaryOrganization ?? RlmNative.aY(RlmNative.H(this.licenseHandle)) ?? string.Empty;
            }
        }

        public string SerialNumber => string.Empty;

        /// <summary>
        /// The first read after a reset tries a checkout, preferring DefaultLicense and ignoring
        /// roaming. Later reads check the held handle's status. A failed status still counts as
        /// licensed while in the grace period.
        /// </summary>
        public bool HasLicense
        {
            get
            {
                if (!this.IsConnected())
                {
                    return false;
                }

                int status;
                lock (this.syncRoot)
                {
                    // checkoutAttempted stops repeated checkouts, which can be slow across the
                    // edition loop, from running on every read.
                    if (!this.HasRoamHandle() && !this.checkoutAttempted)
                    {
                        status = this.CheckOut(new SettingsFile().GetValue("DefaultLicense"), true);
                        this.checkoutAttempted = true;
                        if (status != 0)
                        {
                            byte[] data = new byte[513];
                            string txt = RlmNative.aY(RlmNative.A(status, data));
                            Trace.WriteLine($"After Checkout, rlm_license_stat = {status}: {txt}");
                        }
                    }
                    else
                    {
                        status = RlmNative.hzf(this.licenseHandle);
                    }
                }

                if (status == 0)
                {
                    return true;
                }

                if (this.IsInGracePeriod())   // In grace period
                {
                    return true;
                }

                // A handle that was once good and is now failing starts error tracking; a second
                // failure past grace reports unlicensed once.
                if (this.HasRoamHandle()) // Apparently licensed
                {
                    if (this.errorSince == null)
                    {
                        this.RecordLicenseError(status);
                    }
                    else if (!this.unlicensedReported)
                    {
                        this.unlicensedReported = true;
                        this.RaiseAuthenticationCompleted(string.Empty, string.Empty, true, false);
                    }
                }

                // Just after RecordLicenseError this is true, so the first failure of a held
                // license starts the grace period.
                return this.IsInGracePeriod();
            }
        }

        /// <summary>
        /// Determines if a roaming license is checked out.
        /// </summary>
        /// <returns><see langword="true" /> if a roaming license is checked out; <see langword="false" /> otherwise.</returns>
        public bool IsRoamedLicense => this.IsRoamed() || this.IsRehosted();

        public string FailureSummary => this.failureSummary;

        public object[] GetFeatureOptions(out int selectedIndex)
        {
            // Cached until ShutdownLicensing clears it. Index 0 is always "[Default]", with an
            // empty key.
            if (this.featureOptions == null)
            {
                List<FeatureOption> items = new List<FeatureOption> { new FeatureOption(string.Empty, "[Default]") };
                LicenseEntry[] entries = this.licenseEntries.OrderBy(entry => entry.FeatureKey).ToArray();
                foreach (var product in this.products.Where(candidate => !string.IsNullOrWhiteSpace(candidate.DisplayName)))
                {
                    foreach (var entry in entries)
                    {
                        if (entry.FeatureKey == "dorvetec-" + product.Key)
                        {
                            string text = product.DisplayName;
                            if (entry.ShowDetails)
                            {
                                text = string.Format(LicenseMessages.EditionDescriptionForFloatingServer, product.DisplayName, entry.Version, entry.Server);
                            }
                            else
                            {
                                // Entries without details are listed only when floating or
                                // node-locked.
                                if (!entry.IsFloating && !entry.IsNodeLocked)
                                {
                                    continue;
                                }
                                text = string.Format(LicenseMessages.EditionDescriptionForNodeLocked, product.DisplayName, entry.Version);
                            }

                            items.Add(new FeatureOption("dorvetec-" + product.Key, text));
                        }
                    }
                }

                this.featureOptions = items.ToArray();
            }

            SettingsFile settings = new SettingsFile();
            string defaultLicense = settings.GetValue("DefaultLicense");
            // A missing or unmatched DefaultLicense gives a negative index, which Math.Max turns
            // into 0, the "[Default]" entry.
            selectedIndex = CollectionHelper.FindIndex(this.featureOptions, option => ComponentExtensions.StringExtensions.IsSameIgnoreCase(option.Key, defaultLicense));
            selectedIndex = Math.Max(0, selectedIndex);
            return this.featureOptions;
        }

        public void SetDefaultLicense(object option)
        {
            if (option is FeatureOption item)
            {
                SettingsFile settings = new SettingsFile();
                // An empty key (the "[Default]" entry) removes the setting instead of storing an
                // empty value.
                if (item.Key.Length > 0)
                {
                    settings.SetValue("DefaultLicense", item.Key);
                }
                else
                {
                    settings.RemoveValue("DefaultLicense");
                }
            }
        }

        public bool HasFeature(char code)
        {
            bool result = this.IsConnected();
            if (result)
            {
                var item = this.products.Find(product => product.Code == code);
                // Matches the checked-out license name case-insensitively against editionPrefix +
                // "-" + Key. An unknown code gives false.
                result = item == null ? false : ComponentExtensions.StringExtensions.IsSameIgnoreCase(RlmNative.aY(RlmNative.S(this.licenseHandle)), this.editionPrefix + "-" + item.Key);
            }

            return result;
        }

        private bool IsPortal()
        {
            return this.editionPrefix.IndexOf("portal", StringComparison.OrdinalIgnoreCase) > -1;
        }

        public int GetCount(char code)
        {
            if (!this.IsConnected())
            {
                return 0;
            }

            // Parsed once and cached for the instance. Nothing here clears it, so counts from the
            // first license stay after a refresh.
            if (this.featureCounts == null)
            {
                this.featureCounts = new Dictionary<char, int>();

                string value = RlmNative.aY(RlmNative.R(this.licenseHandle)) ?? string.Empty;
                // Each match starts at a word character and runs to the next number. The key is
                // normally the lowercased first character; text starting with "optquest" maps to
                // 'q', "r" to '+', and "essentials" to 'a'. For example "users 5" sets 'u' to 5.
                foreach (Match match in Regex.Matches(value, "(\\w).*?(\\d+)", RegexOptions.None, TimeSpan.FromSeconds(2)))
                {
                    this.featureCounts[match.Groups[0].Value.StartsWith("optquest", StringComparison.InvariantCultureIgnoreCase) ? 'q' : match.Groups[0].Value.StartsWith("r", StringComparison.InvariantCultureIgnoreCase) ? '+' : match.Groups[0].Value.StartsWith("essentials", StringComparison.InvariantCultureIgnoreCase) ? 'a' : char.ToLower(match.Groups[1].Value[0])] = int.Parse(match.Groups[2].Value);
                }
            }

            try
            {
                // Lookup is by lowercase, to match how the keys were stored.
                char key = char.ToLower(code);
                if (this.featureCounts.ContainsKey(key))
                {
                    return this.featureCounts[key];
                }
            }
            catch (KeyNotFoundException)
            {
            }

            return 0;
        }

        public DateTime StartDate
        {
            get
            {
                if (!this.IsConnected())
                {
                    return DateTime.MaxValue;
                }

                DateTime ret;
                // Unparseable or missing start dates give DateTime.MinValue; when disconnected,
                // MaxValue is returned.
                if (!DateTime.TryParseExact(RlmNative.aY(RlmNative.V(this.licenseHandle)), "dd-MMM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out ret))
                {
                    ret = DateTime.MinValue;
                }

                return ret;
            }
        }

        public DateTime KillDate
        {
            get
            {
                if (!this.IsConnected())
                {
                    return DateTime.MinValue;
                }

                // The temporary expiration from settings wins. "dd-MMM-yyyy" dates are pushed to
                // 23:59:59. A "yyyy-M-dd" date keeps midnight. Anything else, including a
                // permanent license, becomes MaxValue.
                string text = this.temporaryExpiration ?? RlmNative.aY(RlmNative.h(this.licenseHandle));
                if (DateTime.TryParseExact(text, new[] { "dd-MMM-yyyy", "d-MMM-yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime ret))
                {
                    if (ret.TimeOfDay.Equals(TimeSpan.Zero))
                    {
                        // Reprise rlm_get_attr reports a license end at midnight; extend it to the end of that day.
                        ret = ret.AddDays(1).AddSeconds(-1);
                    }
                }
                else if (!DateTime.TryParseExact(text, "yyyy-M-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out ret))
                {
                    ret = DateTime.MaxValue;
                }

                return ret;
            }
        }

        public DateTime EndMaintenanceDate
        {
            get
            {
                if (!this.IsConnected())
                {
                    return DateTime.MinValue;
                }

                // Version "yyyy.MM" maps to the last second of that month, for example "2024.02"
                // gives 29 Feb 2024 23:59:59. Any other shape gives MinValue; non-numeric parts
                // throw.
                string text = this.temporaryVersion ?? RlmNative.aY(RlmNative.Y(this.licenseHandle));
                DateTime ret = DateTime.MinValue;

                if (!string.IsNullOrWhiteSpace(text))
                {
                    string[] array = text.Split('.');

                    if (array != null && array.Length == 2)
                    {
                        int year = int.Parse(array[0]);
                        int month = int.Parse(array[1]);

                        ret = new DateTime(year, month, DateTime.DaysInMonth(year, month));

                        ret = ret.AddDays(1).AddSeconds(-1);
                    }
                }

                return ret;
            }
        }

        private string GetFeatureCaption(char code)
        {
            string text;

            switch (code)
            {
                case 'u':
                    text = "Users";
                    break;
                case 'q':
                    text = "OptQuest users";
                    break;
                case 's':
                    text = "Schedulers";
                    break;
                case 'e':
                    text = "Experimenters";
                    break;
                case 'a':
                    text = "Essentials";
                    break;
                default:
                    text = "???";
                    break;
            }

            return text;
        }

        public IEnumerable<string> InstalledLicenseSummaries
        {
            get
            {
                if (!this.IsPortal())
                {
                    return null;
                }

                // Portal only: a single line listing the features with a positive count. It needs
                // featureCounts to be filled by an earlier GetCount call.
                return Enumerable.Repeat("Dorvetec Portal:  " + string.Join("  ", this.featureCounts.Keys.Where(key => this.featureCounts[key] > 0).Select(key => $"{this.GetFeatureCaption(key)}: {this.featureCounts[key]}")), 1);
            }
        }

        public event EventHandler<AuthenticationEventArgs> AuthenticationCompleted;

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

        /// <summary>
        /// True for any of the three key forms that Authenticate accepts; null is rejected here but
        /// not in Authenticate.
        /// </summary>
        public bool IsThisOneOfYours(string key)
        {
            if (key == null)
            {
                return false;
            }

            if (activationKeyPattern.IsMatch(key))
            {
                return true;
            }

            if (customerKeyPattern.IsMatch(key))
            {
                return true;
            }

            if (this.ParseServerAddress(key).HasValue)
            {
                return true;
            }

            return false;
        }

        public bool IsActivationKey(string key)
        {
            return activationKeyPattern.IsMatch(key);
        }

        public bool IsCustomerKey(string key)
        {
            return customerKeyPattern.IsMatch(key);
        }

        public bool TryParseServerKey(string key, out string host, out uint port)
        {
            host = null;
            port = this.defaultCloudPort;
            if (key == null)
            {
                return false;
            }

            var address = this.ParseServerAddress(key);
            if (address == null)
            {
                return false;
            }

            host = address.Value.Host;
            port = address.Value.Port;
            return true;
        }

        /// <summary>
        /// Parses a server string of the form host:port.
        /// </summary>
        /// <param name="key">Possibly a server address.</param>
        /// <returns>The host and port, or <see langword="null" /> if the string is not of that form.</returns>
        private (string Host, uint Port)? ParseServerAddress(string key)
        {
            // host:port with only unreserved URL characters in the host. A port over uint range
            // makes uint.Parse throw.
            var match = Regex.Match(key, @"^([a-zA-Z0-9\-._~%]+):(\d+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromSeconds(2));
            if (match.Success)
            {
                return (match.Groups[1].Value.ToString(), uint.Parse(match.Groups[2].Value));
            }

            return null;
        }

        /// <summary>
        /// Builds "&lt;customer&gt;[-https]-&lt;server&gt;.lic" from a CUSTOMER line; "-https" is
        /// added only for port 443.
        /// </summary>
        private bool TryGetCloudLicenseFileName(string connection, ref string fileName)
        {
            Match match = customerKeyPattern.Match(connection);
            if (!match.Success)
            {
                return false;
            }

            fileName = match.Groups[1].Value;
            if (match.Groups[3].Value == "443")
            {
                fileName += "-https";
            }

            fileName += "-" + match.Groups[2].Value + ".lic";
            return true;
        }

        public void Dispose()
        {
            if (this.timer != null)
            {
                this.timer.Dispose();
                this.timer = null;
            }
        }

        /// <summary>
        /// Four groups of four digits separated by hyphens, for example 1234-5678-9012-3456.
        /// </summary>
        public static readonly Regex activationKeyPattern = new Regex("^\\d{4}(-\\d{4}){3}$", RegexOptions.Compiled, TimeSpan.FromSeconds(2));
        /// <summary>
        /// Group 1 is the customer name, group 2 the rlmcloud.com server, and group 3 the port
        /// (5053 or 443). It is case-insensitive, and fields must appear in this order.
        /// </summary>
        private static readonly Regex customerKeyPattern = new Regex("^CUSTOMER +(\\w+) +ISV=dorvetec +SERVER=(\\w+\\.rlmcloud\\.com) +PORT=(5053|443) +PASSWORD=\\w+$", RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromSeconds(2));

        private class LicenseEntry
        {
            public readonly string FeatureKey;
            public readonly string Version;
            public readonly string RawCode;
            public readonly int MaxSeats;
            public readonly int CurrentSeats;
            public readonly string Host;
            public readonly string Server;
            public readonly bool IsFloating;
            public readonly bool IsNodeLocked;
            public readonly bool ShowDetails;
            public readonly bool IsHidden;
            public readonly int SeatCount;

            public LicenseEntry(string featureKey, string version, string rawCode, int maxSeats, int currentSeats, string host, string server, bool isFloating, bool isNodeLocked, bool showDetails, bool isHidden, int seatCount)
            {
                this.FeatureKey = featureKey;
                this.Version = version;
                this.RawCode = rawCode;
                this.MaxSeats = maxSeats;
                this.CurrentSeats = currentSeats;
                this.Host = host;
                this.Server = server;
                this.IsFloating = isFloating;
                // Assigned out of declaration order, but each field still gets its matching
                // parameter.
                this.ShowDetails = showDetails;
                this.IsNodeLocked = isNodeLocked;
                this.IsHidden = isHidden;
                this.SeatCount = seatCount;
            }
        }

        private class ProductEntry
        {
            internal readonly char Code;
            public readonly string Key;
            public readonly string DisplayName;

            internal ProductEntry(char code, string key, string displayName)
            {
                this.Code = code;
                this.Key = key;
                this.DisplayName = displayName;
            }
        }

        private class FeatureOption
        {
            public readonly string Key;
            public readonly string Text;

            internal FeatureOption(string key, string text)
            {
                this.Key = key;
                this.Text = text;
            }

            public override string ToString()
            {
                return this.Text;
            }
        }
    }
}
