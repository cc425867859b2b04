// Stand-in for the licence library QlmLicenseLib (a licence server that can't be had): the floating licence
// managers (file and database forms). They remember the licence location given to them, but no licence
// database can be opened, so no seat is ever activated and every activation is refused.
namespace QlmLicenseLib
{
    using System;

    public enum QlmActivationStatus
    {
        Unknown = 0,
        NoCookie = 1,
        ConnectionError = 2,
        LocationError = 3,
        NoLicenseAvailable = 4,
        CorruptedData = 5,
        NotAuthenticated = 6,
        InvalidData = 7,
        ServerError = 8,
        Activated = 9,
        ActivatedLocal = 10
    }

    /// <summary>Where a floating licence database is kept.</summary>
    public enum FloatingDbFormat
    {
        None = 0,
        XmlFile = 1,
        AccessFile = 6
    }

    public class QlmFloatingLicenseViolationEventArgs : EventArgs
    {
        public QlmFloatingLicenseViolationEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public interface IQlmFloatingLicenseMgr
    {
        event EventHandler<QlmFloatingLicenseViolationEventArgs> OnFloatingLicenseViolation;

        QlmLicense QlmLicenseObject { get; }
        bool EnableAutomaticRegistration { get; set; }

        bool ReadFloatingLicenseLocation(ref string location);
        bool StoreFloatingLicenseLocation(string location, out bool storedForUser, out bool storedForMachine, out string message);
        bool ValidateLicenseLocation(string location, bool checkAccess, out QlmActivationStatus status, out string message);
        bool InitializeDb(string location, string password, bool create, out bool databaseReady, out string message);
        QlmActivationStatus ActivateFloatingLicense(string computerName, out string message);
        QlmActivationStatus IsFloatingLicenseActivated(string computerName, out string message);
        bool ValidateLicense(out int registeredSeats, out int seatsInUse, out string message);
        bool ReleaseFloatingLicense(string computerName, out string message);
        bool IsOffline(out bool offline, out string message);
        bool SetOfflineMode(bool goOffline, out string message);
        bool SetOfflineModeEx(bool goOffline, int hours, out string message);
        bool GetUserData1(out string userData, out string message);
        bool SetUserData1(string userData, out string message);
    }

    public class QlmFloatingLicenseMgr : IQlmFloatingLicenseMgr
    {
        private const string NoDatabaseMessage = "The floating licence database cannot be opened; no seat can be activated.";

        private string location;
        private string userData1;

        public QlmFloatingLicenseMgr(string computerName, QlmLicense license)
        {
            ComputerName = computerName;
            QlmLicenseObject = license ?? throw new ArgumentNullException(nameof(license));
        }

        /// <summary>
        /// This stub never raises this event, unlike QLM, which raises it when it detects a
        /// floating licence violation.
        /// </summary>
        public event EventHandler<QlmFloatingLicenseViolationEventArgs> OnFloatingLicenseViolation;

        public string ComputerName { get; }

        public QlmLicense QlmLicenseObject { get; }

        public bool EnableAutomaticRegistration { get; set; }

        /// <summary>The database form this manager reads.</summary>
        protected virtual FloatingDbFormat Format => FloatingDbFormat.XmlFile;

        public bool ReadFloatingLicenseLocation(ref string location)
        {
            location = this.location ?? string.Empty;
            return !string.IsNullOrEmpty(this.location);
        }

        public bool StoreFloatingLicenseLocation(string location, out bool storedForUser, out bool storedForMachine, out string message)
        {
            if (string.IsNullOrWhiteSpace(location))
            {
                storedForUser = storedForMachine = false;
                message = "No licence location was given.";
                return false;
            }
            this.location = location;
            storedForUser = true;
            // The location is kept only in this object, yet it is reported as stored for the user;
            // QLM writes it to persistent storage.
            storedForMachine = false;
            message = string.Empty;
            return true;
        }

        public bool ValidateLicenseLocation(string location, bool checkAccess, out QlmActivationStatus status, out string message)
        {
            if (string.IsNullOrWhiteSpace(location))
            {
                status = QlmActivationStatus.LocationError;
                message = "No licence location was given.";
                return false;
            }
            // Any non-empty location fails here, unlike QLM, which opens the licence database
            // there to check it.
            status = QlmActivationStatus.NotAuthenticated;
            message = NoDatabaseMessage;
            return false;
        }

        public bool InitializeDb(string location, string password, bool create, out bool databaseReady, out string message)
        {
            databaseReady = false;
            message = string.IsNullOrWhiteSpace(location) ? "No licence location was given." : NoDatabaseMessage + " (" + Format + ": " + location + ")";
            return false;
        }

        public QlmActivationStatus ActivateFloatingLicense(string computerName, out string message)
        {
            message = NoDatabaseMessage;
            return string.IsNullOrEmpty(location) ? QlmActivationStatus.LocationError : QlmActivationStatus.NoLicenseAvailable;
        }

        public QlmActivationStatus IsFloatingLicenseActivated(string computerName, out string message)
        {
            return ActivateFloatingLicense(computerName, out message);
        }

        public bool ValidateLicense(out int registeredSeats, out int seatsInUse, out string message)
        {
            registeredSeats = 0;
            seatsInUse = 0;
            message = NoDatabaseMessage;
            return false;
        }

        public bool ReleaseFloatingLicense(string computerName, out string message)
        {
            // No seat was ever taken, so there is nothing to give back.
            message = "No floating seat is held by " + computerName + ".";
            return false;
        }

        public bool IsOffline(out bool offline, out string message)
        {
            offline = false;
            message = "No floating seat is checked out for offline use.";
            return false;
        }

        public bool SetOfflineMode(bool goOffline, out string message)
        {
            return SetOfflineModeEx(goOffline, 0, out message);
        }

        public bool SetOfflineModeEx(bool goOffline, int hours, out string message)
        {
            message = goOffline ? "A seat can only be taken offline once it is activated." : "No floating seat is checked out for offline use.";
            return false;
        }

        public bool GetUserData1(out string userData, out string message)
        {
            userData = userData1;
            message = string.Empty;
            return userData1 != null;
        }

        public bool SetUserData1(string userData, out string message)
        {
            userData1 = userData;
            message = string.Empty;
            return true;
        }
    }

    public class QlmFloatingLicenseMgrDb : QlmFloatingLicenseMgr
    {
        public QlmFloatingLicenseMgrDb(string computerName, QlmLicense license)
            : base(computerName, license)
        {
        }

        protected override FloatingDbFormat Format => FloatingDbFormat.AccessFile;
    }
}
