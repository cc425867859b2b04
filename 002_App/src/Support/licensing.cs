/*
 * Manages one application's activation license through the licensing library. ActivationLicense
 * validates or activates a stored key at startup, then refreshes license data from the server, or
 * from local cookies and the license file when offline, and returns the seat on exit. Each
 * licensed process opens an outbound named pipe named after the dash-less activation key plus its
 * process ID. Any process can therefore count the siblings sharing that key by listing pipe names,
 * and it releases the server seat only when it is the last. A handler given at construction drives
 * interactive activation, and SettingsLicenseManager loads and checks a settings file before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Licensing;

// Dorvetec License Class definition with the necessary methods for accessing the Licensing DLL
namespace Support
{
    internal class ActivationLicense : LicenseBase, Expressions2.ILicenseManager
    {
        #region Constants & Variables

        /// <summary>
        /// Path of the Windows named-pipe namespace; listing it as a directory yields the names of
        /// all open pipes, which is how other instances are found.
        /// </summary>
        private const string PipePrefix = @"\\.\pipe\";
        /// <summary>
        /// Passed to every computer-ID and validation call, so IDs computed at activation and at
        /// release come from the same binding.
        /// </summary>
        private const QlmLicenseLib.ELicenseBinding LicenseBinding = (QlmLicenseLib.ELicenseBinding)9;
        private const QlmLicenseLib.ELicenseStatus StatusValid = (QlmLicenseLib.ELicenseStatus)4;
        private const QlmLicenseLib.ELicenseStatus StatusCommuter = (QlmLicenseLib.ELicenseStatus)2;

        /// <summary>
        /// Held open for as long as this process uses the license; its existence alone is the
        /// signal, since nothing is ever written to it.
        /// </summary>
        private System.IO.Pipes.NamedPipeServerStream licensePipe = null;

        /// <summary>
        /// Filled by reference from ValidateLicenseAtStartup; a true value with an invalid license
        /// lets GetLicense retry activation with the stored key.
        /// </summary>
        private Boolean activatedHere = false;
        private const Boolean DefaultReturnLicenseOnExit = true;
        private ActivationLicense.ILicenseHandler licenseHandler = null;
        private Boolean returnLicenseOnExit = true;
        #endregion
        /// <summary>
        /// Create and source go to the base class; the handler is kept for ManageLicensing and may
        /// be null, in which case ManageLicensing always returns false.
        /// </summary>
        public ActivationLicense(string Create, ILicenseHandler EvalRequest, LicenseSource source) : base(Create, source)
        {
            this.licenseHandler = EvalRequest;
        }

        /// <summary>
        /// Sets LicenseChecked before any work, so a failure part-way still counts as a completed
        /// check.
        /// </summary>
        protected override void GetLicense()
        {
            this.LicenseChecked = true;

            try
            {
                QlmLicenseLib.QlmHardware hardware;
                System.Boolean connected;
                System.String message, computerKey;
                System.DateTime serverTime;
                QlmLicenseLib.ILicenseInfo licenseInfo;

                hardware = new QlmLicenseLib.QlmHardware();
                // Virtual-machine detection results are only traced for diagnostics and do not
                // affect validation.
                System.Diagnostics.Trace.WriteLine("QLM reports " + hardware.RunningOnVM().ToString() + ": " + hardware.RunningOnHyperV().ToString() + "," + hardware.RunningOnVirtualBox().ToString() + "," + hardware.RunningOnVMWare().ToString());

                // The ping result decides both whether validation goes to the server and, later,
                // whether license data is refreshed online or loaded from local files.
                connected = LicenseManager.GetQlmLicense().PingEx(String.Empty, out message, out serverTime);
                LicenseManager.GetQlmLicense().ValidateOnServer = connected;
                QlmLicenseLib.QlmLicense lr = LicenseManager.GetQlmLicense();
                lr.ApplicationVersion = GetType().Assembly.GetName().Version.ToString() + " (" + (System.Environment.Is64BitProcess ? "64" : System.Environment.Is64BitOperatingSystem ? "64/32" : "32") + ")";
                this.FailureReason = null;
                String reason = null;
                this.HasValidLicense = LicenseManager.ValidateLicenseAtStartup(System.Environment.MachineName, LicenseBinding, ref activatedHere, ref reason);
                if (!this.HasValidLicense && activatedHere)
                {
                    String activationKey;
                    // Retries activation only when an activation key is stored but its computer
                    // key is missing, that is, when a key was entered but never bound to this
                    // machine.
                    if (this.ReadStoredKeys(out activationKey, out computerKey) && !String.IsNullOrWhiteSpace(activationKey) && String.IsNullOrWhiteSpace(computerKey))
                    {
                        String computerId = LicenseManager.GetQlmLicense().GetComputerID(LicenseBinding);
                        LicenseManager.GetQlmLicense().ActivateLicense(String.Empty, activationKey, computerId, System.Environment.MachineName, "6.0.00", String.Empty, out message);
                        licenseInfo = new QlmLicenseLib.LicenseInfo();
                        this.HasValidLicense = LicenseManager.GetQlmLicense().ParseResults(message, ref licenseInfo, ref reason);
                        if (this.HasValidLicense)
                        {
                            // Storing the new computer key next to the activation key lets the
                            // next startup validate without activating again.
                            LicenseManager.GetQlmLicense().StoreKeys(activationKey, licenseInfo.ComputerKey);
                            LicenseManager.GetQlmLicense().ValidateLicenseEx(licenseInfo.ComputerKey, computerId);
                        }
                        else
                        {
                            // The parse reason is the default failure text; a conflict listing the
                            // machines already using the key replaces it when the activation log
                            // has one. Returning here skips the pipe and summary steps below.
                            this.FailureReason = reason;
                            String conflict;
                            if (this.TryGetActivationConflict(activationKey, out conflict))
                            {
                                this.FailureReason = conflict;
                            }
                            return;
                        }
                    }
                }
                if (this.HasValidLicense)
                {
                    // Registers this process as a user of the key before refreshing, so instance
                    // counts see it.
                    this.CreateLicensePipe();
                    if (connected)
                    {
                        this.RefreshFromServer();
                    }
                    else
                    {
                        this.LoadCookies();
                        this.LoadLicenseFile();
                        // An expiry of DateTime.MinValue means the license does not expire, so the
                        // kill date becomes DateTime.MaxValue.
                        if (LicenseManager.GetQlmLicense().ExpiryDate == DateTime.MinValue)
                        {
                            this.KillDate = DateTime.MaxValue;
                        }
                        else
                        {
                            this.KillDate = LicenseManager.GetQlmLicense().ExpiryDate;
                        }
                    }
                }
                else
                {
                    this.ClearLicenseInfo();
                    this.FailureReason = reason;
                }

            }
            catch (QlmLicenseLib.QlmExceptionDebugger)
            {
            }
            // Runs after the library's debugger exception is swallowed as well, so the summary
            // always reflects whatever state was reached.
            this.UpdateFailureSummary();
        }

        /// <summary>
        /// Reads the server activation log for the key as XML into a DataSet and collects the
        /// non-empty ComputerName values of its first table. For example, rows "PC1", "" and "PC2"
        /// give "...in use on the following machine(s): PC1, PC2". Returns false, with a null
        /// message, when the log is empty or names no machine.
        /// </summary>
        private bool TryGetActivationConflict(String PackageFile, out String ReasonInUseStr)
        {
            ReasonInUseStr = null;
            String ReadString = null;
            System.String ReasonInUse;
            LicenseManager.GetQlmLicense().GetActivationLog(String.Empty, PackageFile, ref ReadString, out ReasonInUse);
            if (!String.IsNullOrWhiteSpace(ReadString))
            {
                System.Data.DataSet ds = new System.Data.DataSet();
                System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(ReadString, System.Xml.XmlNodeType.Document, null);
                // With no resolver, external entities referenced by the log text are not fetched
                // while parsing.
                reader.XmlResolver = null;
                ds.ReadXml(reader);

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    System.Data.DataRowCollection rows = ds.Tables[0].Rows;

                    if (rows != null && rows.Count > 0)
                    {
                        IEnumerable<String> clients = rows.OfType<System.Data.DataRow>().Select(k => k["ComputerName"] as string).Where(k => k?.Length > 0);

                        if (clients.Any())
                        {
                            ReasonInUseStr = "License key " + PackageFile + " is currently in use on the following machine(s): " + String.Join(", ", clients);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Create the named pipe that marks this process as using the license key, unless it already exists.
        /// </summary>
        private void CreateLicensePipe()
        {
            string PackageFile = null;
            // Runs only once per open pipe, only while the base reports a valid license, and only
            // when an activation key is stored.
            if (licensePipe == null && base.IsLicenseValid() && this.TryGetPipeKey(out PackageFile))
            {
                System.Int32 procId = System.Diagnostics.Process.GetCurrentProcess().Id;
                // For example, key "AB-CD" in process 1234 gives pipe "ABCD-1234", unique per
                // process yet still containing the key for CountRunningInstances.
                PackageFile = $"{PackageFile}-{procId}";
                if (!this.PipeExists(PackageFile)) 
                {
                    // Outbound-only server end; no client ever connects, the name alone is what
                    // other instances look for.
                    licensePipe = new System.IO.Pipes.NamedPipeServerStream(PackageFile, System.IO.Pipes.PipeDirection.Out);
                }
            }
        }

        // Clean up any named pipes we're using
        private void ClosePipe()
        {
            if (licensePipe != null)
            {
                licensePipe.Dispose();
                licensePipe = null;
            }
        }

        /// <summary>
        /// Counts pipes whose full path contains the dash-less stored key, this process's own pipe
        /// included if still open, and returns 0 when no key is stored.
        /// </summary>
        private int CountRunningInstances()
        {
            Int32 RunningCount = 0;
            string HashedActivationKey;
            if (this.TryGetPipeKey(out HashedActivationKey))
            {
                foreach (var PipeName in EnumeratePipes())
                {
                    if (PipeName.Contains(HashedActivationKey))
                        RunningCount++;
                }
            }
            return RunningCount;
        }

        private bool TryGetPipeKey(out string HashedActivationKey)
        {
            string ActivationKey, ComputerName;
            
            if (this.ReadStoredKeys(out ActivationKey, out ComputerName))
            {
                // Dashes are stripped because the pipe names are built from this same value.
                HashedActivationKey = ActivationKey.Replace("-", "").Trim();
                return true;
            }
            else
            {
                HashedActivationKey = null;
                return false;
            }
        }

        /// <summary>
        /// Yields lazily, and the using block disposes the enumerator even if the caller stops
        /// early.
        /// </summary>
        private static IEnumerable<string> EnumeratePipes()
        {
            using (IEnumerator<string> pipes = System.IO.Directory.EnumerateFiles(PipePrefix).GetEnumerator())
            {
                while (MoveNextWithRetry(pipes))
                {
                    yield return pipes.Current;
                }
            }
        }

        /// <summary>
        /// Named pipes show up as files under the pipe prefix, so a plain existence check tests for
        /// a pipe with that name.
        /// </summary>
        private bool PipeExists(string TestPackageFile)
        {
            return System.IO.File.Exists(PipePrefix + TestPackageFile);
        }

        protected override string COOKIE_NAME => "ActivationStore";

        /// <summary>
        /// Captures the currently stored key before handing control to the handler, so that
        /// KeyState.OnLicenseChanged can release it if the user activates a different key. When the
        /// handler's out flag comes back true, the license is revalidated here against the current
        /// connection state. The result is the handler's own answer.
        /// </summary>
        public bool ManageLicensing(bool ManageAaS, string SettingsPath)
        {
            ActivationLicense.KeyState keyState;
            keyState = new KeyState();
            keyState.owner = this;
            if (this.licenseHandler != null)
            {
                keyState.storedKey = null;
                keyState.storedLicenseId = null;
                if (this.HasValidLicense && base.IsLicenseValid())
                {
                    // Keys are captured only while the license is valid; otherwise storedKey stays
                    // null and key changes release nothing.
                    this.ReadStoredKeys(out keyState.storedKey, out keyState.storedLicenseId);
                }
                
                Boolean ActivateInGuiProcess;
                Boolean isLicensed = this.licenseHandler.Handle(this, SettingsPath, out ActivateInGuiProcess, keyState.OnLicenseChanged);
                if (ActivateInGuiProcess)
                {
                    System.Boolean computerConnected;
                    System.String strMessage;
                    System.DateTime serverTime;

                    computerConnected = LicenseManager.GetQlmLicense().PingEx(String.Empty, out strMessage, out serverTime);
                    this.RevalidateLicense(computerConnected);
                }
                return isLicensed;
            }
            return false;
        }

        /// <summary>
        /// Mirrors the success and failure handling of GetLicense, but validates the stored key
        /// pair through LicenseManager.A instead of startup validation. On failure it uses the
        /// message A returns as FailureReason. With no stored keys, the license is simply marked
        /// invalid.
        /// </summary>
        private void RevalidateLicense(bool computerConnected)
        {
            String serial = null;
            Boolean activated = false;
            System.String strMsgNetStart = null;
            if (this.ReadStoredKeys(out String activationKey, out String computerKey))
            {
                this.HasValidLicense = LicenseManager.A(activationKey, computerKey, ref serial, LicenseBinding, ref activated, ref strMsgNetStart);
                LicenseManager.GetQlmLicense().GetStatus();
                if (this.HasValidLicense)
                {
                    this.CreateLicensePipe();
                    if (computerConnected)
                    {
                        this.RefreshFromServer();
                    }
                    else
                    {
                        this.LoadCookies();
                        this.LoadLicenseFile();
                        if (LicenseManager.GetQlmLicense().ExpiryDate == DateTime.MinValue)
                        {
                            this.KillDate = DateTime.MaxValue;
                        }
                        else
                        {
                            this.KillDate = LicenseManager.GetQlmLicense().ExpiryDate;
                        }
                    }
                }
                else
                {
                    this.ClearLicenseInfo();
                    this.FailureReason = strMsgNetStart;
                }
            }
            else
            {
                this.HasValidLicense = false;
                this.ClearLicenseInfo();
            }
            this.UpdateFailureSummary();
        }

        /// <summary>
        /// ReducedSeats stays -1 on every failure and becomes 0 on every success. Without a server
        /// connection it returns false at once, with InfoMsg holding the ping message.
        /// </summary>
        public bool Authenticate(string uniqueActivationCode, out Int32 ReducedSeats, out String InfoMsg)
        {
            ReducedSeats = -1;

            System.Boolean computerConnected;
            computerConnected = LicenseManager.GetQlmLicense().PingEx(String.Empty, out InfoMsg, out var serverTime);
            if (!computerConnected)
            {
                return false;
            }
            LicenseManager.GetQlmLicense().ValidateOnServer = computerConnected;
            QlmLicenseLib.QlmLicense lr = LicenseManager.GetQlmLicense();
            lr.ApplicationVersion = GetType().Assembly.GetName().Version.ToString() + " (" + (System.Environment.Is64BitProcess ? "64" : System.Environment.Is64BitOperatingSystem ? "64/32" : "32") + ")";
            Boolean activatedHere = false;
            HasValidLicense = LicenseManager.ValidateLicenseAtStartup(System.Environment.MachineName, LicenseBinding, ref activatedHere, ref InfoMsg);
            if (HasValidLicense)
            {
                // An existing valid license succeeds only if its key matches the requested code;
                // otherwise the license is marked invalid and the message names the existing key.
                if (base.ValidateKeys(uniqueActivationCode, LicenseManager.hzg()))
                {
                    ReducedSeats = 0;
                    return true;
                }
                else
                {
                    InfoMsg = "A license was already activated on this machine. Existing license key is " + LicenseManager.hzg();
                    HasValidLicense = false;
                    return false;
                }
            }
            var serverName = new QlmLicenseLib.QlmHardware().GetUniqueSystemIdentifier1();
            if (LicenseManager.A(uniqueActivationCode, String.Empty, ref serverName, LicenseBinding, ref activatedHere, ref InfoMsg))
            {
                ReducedSeats = 0;
                return true;
            }
            // Falls back to a direct online activation when LicenseManager.A fails but any of
            // these conditions holds, storing and validating the new keys as GetLicense does.
            if (activatedHere || LicenseManager.E() || LicenseManager.c())
            {
                System.String strMessage;
                LicenseManager.GetQlmLicense().ActivateLicense(String.Empty, uniqueActivationCode, serverName, System.Environment.MachineName, "6.0.00", String.Empty, out strMessage);
                QlmLicenseLib.ILicenseInfo informationFromActivation = new QlmLicenseLib.LicenseInfo();
                HasValidLicense = LicenseManager.GetQlmLicense().ParseResults(strMessage, ref informationFromActivation, ref InfoMsg);
                if (HasValidLicense)
                {
                    LicenseManager.GetQlmLicense().StoreKeys(uniqueActivationCode, informationFromActivation.ComputerKey);
                    LicenseManager.GetQlmLicense().ValidateLicenseEx(informationFromActivation.ComputerKey, serverName);
                    ReducedSeats = 0;
                    return true;                    
                }
            }
            return false;
        }

        /// <summary>
        /// Deselecting shuts licensing down, which may return the seat and always closes this
        /// process's pipe if the license was valid.
        /// </summary>
        public override void Selected(bool selected)
        {
            if (selected)
            {
                LicenseChecked = false;
                // Nothing else really needed here, selecting just forces a license check
                bool has_license = HasLicense;
            }
            else
                ShutdownLicensing();
            base.Selected(selected);
        }
        /// <summary>
        /// Reports null whenever no valid license exists, so callers can tell "not applicable" from
        /// an explicit false.
        /// </summary>
        public Boolean? ReturnLicenseOnExit
        {
            get
            {
                if (HasValidLicense && base.IsLicenseValid())
                {
                    return returnLicenseOnExit;
                }
                return null;
            }

            set
            {
                // Assigning null restores the default of returning the license.
                returnLicenseOnExit = value == null ? DefaultReturnLicenseOnExit : (Boolean)value;
            }
        }

        //Return license on closing SDK Application
        public void ShutdownLicensing()
        {
            // The pipe is closed even when the seat is kept, so this process stops counting as a
            // running instance.
            if (HasValidLicense)
            {
                if (base.IsLicenseValid() && returnLicenseOnExit)
                {
                    ReleaseLicense();
                }
                ClosePipe();
            }
        }

        /// <summary>
        /// Closes this process's own pipe before counting, so a count of zero means no other
        /// process holds the same key. Only then is the seat released on the server. Stored keys
        /// are deleted and the license marked invalid either way, and everything is skipped when
        /// the server is unreachable or no keys are stored.
        /// </summary>
        private void ReleaseLicense()
        {
            QlmLicenseLib.QlmLicense ql = LicenseManager.GetQlmLicense();
            try
            {
                System.String str;
                if (ql.PingEx(ql.DefaultWebServiceUrl, out str, out var serverTime))
                {
                    String seatID = ql.GetComputerID(LicenseBinding);
                    string str2 = null;
                    string str3 = null;
                    if (ql.ReadKeys(ref str2, ref str3))
                    {
                        ClosePipe();
                        if (CountRunningInstances() == 0)
                        {
                            ql.ReleaseLicense(ql.DefaultWebServiceUrl, str2, seatID, str3, false, out str);
                        }
                        string str4;
                        ql.DeleteKeysEx(false, true, false, false, out str4);
                        this.HasValidLicense = false;
                    }
                }
            }
            catch (QlmLicenseLib.QlmExceptionDebugger)
            {
            }

        }

        /// <summary>
        /// Temporarily stores the given keys so that ReleaseLicense acts on them, then restores the
        /// original keys in finally, even if the release throws. Nothing happens unless keys are
        /// currently stored.
        /// </summary>
        private void ReleaseOtherLicense(string ActivationKey, string ComputerName)
        {
            System.String key = null;
            System.String str2 = null;
            QlmLicenseLib.QlmLicense ql = LicenseManager.GetQlmLicense();
            if (ql.ReadKeys(ref key, ref str2))
            {
                try
                {
                    ql.StoreKeys(ActivationKey, ComputerName);
                    ReleaseLicense();
                    ClosePipe();
                }
                finally
                {
                    ql.StoreKeys(key, str2);
                }
            }
        }

        /// <summary>
        /// Fails when the base cannot activate the key. Offline, the key is accepted as is. Online,
        /// it needs license info and a status with either the StatusValid or StatusCommuter flag;
        /// then product 2 always qualifies, and any other product only with zero floating seats.
        /// </summary>
        public bool IsThisOneOfYours(String PackageFile)
        {
            if (!this.ActivateProductKey(PackageFile))
                return false;

            string strMessage;
            if (LicenseManager.GetQlmLicense().PingEx(String.Empty, out strMessage, out var dateTime))
            {
                var informationFromActivation = LicenseManager.GetQlmLicense().GetLicenseInfo(LicenseManager.GetQlmLicense().DefaultWebServiceUrl, PackageFile, false, out var serial, out strMessage);
                if (informationFromActivation == null)
                {
                    return false;
                }
                var status = LicenseManager.GetQlmLicense().GetStatus();
                if (!status.HasFlag(StatusValid) && !status.HasFlag(StatusCommuter))
                {
                    return false;
                }
                if (LicenseManager.GetQlmLicense().ProductID == 2)
                {
                    return true;
                }
                return informationFromActivation.FloatingSeats == 0;
            }
            return true;
        }

        /// <summary>
        /// Retries MoveNext up to 10 times when it throws ArgumentException. After ten failures it
        /// reports the end of the sequence instead of throwing, so a listing may be cut short.
        /// </summary>
        internal static bool MoveNextWithRetry(IEnumerator<string> enumerator)
        {
            for (int attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    return enumerator.MoveNext();
                }
                catch (ArgumentException)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Shared between ManageLicensing and the handler's callback, so that each key change
        /// compares against the key stored most recently.
        /// </summary>
        private sealed class KeyState
        {
            public ActivationLicense owner;
            public string storedKey;
            public string storedLicenseId;

            /// <summary>
            /// A change to the same key does nothing. A different key releases the previously
            /// stored one and then re-reads the stored pair, so a second change compares against
            /// the new key.
            /// </summary>
            internal void OnLicenseChanged(string activationKey)
            {
                if (storedKey != null && !owner.ValidateKeys(activationKey, storedKey))
                {
                    owner.ReleaseOtherLicense(storedKey, storedLicenseId);
                    owner.ReadStoredKeys(out storedKey, out storedLicenseId);
                }
            }
        }

        /// <summary>
        /// Implemented by the UI side; Handle receives the license, the settings path and a
        /// callback to invoke with each newly entered activation key.
        /// </summary>
        public interface ILicenseHandler
        {
            bool Handle(ActivationLicense TestLicense, string SettingsPath, out bool IsCancelled, Action<String> Info);
        }
    }

    /// <summary>
    /// Builds the library license object from a settings file and refuses construction when the
    /// file fails validation.
    /// </summary>
    internal class SettingsLicenseManager : Licensing.B
    {

        public SettingsLicenseManager(string innerPath)
        {
            this.cr = new QlmLicenseLib.QlmLicense();
            this.cr.LoadSettings(innerPath);
            string reasonInvalid;
            if (this.cr.ValidateSettingsFile(innerPath, out reasonInvalid) == false)
            {
                // Construction fails here, with the library's reason as the message, so no manager
                // exists with an invalid settings file.
                throw new Exception(reasonInvalid);
            }
        }

        public override bool ValidateLicenseAtStartup(string computerName, QlmLicenseLib.ELicenseBinding licenseBinding, ref bool activatedHere, ref string msgFromNetstart)
        {
            // Adds no behavior of its own; it only forwards to the base validation.
            return base.ValidateLicenseAtStartup(computerName, licenseBinding, ref activatedHere, ref msgFromNetstart);
        }
    }
}
