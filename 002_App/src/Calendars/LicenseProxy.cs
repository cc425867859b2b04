/*
 * Wraps an ILicenseManager supplied through SetLicense and forwards each member to it only when
 * called on the thread that constructed the proxy, storing what it reads in private fields.
 * RefreshCache, run on that thread, reads every property plus the counts and feature flags for two
 * fixed sets of type characters, so calls from other threads can be answered from those fields. On
 * other threads, reads return the last stored value, actions and event subscriptions do nothing,
 * and the bool-returning methods give false. Owner-thread calls dereference GetLicense() without a
 * check, so SetLicense must run first or they throw NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Expressions2;

namespace Calendars
{
    // Class responsible for interfacing with the license manager only on the thread that created it.
    // Calls made from other threads are answered from the values cached on that thread.

    internal class LicenseProxy : ILicenseManager, ILicenseSettings
    {
        /// <summary>
        /// Managed thread id captured once in the constructor; IsOwnerThread compares the calling
        /// thread against it on every member call.
        /// </summary>
        private readonly int ownerThreadId;
        private ILicenseManager license;
        /// <summary>
        /// Cached copies of the manager's values, written by owner-thread reads and by
        /// RefreshCache; until either runs they keep their defaults (null, false,
        /// DateTime.MinValue).
        /// </summary>
        private string userName;
        private string organization;
        private string serialNumber;
        private bool hasLicense;
        private bool isRoamedLicense;
        private string failureSummary;
        private DateTime startDate;
        private DateTime killDate;
        private DateTime endMaintenanceDate;
        private string[] installedLicenseSummaries;
        private bool? returnLicenseOnExit;
        /// <summary>
        /// Keyed by type character; holds the countTypes after RefreshCache, plus any other type
        /// asked for through GetCount on the owner thread.
        /// </summary>
        private readonly Dictionary<char, int> counts = new Dictionary<char, int>();
        private readonly Dictionary<char, bool> features = new Dictionary<char, bool>();

        public LicenseProxy()
        {
            ownerThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        private bool IsOwnerThread()
        {
            return Thread.CurrentThread.ManagedThreadId == ownerThreadId;
        }

        public ILicenseManager GetLicense()
        {
            return license;
        }

        public void SetLicense(ILicenseManager licenseManager)
        {
            license = licenseManager;
        }


        internal void RefreshCache()
        {
            // Off-thread calls leave the cache as it was, so a refresh only takes effect when made
            // on the owner thread.
            if (!IsOwnerThread())
                return;

            userName = GetLicense().UserName;
            organization = GetLicense().Organization;
            serialNumber = GetLicense().SerialNumber;
            hasLicense = GetLicense().HasLicense;
            isRoamedLicense = GetLicense().IsRoamedLicense;
            failureSummary = GetLicense().FailureSummary;
            startDate = GetLicense().StartDate;
            killDate = GetLicense().KillDate;
            endMaintenanceDate = GetLicense().EndMaintenanceDate;
            // Stored as an array snapshot rather than the manager's own sequence; a null sequence
            // stays null through the ?. operator.
            installedLicenseSummaries = GetLicense().InstalledLicenseSummaries?.ToArray();
            returnLicenseOnExit = GetLicense().ReturnLicenseOnExit;
            // Clearing first also drops entries that earlier owner-thread GetCount or HasFeature
            // calls added for types outside the fixed arrays.
            counts.Clear();
            features.Clear();
            foreach (char type in countTypes)
                counts[type] = GetLicense().GetCount(type);
            foreach (char type in featureTypes)
                features[type] = GetLicense().HasFeature(type);
        }


        public string UserName
        {
            get
            {
                // The assignment inside the conditional updates the cached field on every
                // owner-thread read, so other threads see whichever value was read last.
                return IsOwnerThread() ? userName = GetLicense().UserName : userName;
            }
        }

        public string Organization
        {
            get
            {
                return IsOwnerThread() ? organization = GetLicense().Organization : organization;
            }
        }

        public string SerialNumber
        {
            get
            {
                return IsOwnerThread() ? serialNumber = GetLicense().SerialNumber : serialNumber;
            }
        }

        public bool HasLicense
        {
            get
            {
                return IsOwnerThread() ? hasLicense = GetLicense().HasLicense : hasLicense;
            }
        }

        public bool IsRoamedLicense
        {
            get
            {
                return IsOwnerThread() ? isRoamedLicense = GetLicense().IsRoamedLicense : isRoamedLicense;
            }
        }

        public string FailureSummary
        {
            get
            {
                return IsOwnerThread() ? failureSummary = GetLicense().FailureSummary : failureSummary;
            }
        }

        public DateTime StartDate
        {
            get
            {
                return IsOwnerThread() ? startDate = GetLicense().StartDate : startDate;
            }
        }

        public DateTime KillDate
        {
            get
            {
                return IsOwnerThread() ? killDate = GetLicense().KillDate : killDate;
            }
        }

        public DateTime EndMaintenanceDate
        {
            get
            {
                return IsOwnerThread() ? endMaintenanceDate = GetLicense().EndMaintenanceDate : endMaintenanceDate;
            }
        }

        public IEnumerable<string> InstalledLicenseSummaries
        {
            get
            {
                return IsOwnerThread() ? installedLicenseSummaries = GetLicense().InstalledLicenseSummaries?.ToArray() : installedLicenseSummaries;
            }
        }

        public event EventHandler<AuthenticationEventArgs> AuthenticationCompleted
        {
            add
            {
                // Off-thread subscriptions and removals are dropped, not deferred, so such a
                // handler is never attached.
                if (IsOwnerThread())
                    GetLicense().AuthenticationCompleted += value;
            }
            remove
            {
                if (IsOwnerThread())
                    GetLicense().AuthenticationCompleted -= value;
            }
        }

        public bool Authenticate(string productId, out int result, out string filePath)
        {
            // The outputs are set before the && because it short-circuits off-thread, leaving
            // result 0, filePath null and a false return.
            result = 0;
            filePath = null;

            return IsOwnerThread() && GetLicense().Authenticate(productId, out result, out filePath);
        }

        public void FeatureEnd(string feature)
        {
            if (IsOwnerThread())
                GetLicense().FeatureEnd(feature);
        }

        public void FeatureStart(string feature)
        {
            if (IsOwnerThread())
                GetLicense().FeatureStart(feature);
        }

        public int GetCount(char licenseType)
        {
            if (IsOwnerThread())
                return counts[licenseType] = GetLicense().GetCount(licenseType);
            // A type never read on the owner thread gives 0, e.g. a type outside countTypes asked
            // for before any owner-thread GetCount with it.
            return counts.TryGetValue(licenseType, out int count) ? count : 0;
        }


        public bool HasFeature(char feature)
        {
            if (IsOwnerThread())
                return features[feature] = GetLicense().HasFeature(feature);
            // Features not yet read on the owner thread report false.
            return features.TryGetValue(feature, out bool has) ? has : false;
        }

        public bool IsThisOneOfYours(string licenseFilePath)
        {
            return IsOwnerThread() && GetLicense().IsThisOneOfYours(licenseFilePath);
        }

        public bool ManageLicensing(bool includeRoamed, string lease = null)
        {
            return IsOwnerThread() && GetLicense().ManageLicensing(includeRoamed, lease);
        }

        public void Selected(bool select)
        {
            if (IsOwnerThread())
                GetLicense().Selected(select);
        }

        public bool? ReturnLicenseOnExit
        {
            get
            {
                return IsOwnerThread() ? returnLicenseOnExit = GetLicense().ReturnLicenseOnExit : returnLicenseOnExit;
            }
            set
            {
                // The setter does not touch returnLicenseOnExit, so other threads keep seeing the
                // old value until the next owner-thread read or RefreshCache.
                if (IsOwnerThread())
                    GetLicense().ReturnLicenseOnExit = value;
            }
        }

        public void ShutdownLicensing()
        {
            if (IsOwnerThread())
                GetLicense().ShutdownLicensing();
        }

        public void SetLicenseBaseDirectory(string folder)
        {
            if (IsOwnerThread())
                (GetLicense() as ILicenseSettings)?.SetLicenseBaseDirectory(folder);
        }

        public void SetThrowIOExceptions(bool throwExceptions)
        {
            if (IsOwnerThread())
                (GetLicense() as ILicenseSettings)?.SetThrowIOExceptions(throwExceptions);
        }

        /// <summary>
        /// Type characters RefreshCache reads into counts; 'Q' also appears in featureTypes but is
        /// stored separately in each dictionary.
        /// </summary>
        private static readonly char[] countTypes = new[] { 'U', 'S', 'E', '?', 'A', 'Q' };

        private static readonly char[] featureTypes = new[]
        {
            '!', '@', '=', '[', '#', '-', '$', '%', '&', '(',
            '~', '*', ';', 'R', '_', '^', '<', '>', 'Q', ']'
        };
    }
}
