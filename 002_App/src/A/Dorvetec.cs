/*
 * Loads assemblies from files and decides whether each file's Authenticode signature is
 * acceptable, caching both answers per file name for the life of the process. Callers pass a path
 * to GetAssemblyAndTypesFromFile for the assembly and its types, and to IsSignedFile for the
 * signature verdict. Each public method takes its own lock and checks its dictionary, and only on
 * a miss does it run the inner worker, storing failed results too. UserDefinedStuffLoadedInfo
 * pairs a loaded item with that verdict, and InstallHelper hooks AppDomain resolution so a
 * requested assembly can be matched to one already loaded by simple name.
 */
namespace A
{
  using System;


  /// <summary>
  /// Attribute whose constructor accepts a string and discards it; it stores nothing.
  /// </summary>
  internal class AssemblyInfoAttribute
  : Attribute
  {
    public AssemblyInfoAttribute
    (                                                  string str
    )
    {
    }
  }
}



namespace Dorvetec
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;
  using System.Security.Cryptography;
  using System.Security.Cryptography.X509Certificates;
  using IDiagnosticsLog = Scheduling.ILogSink;

#nullable enable

  /// <summary>
  /// Immutable pairing of a loaded item with whether its file passed the signature check; both
  /// fields are set only in the constructor.
  /// </summary>
  public struct UserDefinedStuffLoadedInfo<T>
  {
    public readonly T Item;
    public readonly bool IsSigned;

    public UserDefinedStuffLoadedInfo
    (                                               T item,             bool isSigned
    )
    {
      Item = item;
      IsSigned = isSigned;
    }
  }


  public static class AssemblyLoadCache
  {
    /// <summary>
    /// Public key string compared for exact equality with the signing certificate's key; a match
    /// accepts the file before any chain is built.
    /// </summary>
    private const string CERT_MODULUSANDEXP
      = "3082010A0282010100D731620E09242483E14C4B7C619578A0E94F0EA6E00BCF02DDC0FC47E90103FC21939C71A93E8FE1666C1FBDF510A16AF15B07C9F0BD3EE81AA1DC28EDC0B7F4C20FF8625A2265C508ADDFC229FBF686C425AED001F8C23E0C5EA00BB2C64BE9499CA124E7410EB93721A536069442757469083EF3C2BE762D7D4C5CA9B8E742D0D39CA71B493CC3813DE9B9BA87D45A84AC4D8763B06F3286A99DFAEDDF2430698123CA2554D4BB7534C9F4B0F58CFB388DAF311649F38F580F266B617302C38B6B11818EF4DAA7AD50A4EB8CDC796F77EFB8CC1E4769AFD691BBD0E616BD9D0BDF5B7C6555EE558B835FB5AC3D8B5F7D497DEAA0A162D27EB7EFE04550DE310203010001";

    /// <summary>
    /// Keyed by the file name exactly as passed, so two spellings of the same path get separate
    /// entries. A null value records a failed load and is returned on later calls without a retry.
    /// </summary>
    private static readonly Dictionary<string, Tuple<Assembly, Type[]>?>
      assemblyAndTypesCache = new();
    private static readonly object assemblyAndTypesCacheLocker = new();

    /// <summary>
    /// Same per-name caching for signature verdicts; false results are kept too, so a file that
    /// fails once keeps failing until the process restarts.
    /// </summary>
    private static readonly Dictionary<string, bool> assemblyIsSignedCache
      = new();
    private static readonly object assemblyIsSignedCacheLocker = new();


    public static Tuple<Assembly, Type[]>? GetAssemblyAndTypesFromFile

    (                                              string fileName,
                                 IDiagnosticsLog log
    )
    {
      // Loading happens while the lock is held, so concurrent callers for any file wait; this
      // keeps a file from being loaded twice.
      lock ( assemblyAndTypesCacheLocker )
      {
        if ( !assemblyAndTypesCache.TryGetValue
        (                                  fileName,
             out Tuple<Assembly, Type[]>? value
        )           )
        {
          value = GetAssemblyAndTypesFromFileInner
          (       fileName,
                  log
          );
          assemblyAndTypesCache[fileName] = value;
        }
        return value;
      }
    }

    /// <summary>
    /// Returns the assembly with every type it defines, or null after logging if loading or type
    /// enumeration throws.
    /// </summary>
    private static Tuple<Assembly, Type[]>? GetAssemblyAndTypesFromFileInner
    (                                                          string fileName,
                                             IDiagnosticsLog log
    )
    {
      try
      {
        Assembly loadedAssembly
          = Assembly.LoadFrom(                                   fileName);
        // GetTypes runs inside the try, so a type that cannot load makes the whole file fail
        // rather than yielding a partial list.
        Tuple<Assembly, Type[]> result = Tuple.Create
        (                           loadedAssembly, loadedAssembly.GetTypes());
        return result;
      }
      catch ( Exception e )
      {
        // log may be null; the null-conditional call then skips logging.
        log?.LogMessage
        (       string.Format
                ( "Exception in loading types from '{0}', message: '{1}'",

                  fileName,
                  e.Message
                )
        );
        // When the message contains this code, a second message explains how to unblock a file
        // copied from another computer.
        if
        (
            e.Message != null
            && e.Message.Contains( "0x80131515")
        )
        {
          log?.LogMessage
          (       string.Format
                  (                             @"Loading '{0}' may have failed because the DLL was copied from another computer and has been blocked by Windows. To unblock it, copy the file to a user writable directory, right click on it and select Properties, on the General tab, click Unblock, then click OK, and then copy it back to your UserExtensions folder if necessary. See http://www.sevenforums.com/tutorials/124367-open-file-security-warning-unblock-file.html for more information.",
                    fileName
                  )
          );
        }
      }
      return null;
    }


    public static bool IsSignedFile
    (                   string fileName,
                 IDiagnosticsLog log
    )
    {
      lock ( assemblyIsSignedCacheLocker )
      {
        if ( !assemblyIsSignedCache.TryGetValue
        (                           fileName,
             out bool value
        )           )
        {
          value = IsSignedFileInner( fileName, log);
          assemblyIsSignedCache[fileName] = value;
        }
        return value;
      }
    }

    /// <summary>
    /// Accepts a file if its key matches the fixed key, or if its chain builds (or fails only on
    /// time validity), its subject contains the fixed name and its serial number is on the list.
    /// Only CryptographicException is caught, for example for an unsigned file, and it yields
    /// false.
    /// </summary>
    private static bool IsSignedFileInner
    (                            string fileName,
                 IDiagnosticsLog log
    )
    {
      try
      {
        X509Certificate2 certificate = new
        (                X509Certificate.CreateFromSignedFile
                         (                  fileName
                         )
        );

        string base64PublicKeyString = certificate.GetPublicKeyString();
        if
        (   base64PublicKeyString == CERT_MODULUSANDEXP
        )
        {
          log?.LogMessage
          (       string.Format
                  (                        "Loading '{0}' because it was signed with the Dorvetec Dev test certificate",
                    fileName
                  )
          );
          return true;
        }

        bool wasChainVerified = false;
        X509Chain chain = new X509Chain();
        // Revocation is not checked and expired certificates are ignored, so an old signature
        // still verifies; the one-minute timeout bounds any URL fetch during the build.
        chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan( 0, 1, 0);
        chain.ChainPolicy.VerificationFlags
                                                   = X509VerificationFlags.IgnoreNotTimeValid
                                                   | X509VerificationFlags.IgnoreCtlNotTimeValid;
        wasChainVerified = chain.Build( certificate);

        // True only if there is at least one status and every status, after its two time flags are
        // cleared, is NoError. Example: statuses {NotTimeValid} give true, {NotTimeValid,
        // UntrustedRoot} give false, and an empty array gives false.
        bool isNotAllTheTimeValid = chain.ChainStatus.Length != 0
                                    && chain.ChainStatus.All
        (                  item =>
                           ( item.Status
                             & ~( X509ChainStatusFlags.NotTimeValid
                                  | X509ChainStatusFlags.CtlNotTimeValid )
                           ) == X509ChainStatusFlags.NoError
        );
        if ( isNotAllTheTimeValid )
        {
          log?.LogMessage
          (       "Certificate for '" + fileName                                 + "' only has time not valid certs, but we are still allowing it."
          );
        }
        // Rejects only when the build failed and some status is more than a time problem.
        if
        (   !wasChainVerified
            &  !isNotAllTheTimeValid
        )
        {
          // Status details are gathered only when there is a log to write them to.
          if ( log != null )
          {
            string certificateStatusInfo = string.Empty;
            if ( chain.ChainStatus != null)
            {
              foreach ( var status in chain.ChainStatus)
              {
                certificateStatusInfo += string.Format
                (                        "\nCode: {0}, Message: {1}",
                  status.Status,
                  status.StatusInformation
                );
              }
            }
            log.LogMessage
            (     string.Format
                  (                     "Certificate for '{0}' failed the Verify() call.\n Chain status:\n{1}",
                    fileName,
                    certificateStatusInfo
                  )
            );
          }
          return false;
        }

        // The subject check is a case-sensitive substring match, so any subject that contains the
        // name passes.
        if ( !certificate.Subject.Contains( "Dorvetec") )
        {
          log?.LogMessage
          (       string.Format
                  (                             "Certificate subject '{0}' for '{1}' failed",
                    certificate.Subject,
                    fileName
                  )
          );
          return false;
        }
        if
        (   !IsValidCertificateSerialNumber
            ( certificate.SerialNumber)
        )
        {
          log?.LogMessage
          (       string.Format
                  (                           "Certificate serial number '{0}' for '{1}' failed",
                    certificate.SerialNumber,
                    fileName
                  )
          );
          return false;
        }

        return true;
      }
      catch ( CryptographicException e)
      {
        log?.LogMessage
        (       string.Format
                ( "Cryptographic exception in loading '{0}', message: '{1}'",

                  fileName, e.Message
                )
        );
        return false;
      }
    }

    /// <summary>
    /// Exact, case-sensitive match against a fixed list; the serial string must use the same letter
    /// case and leading zeros as the list entries.
    /// </summary>
    private static bool IsValidCertificateSerialNumber
    (                                        string str
    )
    {
      string[] verifiedSerialNumbers = new[]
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
      for ( int i = 0; i < verifiedSerialNumbers.Length; ++i)
      {
        if
        (   string.Equals
            (                  str,
              verifiedSerialNumbers[i]
        )   )
        {
          return true;
        }
      }
      return false;
    }
  }


  public class AppDomainAssemblyLoadHelper
  {

    /// <summary>
    /// Each call adds another handler, so call it once at startup, before any load that needs the
    /// fallback.
    /// </summary>
    public static void InstallHelper()
    {
      AppDomain currentDomain = AppDomain.CurrentDomain;
      currentDomain.AssemblyResolve += AppDomainAssemblyLoadHelper.AssemblyResolveEventHandler;
    }

    private static Assembly AssemblyResolveEventHandler
    (                                  object sender,
                      ResolveEventArgs args
    )
    {
      Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
      for ( int i = 0; i < assemblies.Length; i++)
      {
        string[] loadedNameParts = assemblies[i].FullName.Split( ',');
        string[] requestedNameParts = args.Name.Split( ',');
        if
        (   loadedNameParts.Length != 0
                    && requestedNameParts.Length != 0
                    && ( loadedNameParts[0] == requestedNameParts[0])
        )
        {
          return assemblies[i];
        }
      }
      // Null tells the runtime that no match was found, letting the load fail normally.
      return null!;
    }
  }


  #nullable restore
}
