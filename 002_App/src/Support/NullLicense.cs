/*
 * Implements ILicenseManager as a source holding no license. Every query reports nothing, counts
 * are zero, dates use the same empty bounds LicenseSource uses when nothing is current, and calls
 * do nothing.
 */
using System;
using System.Collections.Generic;
using Expressions2;

#nullable disable
namespace Support;

internal class NullLicense : ILicenseManager
{
  /// <summary>
  /// One shared instance is enough because the type holds no state.
  /// </summary>
  internal static NullLicense Instance = new NullLicense();

  public string UserName => null;

  public string Organization => null;

  public string SerialNumber => null;

  public bool HasLicense => false;

  public bool IsRoamedLicense => false;

  public string FailureSummary => null;

  /// <summary>
  /// Handlers are discarded because this source never authenticates, so subscribing and
  /// unsubscribing have no effect.
  /// </summary>
  public event EventHandler<AuthenticationEventArgs> AuthenticationCompleted
  {
    add
    {
    }
    remove
    {
    }
  }

  public bool Authenticate(string key, out int errorCode, out string errorMessage)
  {
    errorCode = 0;
    errorMessage = null;
    return false;
  }

  public void FeatureEnd(string feature)
  {
  }

  public void FeatureStart(string feature)
  {
  }

  public int GetCount(char feature) => 0;

  public bool HasFeature(char feature) => false;

  public bool ManageLicensing(bool interactive, string message) => false;

  public DateTime StartDate => DateTime.MaxValue;

  public DateTime KillDate => DateTime.MinValue;

  public DateTime EndMaintenanceDate => DateTime.MinValue;

  public IEnumerable<string> InstalledLicenseSummaries => null;

  public void Selected(bool selected)
  {
  }

  public bool IsThisOneOfYours(string key) => false;

  public bool? ReturnLicenseOnExit
  {
    // Null means no preference, matching LicenseSource when nothing is current.
    get => new bool?();
    set
    {
    }
  }

  public void ShutdownLicensing()
  {
  }
}
