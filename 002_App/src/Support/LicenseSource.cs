/*
 * Presents three licensing back ends as one ILicenseManager: a LicenseManager, an
 * ActivationLicense and a FileLicenseDriver. Every query goes to whichever of them is current. The
 * constructor builds all three, then picks the current one from the saved "Driver" setting, the
 * default driver, a Server.lic file, or a primary source that already holds a license.
 * Authenticate and SelectLicense switch the current source and write its code back to the settings
 * file. SetCurrent is the one place the current source changes, and it moves both the Selected
 * state and the AuthenticationCompleted relay from the old source to the new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using ComponentExtensions;
using Expressions2;
using Scheduling;

#nullable disable
namespace Support;

internal sealed class LicenseSource : ILicenseManager, ILicenseSettings, IDisposable
{
  /// <summary>
  /// Asked which source to use when no preference exists; it may be null, and then SelectLicense
  /// does nothing.
  /// </summary>
  private LicenseSource.ILicenseSelector selector;
  /// <summary>
  /// The last value passed to the current source's Selected, used to skip repeated calls; null
  /// means unknown, and SetCurrent resets it.
  /// </summary>
  private bool? lastSelected;
  /// <summary>
  /// The source every forwarding member delegates to; it is read and written only through
  /// GetCurrent and SetCurrent.
  /// </summary>
  private ILicenseManager current;
  /// <summary>
  /// Null when its constructor threw or after Dispose, which is why each direct use checks for
  /// null.
  /// </summary>
  private LicenseManager licenseManager;
  private ILicenseManager activationLicense;
  private ILicenseManager fileLicense;

  public LicenseSource(
    string productName,
    string productVersion,
    LicenseSource.ILicenseSelector licenseSelector,
    LicenseManager.ILicenseHost host,
    ActivationLicense.ILicenseHandler handler,
    FileLicenseDriver.ILicenseLocationHandler fileHost,
    string licenseFolder,
    bool throwOnError = false,
    Func<string> keyProvider = null,
    string defaultDriver = null)
  {
    this.selector = licenseSelector;
    // If building the primary source fails, the error is swallowed so the other two sources stay
    // usable; the field is just left null.
    try
    {
      this.licenseManager = new LicenseManager(productName, productVersion, host, this, licenseFolder, throwOnError);
    }
    catch
    {
      this.licenseManager = null;
    }
    this.activationLicense = new ActivationLicense(productName, handler, this);
    this.fileLicense = new FileLicenseDriver(fileHost, this);
    // A preferred source wins; otherwise the primary is used only if it already has a license, and
    // if not, nothing is current until ManageLicensing or Authenticate chooses.
    ILicenseManager preferred = this.GetPreferredLicense(defaultDriver);
    if (preferred != null)
      this.SetCurrent(preferred);
    else if (this.licenseManager != null && this.licenseManager.HasLicense)
      this.SetCurrent(this.licenseManager);
  }

  public void Synchronize(ISynchronizeInvoke invoker)
  {
    // Only the primary and file sources receive the invoker; the file source gets it through
    // OnInitialized, and only when it is a FileLicenseDriver.
    if (this.licenseManager != null)
      this.licenseManager.Synchronize(invoker);
    (this.fileLicense as FileLicenseDriver)?.OnInitialized(invoker);
  }

  /// <summary>
  /// The stored "Driver" value overrides defaultDriver. An unknown or empty value falls through to
  /// the presence of Dorvetec\Server.lic under CommonApplicationData, which selects the primary
  /// source only if it exists.
  /// </summary>
  private ILicenseManager GetPreferredLicense(string defaultDriver = null)
  {
    SettingsFile settings = new SettingsFile();
    string str = settings.GetValue("Driver") ?? defaultDriver;
    // Codes are compared ignoring case; R counts only when the primary exists, so R with no
    // primary falls through to the file check, which then also yields null.
    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(str, "R") && this.licenseManager != null)
      return this.licenseManager;
    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(str, "QN"))
      return this.activationLicense;
    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(str, "QF"))
      return this.fileLicense;
    string path1 = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
    return System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.Combine(path1, "Dorvetec"), "Server.lic")) && this.licenseManager != null ? this.licenseManager : null;
  }

  public void SetSelector(LicenseSource.ILicenseSelector licenseSelector) => this.selector = licenseSelector;

  private void SelectLicense(bool interactive, ref string message)
  {
    if (this.selector == null)
      return;
    string str;
    // The third argument tells the selector whether any source is current yet, and the selector
    // may rewrite message for the caller's next round.
    switch (this.selector.Select(this, interactive, this.current == null, ref message))
    {
      case LicenseSource.LicenseEntry.Primary:
        this.SetCurrent(this.licenseManager);
        str = "R";
        break;
      case LicenseSource.LicenseEntry.Network:
        this.SetCurrent(this.activationLicense);
        str = "QN";
        break;
      case LicenseSource.LicenseEntry.File:
        this.SetCurrent(this.fileLicense);
        str = "QF";
        break;
      // Any other answer, such as None, leaves both the current source and the saved setting
      // untouched.
      default:
        return;
    }
    // SetValue always runs first; the failure is reported through AuthenticationCompleted, with
    // both flags false, only when the save fails and a handler is subscribed.
    if (new SettingsFile().SetValue("Driver", str) || this.AuthenticationCompleted == null)
      return;
    this.AuthenticationCompleted(this, new AuthenticationEventArgs("Unable to save off preferred license settings to Dorvetec.Settings file", string.Empty, false, false));
  }

  public LicenseSource.LicenseEntry ClassifyLicense(string key)
  {
    // A null key throws here; sources are asked in the order network, file, primary, and the first
    // to claim the key wins, so a key claimed by two sources goes to the earlier one.
    key = key.Trim();
    return this.activationLicense?.IsThisOneOfYours(key) != true ? (this.fileLicense?.IsThisOneOfYours(key) != true ? (this.licenseManager?.IsThisOneOfYours(key) != true ? LicenseSource.LicenseEntry.None : LicenseSource.LicenseEntry.Primary) : LicenseSource.LicenseEntry.File) : LicenseSource.LicenseEntry.Network;
  }

  public bool ManageLicensing(bool interactive, string message)
  {
    // Counts the sources that exist; with all three present count is 3, and with a failed primary
    // it is 2.
    int num = this.licenseManager == null ? 0 : 1;
    int count = num + (this.activationLicense == null ? 0 : 1) + (this.fileLicense == null ? 0 : 1);
    bool retry = true;
    while (retry)
    {
      // When there is a choice and no saved or file-based preference, the selector is asked first;
      // if it leaves nothing current, the method returns false.
      if (count > 1 && this.GetPreferredLicense() == null)
      {
        this.SelectLicense(interactive, ref message);
        if (this.GetCurrent() == null)
          return false;
      }
      // The loop ends only when the current source's ManageLicensing returns false; a true result,
      // or having no current source, asks the selector again and repeats.
      if (this.GetCurrent() != null && !this.GetCurrent().ManageLicensing(interactive, message))
        retry = false;
      else
        this.SelectLicense(interactive, ref message);
    }
    return false;
  }

  public bool Authenticate(string key, out int errorCode, out string errorMessage)
  {
    errorCode = 0;
    errorMessage = null;
    string driver = null;
    // The source that claims the key becomes current before authenticating; a None result keeps
    // the current source and tries the key against it.
    switch (this.ClassifyLicense(key))
    {
      case LicenseSource.LicenseEntry.Primary:
        this.SetCurrent(this.licenseManager);
        driver = "R";
        break;
      case LicenseSource.LicenseEntry.Network:
        this.SetCurrent(this.activationLicense);
        driver = "QN";
        break;
      case LicenseSource.LicenseEntry.File:
        this.SetCurrent(this.fileLicense);
        driver = "QF";
        break;
    }
    // Having no current source counts as failure, and errorCode stays 0 and errorMessage stays
    // null.
    if (!(this.GetCurrent()?.Authenticate(key, out errorCode, out errorMessage) ?? false))
      return false;
    // The driver code is saved only after a successful authentication, so the next start prefers
    // the same source.
    new SettingsFile().SetValue("Driver", driver);
    return true;
  }

  public void Selected(bool selected)
  {
    if (this.GetCurrent() == null)
      return;
    bool? nullable = this.lastSelected;
    bool flag = selected;
    // Skips the call when selected matches the last value sent, so the same state reaches the
    // source only once.
    if (nullable.GetValueOrDefault() == flag & nullable.HasValue)
      return;
    this.GetCurrent().Selected(selected);
    this.lastSelected = new bool?(selected);
  }

  public void FeatureStart(string feature) => this.GetCurrent()?.FeatureStart(feature);

  public void FeatureEnd(string feature) => this.GetCurrent()?.FeatureEnd(feature);

  public bool? ReturnLicenseOnExit
  {
    get => this.GetCurrent()?.ReturnLicenseOnExit;
    set
    {
      if (this.GetCurrent() == null)
        return;
      this.GetCurrent().ReturnLicenseOnExit = value;
    }
  }

  public void ShutdownLicensing()
  {
    // Every existing source is shut down, not only the current one; clearing the current source
    // afterwards also deselects it and unhooks its event.
    if (this.licenseManager != null)
      this.licenseManager.ShutdownLicensing();
    if (this.activationLicense != null)
      this.activationLicense.ShutdownLicensing();
    if (this.fileLicense != null)
      this.fileLicense.ShutdownLicensing();
    this.SetCurrent(null);
  }

  public event EventHandler<AuthenticationEventArgs> AuthenticationCompleted;

  /// <summary>
  /// With no current source, the forwarding members return empty strings, false or zero, StartDate
  /// returns MaxValue, KillDate and EndMaintenanceDate return MinValue, and
  /// InstalledLicenseSummaries returns null.
  /// </summary>
  public string UserName
  {
    get => this.GetCurrent() == null ? string.Empty : this.GetCurrent().UserName;
  }

  public string Organization
  {
    get => this.GetCurrent() == null ? string.Empty : this.GetCurrent().Organization;
  }

  public string SerialNumber
  {
    get => this.GetCurrent() == null ? string.Empty : this.GetCurrent().SerialNumber;
  }

  public bool HasLicense => this.GetCurrent() != null && this.GetCurrent().HasLicense;

  public bool IsRoamedLicense => this.GetCurrent() != null && this.GetCurrent().IsRoamedLicense;

  public string FailureSummary
  {
    get => this.GetCurrent() == null ? string.Empty : this.GetCurrent().FailureSummary;
  }

  public bool HasFeature(char feature) => this.GetCurrent() != null && this.GetCurrent().HasFeature(feature);

  public int GetCount(char feature) => this.GetCurrent() == null ? 0 : this.GetCurrent().GetCount(feature);

  /// <summary>
  /// Synchronized locks the instance, so reading current never interleaves with a SetCurrent in
  /// progress.
  /// </summary>
  [MethodImpl(MethodImplOptions.Synchronized)]
  private ILicenseManager GetCurrent() => this.current;

  [MethodImpl(MethodImplOptions.Synchronized)]
  private void SetCurrent(ILicenseManager license)
  {
    // The old source is unhooked and deselected first, so only the current source's events are
    // relayed.
    if (this.current != null)
    {
      this.current.AuthenticationCompleted -= new EventHandler<AuthenticationEventArgs>(this.OnAuthenticationCompleted);
      this.current.Selected(false);
    }
    this.current = license;
    // Reset before the null check, so clearing leaves the selection state unknown; a new source is
    // recorded as selected only after Selected(true).
    this.lastSelected = new bool?();
    if (this.current == null)
      return;
    this.current.Selected(true);
    this.current.AuthenticationCompleted += new EventHandler<AuthenticationEventArgs>(this.OnAuthenticationCompleted);
    this.lastSelected = new bool?(true);
  }

  public DateTime StartDate => this.GetCurrent() == null ? DateTime.MaxValue : this.GetCurrent().StartDate;

  public DateTime KillDate => this.GetCurrent() == null ? DateTime.MinValue : this.GetCurrent().KillDate;

  public DateTime EndMaintenanceDate
  {
    get => this.GetCurrent() == null ? DateTime.MinValue : this.GetCurrent().EndMaintenanceDate;
  }

  public IEnumerable<string> InstalledLicenseSummaries
  {
    get => this.GetCurrent() == null ? null : this.GetCurrent().InstalledLicenseSummaries;
  }

  /// <summary>
  /// The combined source never claims keys itself; ClassifyLicense asks the individual sources
  /// instead.
  /// </summary>
  public bool IsThisOneOfYours(string key) => false;

  private void OnAuthenticationCompleted(object sender, AuthenticationEventArgs e)
  {
    if (this.AuthenticationCompleted == null)
      return;
    // Events are raised again with the original sender, so subscribers see which source reported.
    this.AuthenticationCompleted(sender, e);
  }

  /// <summary>
  /// Both settings calls reach only the current source, and only if it implements ILicenseSettings;
  /// switching sources later does not reapply them.
  /// </summary>
  public void SetLicenseBaseDirectory(string directory)
  {
    (this.GetCurrent() as ILicenseSettings)?.SetLicenseBaseDirectory(directory);
  }

  public void SetThrowIOExceptions(bool throwExceptions)
  {
    (this.GetCurrent() as ILicenseSettings)?.SetThrowIOExceptions(throwExceptions);
  }

  [Obfuscation(Exclude = true)]
  public void Dispose()
  {
    // Fields are cleared after disposal, so later null checks skip those sources.
    if (this.licenseManager != null)
    {
      this.licenseManager.Dispose();
      this.licenseManager = null;
    }
    if (this.fileLicense == null)
      return;
    (this.fileLicense as IDisposable).Dispose();
    this.fileLicense = null;
  }

  public enum LicenseEntry
  {
    Primary,
    Network,
    File,
    None,
  }

  /// <summary>
  /// Called by SelectLicense; an answer other than Primary, Network or File leaves the current
  /// choice unchanged.
  /// </summary>
  public interface ILicenseSelector
  {
    LicenseSource.LicenseEntry Select(LicenseSource source, bool interactive, bool noCurrentLicense, ref string message);
  }
}
