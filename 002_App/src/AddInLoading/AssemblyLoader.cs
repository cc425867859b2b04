using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace AddInLoading
{
    /// <summary>
    /// Loads add-in assemblies for the add-in lists and checks their signatures. Both results are
    /// cached per file, so a DLL scanned by several lists is read and verified once.
    /// </summary>
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Public key (modulus and exponent) of the development test certificate.
        /// </summary>
        private const string TestCertificatePublicKey
          = "3082010A0282010100D731620E09242483E14C4B7C619578A0E94F0EA6E00BCF02DDC0FC47E90103FC21939C71A93E8FE1666C1FBDF510A16AF15B07C9F0BD3EE81AA1DC28EDC0B7F4C20FF8625A2265C508ADDFC229FBF686C425AED001F8C23E0C5EA00BB2C64BE9499CA124E7410EB93721A536069442757469083EF3C2BE762D7D4C5CA9B8E742D0D39CA71B493CC3813DE9B9BA87D45A84AC4D8763B06F3286A99DFAEDDF2430698123CA2554D4BB7534C9F4B0F58CFB388DAF311649F38F580F266B617302C38B6B11818EF4DAA7AD50A4EB8CDC796F77EFB8CC1E4769AFD691BBD0E616BD9D0BDF5B7C6555EE558B835FB5AC3D8B5F7D497DEAA0A162D27EB7EFE04550DE310203010001";

        private static readonly string[] VerifiedSerialNumbers = new[]
        {
            "00B7F2D1F4D5AD1EEA0A1906A2C0F1942B",
            "00BDC239C6F8E758A83BBE4D728E996F09",
            "008BFBB560A4FB6F4A70F054FD0F985D3F",
            "00DB757A99114F9821A4B082B131F7840B",
            "1DD0444AD7251DF928673C41AD28CB8E",
            "0DBFABDDA76B8EF44BC09AE7E0FB4BD9",
            "429D6BF2635AD7D0E7B614F2782BC734",
            "119A2F211F14114497C6F28BBD4E6C06",
            "00C97BF250218A9FD30807B4B7BD6F9606"
        };

        private static readonly Dictionary<string, Tuple<Assembly, Type[]>> loadedTypes = new Dictionary<string, Tuple<Assembly, Type[]>>();
        private static readonly object loadedTypesLock = new object();
        private static readonly Dictionary<string, bool> permissions = new Dictionary<string, bool>();
        private static readonly object permissionsLock = new object();

        /// <summary>
        /// The assembly and all its types, or null when it can't be loaded (the reason is logged).
        /// A failed load is cached too, so it is not retried.
        /// </summary>
        public static Tuple<Assembly, Type[]> LoadTypes(string fileName, Scheduling.ILogSink reporter)
        {
            lock (loadedTypesLock)
            {
                if (!loadedTypes.TryGetValue(fileName, out var result))
                {
                    result = LoadTypesCore(fileName, reporter);
                    loadedTypes[fileName] = result;
                }
                return result;
            }
        }

        private static Tuple<Assembly, Type[]> LoadTypesCore(string fileName, Scheduling.ILogSink reporter)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(fileName);
                return Tuple.Create(assembly, assembly.GetTypes());
            }
            catch (Exception ex)
            {
                reporter?.LogMessage(string.Format("Exception in loading types from '{0}', message: '{1}'", fileName, ex.Message));
                if (ex.Message != null && ex.Message.Contains("0x80131515"))
                    reporter?.LogMessage(string.Format("Loading '{0}' may have failed because the DLL was copied from another computer and has been blocked by Windows. To unblock it, copy the file to a user writable directory, right click on it and select Properties, on the General tab, click Unblock, then click OK, and then copy it back to your UserExtensions folder if necessary. See http://www.sevenforums.com/tutorials/124367-open-file-security-warning-unblock-file.html for more information.", fileName));
            }
            return null;
        }

        /// <summary>
        /// True when the file is signed with a Dorvetec certificate: the development test key, or a
        /// verified chain whose subject names Dorvetec and whose serial number is a known one.
        /// </summary>
        public static bool HasPermission(string fileName, Scheduling.ILogSink reporter)
        {
            lock (permissionsLock)
            {
                if (!permissions.TryGetValue(fileName, out bool allowed))
                {
                    allowed = IsSignedByDorvetec(fileName, reporter);
                    permissions[fileName] = allowed;
                }
                return allowed;
            }
        }

        private static bool IsSignedByDorvetec(string fileName, Scheduling.ILogSink reporter)
        {
            try
            {
                X509Certificate2 certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(fileName));
                if (certificate.GetPublicKeyString() == TestCertificatePublicKey)
                {
                    reporter?.LogMessage(string.Format("Loading '{0}' because it was signed with the Dorvetec Dev test certificate", fileName));
                    return true;
                }

                X509Chain chain = new X509Chain();
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid | X509VerificationFlags.IgnoreCtlNotTimeValid;
                bool chainVerified = chain.Build(certificate);

                // A chain whose only faults are validity periods is still accepted.
                bool onlyTimeFaults = chain.ChainStatus.Length != 0 && chain.ChainStatus.All(item => (item.Status & ~(X509ChainStatusFlags.NotTimeValid | X509ChainStatusFlags.CtlNotTimeValid)) == X509ChainStatusFlags.NoError);
                if (onlyTimeFaults)
                    reporter?.LogMessage("Certificate for '" + fileName + "' only has time not valid certs, but we are still allowing it.");
                if (!chainVerified && !onlyTimeFaults)
                {
                    if (reporter != null)
                    {
                        string statusInfo = string.Empty;
                        foreach (var status in chain.ChainStatus)
                            statusInfo += string.Format("\nCode: {0}, Message: {1}", status.Status, status.StatusInformation);
                        reporter.LogMessage(string.Format("Certificate for '{0}' failed the Verify() call.\n Chain status:\n{1}", fileName, statusInfo));
                    }
                    return false;
                }

                if (!certificate.Subject.Contains("Dorvetec"))
                {
                    reporter?.LogMessage(string.Format("Certificate subject '{0}' for '{1}' failed", certificate.Subject, fileName));
                    return false;
                }
                if (!VerifiedSerialNumbers.Contains(certificate.SerialNumber))
                {
                    reporter?.LogMessage(string.Format("Certificate serial number '{0}' for '{1}' failed", certificate.SerialNumber, fileName));
                    return false;
                }
                return true;
            }
            catch (CryptographicException ex)
            {
                reporter?.LogMessage(string.Format("Cryptographic exception in loading '{0}', message: '{1}'", fileName, ex.Message));
                return false;
            }
        }
    }
}
