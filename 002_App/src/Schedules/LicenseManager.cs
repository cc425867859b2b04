/*
 * Works out which licensed edition is in effect and answers feature gates, startup messages and
 * document-open checks from it. GetEdition detects the edition once and caches it in
 * _cachedEdition. It reads the current provider's feature characters if that provider holds a
 * valid licence, or falls back to a thirty-day first-use trial when no licence data exists. On
 * every read it then adjusts the result by the academic, student, government and evaluation flags.
 * Changing the provider, managing licensing or finishing authentication resets the cache, which
 * forces detection to run again. ValidateRequest combines edition rules, document codes and
 * machine binding to decide whether a saved document may open.
 */
using App.Experiments;
using Calendars;
using Constraints;
using Expressions2;
using Localization;
using PeriodicStatistics;
using Properties;
using Recording;
using Support;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
#nullable disable
namespace Schedules
{
  /// <summary>
  /// One instance is normally kept per ServiceContainer through Create. A directly constructed
  /// instance has its own cache, first-use memo and handlers.
  /// </summary>
  internal class LicenseManager
  {
    /// <summary>
    /// Passed to each new LicenseDocument that CloneRequest and TryParseKey build.
    /// </summary>
    private readonly ServiceContainer _services;
    /// <summary>
    /// Read only inside SetLicense: when true, the incoming provider is wrapped in a LicenseProxy
    /// before it is stored.
    /// </summary>
    private bool _isSelected;
    /// <summary>
    /// Either the provider given to SetLicense, its proxy, or the NullLicenseProvider from
    /// EnsureLicense. It stays null until one of these runs, and most queries then treat the
    /// licence as absent.
    /// </summary>
    private ILicenseManager _licensingProvider;
    /// <summary>
    /// Created on first use by GetProvider unless SetProvider injected one, so every time
    /// comparison in this class reads the same clock.
    /// </summary>
    private IClock _clock;
    /// <summary>
    /// Read only by GetEditionText, which appends its Passphrase to the Kind7 edition text.
    /// </summary>
    private ICredentials _licenseKey;
    private IMachineBinding _machineIdentity;
    /// <summary>
    /// Holds the persisted first-use date. While it is null, GetFirstUseDate returns
    /// DateTime.MinValue, so no trial window can be open.
    /// </summary>
    private IStoredDate _storage;
    /// <summary>
    /// Memo of the first-use date. Once set it is never cleared, so Storage is consulted at most
    /// once per instance after a value is found.
    /// </summary>
    private DateTime? _firstUseDate;
    /// <summary>
    /// These four flags never change _cachedEdition; GetEdition applies them to its return value on
    /// each call.
    /// </summary>
    private bool _academic;
    private bool _student;
    private bool _evaluation;
    private bool _government;
    /// <summary>
    /// When true, UsageMessage returns null for the None edition instead of the evaluation startup
    /// text.
    /// </summary>
    private bool _dismissed;
    /// <summary>
    /// Delegate chain re-raised by OnAuthenticationCompleted. It is changed only through the
    /// compare-and-swap loops at the end of the class.
    /// </summary>
    private EventHandler<AuthenticationEventArgs> _authenticationCompleted;
    /// <summary>
    /// Unknown doubles as "not yet detected". An edition that is detected as Unknown is therefore
    /// detected again on every GetEdition call, until a licence or trial makes it something else.
    /// </summary>
    private SourceKind _cachedEdition = SourceKind.Unknown;
    /// <summary>
    /// Nesting counter. While any scope returned by BeginSuppression is undisposed,
    /// CanDisplayBanner and CanUseFeature60 return true whatever the edition.
    /// </summary>
    private readonly NestingCounter _suppression = new NestingCounter(null);
    /// <summary>
    /// Passed to GetOrCreateSlot, so a new manager is built only when the slot is empty.
    /// </summary>
    private static readonly Func<ServiceContainer, LicenseManager> Factory = services => new LicenseManager(services);
    /// <summary>
    /// Edition reported by GetTrialSource while the first-use window is open. HasExpiringLicense
    /// and IsLicensedOrTrial compare against it.
    /// </summary>
    private static readonly SourceKind TrialSource = SourceKind.Kind18;
    /// <summary>
    /// Length of the first-use trial. GetTrialSource adds it to the stored UTC first-use date, and
    /// GetExpirationDate adds it to that date in local time.
    /// </summary>
    private static readonly TimeSpan TrialPeriod = TimeSpan.FromDays(30.0);
    /// <summary>
    /// The edition display texts are read from resources once, at type initialisation, and returned
    /// by GetEditionText.
    /// </summary>
    private static readonly string EvaluationEditionText = ResourceStrings.EvaluationEdition();
    private static readonly string ExpressEditionText = ResourceStrings.ExpressEdition();
    private static readonly string DesignEditionText = ResourceStrings.DesignEdition;
    private static readonly string TeamEditionText = ResourceStrings.TeamEdition();
    private static readonly string ProfessionalEditionText = ResourceStrings.ProfessionalEdition();
    private static readonly string ProfessionalRuntimeEditionText = ResourceStrings.ProfessionalRuntimeEdition();
    private static readonly string TrialEditionText = ResourceStrings.TrialEdition();
    private static readonly string StudentEditionText = ResourceStrings.StudentEdition();
    private static readonly string UniversityDesignEditionText = ResourceStrings.UniversityDesignEdition();
    private static readonly string PartnerEditionText = ResourceStrings.PartnerEdition();
    private static readonly string EnterpriseEditionText = ResourceStrings.EnterpriseEdition();
    private static readonly string Kind15EditionText = ResourceStrings.RPSEdition;
    private static readonly string Kind19EditionText = ResourceStrings.RPSRuntimeEdition;
    private static readonly string SchedulingEditionText = ResourceStrings.SchedulingEdition();
    private static readonly string UniversityEnterpriseEditionText = ResourceStrings.UniversityEnterpriseEdition();
    private static readonly string UnknownEditionText = ResourceStrings.UnknownEdition();
    /// <summary>
    /// Short forms returned by GetEditionShortText, in the same order as the long texts above.
    /// </summary>
    private static readonly string EvaluationEditionShortText = ResourceStrings.EvaluationEditionShort();
    private static readonly string ExpressEditionShortText = ResourceStrings.ExpressEditionShort();
    private static readonly string DesignEditionShortText = ResourceStrings.DesignEditionShort;
    private static readonly string TeamEditionShortText = ResourceStrings.TeamEditionShort();
    private static readonly string ProfessionalEditionShortText = ResourceStrings.ProfessionalEditionShort();
    private static readonly string ProfessionalRuntimeEditionShortText = ResourceStrings.ProfessionalRuntimeEditionShort();
    private static readonly string TrialEditionShortText = ResourceStrings.TrialStrShort();
    private static readonly string StudentEditionShortText = ResourceStrings.StudentEditionShort();
    private static readonly string UniversityDesignEditionShortText = ResourceStrings.UniversityDesignEditionShort();
    private static readonly string PartnerEditionShortText = ResourceStrings.PartnerEditionShort();
    private static readonly string EnterpriseEditionShortText = ResourceStrings.EnterpriseEditionShort();
    private static readonly string Kind15EditionShortText = ResourceStrings.RPSEditionShort;
    private static readonly string Kind19EditionShortText = ResourceStrings.RPSRuntimeEditionShort;
    private static readonly string SchedulingEditionShortText = ResourceStrings.SchedulingEditionShort();
    private static readonly string UniversityEnterpriseEditionShortText = ResourceStrings.UniversityEnterpriseEditionShort();
    private static readonly string UnknownEditionShortText = ResourceStrings.UnknownEditionShort();
    /// <summary>
    /// Returned by ExpirationMessage for the trial and Unknown editions.
    /// </summary>
    private static readonly string TrialGlobalLicenseText = ResourceStrings.TrialGlobalLicenseMessage();
    private static readonly string UnlicensedGlobalLicenseText = ResourceStrings.UnlicensedGlobalLicenseMessage();

    public ICredentials LicenseKey
    {
      get => this._licenseKey;
      set => this._licenseKey = value;
    }

    /// <summary>
    /// On Windows the constructor fills this with a WindowsMachineIdentity. While it is null,
    /// ValidateRequest rejects every document that needs a machine check.
    /// </summary>
    public IMachineBinding MachineIdentity
    {
      get => this._machineIdentity;
      set => this._machineIdentity = value;
    }

    public IStoredDate Storage
    {
      get => this._storage;
      set => this._storage = value;
    }

    /// <summary>
    /// Non-null for any route to Kind18, including a detected trial licence and the government-flag
    /// adjustment in GetEdition.
    /// </summary>
    public string TrialMessage
    {
      get => this.GetEdition() == SourceKind.Kind18 ? ResourceStrings.TrialTeaseSchedulerMessage() : (string) null;
    }

    public string ExpirationMessage
    {
      get
      {
        string message;
        // Only Unknown and the trial edition carry a message. Every other edition yields null, so
        // callers must allow for no text.
        switch (this.GetEdition())
        {
          case SourceKind.Unknown:
            message = LicenseManager.UnlicensedGlobalLicenseText;
            break;
          case SourceKind.Kind18:
            message = LicenseManager.TrialGlobalLicenseText;
            break;
          default:
            message = (string) null;
            break;
        }
        return message;
      }
    }

    /// <summary>
    /// Builds the startup message. Expiry wins over the edition: an expired licence always gets the
    /// expired text with the limits summary, even when the edition would have its own message.
    /// </summary>
    public string UsageMessage
    {
      get
      {
        if (this.IsExpired())
          return string.Format(ResourceStrings.LicenseExpiredStartupMessage(), (object) this.GetLimitsSummary());
        string usageMessage;
        switch (this.GetEdition())
        {
          case SourceKind.Unknown:
            usageMessage = ResourceStrings.UnlicensedStartupMessage();
            break;
          // For the None edition the message may be suppressed entirely by SetDismissed(true).
          // This check comes before the provider's failure summary is read.
          case SourceKind.None:
            if (this.IsDismissed())
              return (string) null;
            // When the provider reports a non-empty FailureSummary, that summary fills the first
            // format argument and the limits summary the second. Otherwise the limits summary
            // alone fills the shorter format. A null provider counts as having no summary.
            usageMessage = string.IsNullOrEmpty(this._licensingProvider?.FailureSummary) ? string.Format(ResourceStrings.EvaluationStartupMessage(), (object) this.GetLimitsSummary()) : string.Format(ResourceStrings.EvaluationStartupMessageWithSummary(), (object) this._licensingProvider.FailureSummary, (object) this.GetLimitsSummary());
            break;
          case SourceKind.Kind18:
            // GetDaysRemaining returns int.MaxValue when the expiration date is a MinValue or
            // MaxValue sentinel, and that case is shown as "unlimited". Otherwise the whole-day
            // count is printed with the current culture.
            usageMessage = string.Format(ResourceStrings.TrialStartupMessage(), this.GetDaysRemaining() == int.MaxValue ? (object) "unlimited" : (object) this.GetDaysRemaining().ToString());
            break;
          case SourceKind.Kind3:
            usageMessage = ResourceStrings.StudentUnlimitedStartupMessage();
            break;
          case SourceKind.Kind7:
            usageMessage = ResourceStrings.StudentLimitedStartupMessage();
            break;
          case SourceKind.Kind11:
          case SourceKind.Kind13:
            usageMessage = ResourceStrings.UniversityLimitedStartupMessage();
            break;
          case SourceKind.Kind4:
          case SourceKind.Kind12:
            usageMessage = ResourceStrings.UniversityUnlimitedStartupMessage();
            break;
          case SourceKind.Kind5:
            usageMessage = ResourceStrings.PartnerStartupMessage();
            break;
          // Editions without a startup message, including the commercial ones, return null here.
          default:
            usageMessage = (string) null;
            break;
        }
        return usageMessage;
      }
    }

    /// <summary>
    /// On non-Windows platforms MachineIdentity is left null until a caller assigns one.
    /// </summary>
    public LicenseManager(ServiceContainer services)
    {
      this._services = services;
      if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        return;
      this.MachineIdentity = (IMachineBinding) new WindowsMachineIdentity();
    }

    /// <summary>
    /// Returns the instance stored in Slot42 of the container, creating it through Factory only
    /// when the slot is empty.
    /// </summary>
    public static LicenseManager Create(ServiceContainer services) => services.GetOrCreateSlot<LicenseManager>(ServiceContainer.ServiceSlot.Slot42, LicenseManager.Factory);

    public bool IsSelected() => this._isSelected;

    public void SetSelected(bool value) => this._isSelected = value;

    /// <summary>
    /// Swaps the licence provider. The old provider is detached and deselected, the new one is
    /// optionally proxied, selected and subscribed, and then the cached edition is cleared. Passing
    /// null leaves no provider at all.
    /// </summary>
    public void SetLicense(ILicenseManager license)
    {
      // Unsubscribing first stops a replaced provider from resetting this manager's cache or
      // raising its handlers later.
      if (this._licensingProvider != null)
      {
        this._licensingProvider.AuthenticationCompleted -= new EventHandler<AuthenticationEventArgs>(this.OnAuthenticationCompleted);
        this._licensingProvider.Selected(false);
      }
      ILicenseManager provider = license;
      LicenseProxy proxy = (LicenseProxy) null;
      // Wrapping happens only when SetSelected(true) was called beforehand; changing the selection
      // later does not rewrap an existing provider.
      if (provider != null && this.IsSelected())
      {
        proxy = new LicenseProxy();
        proxy.SetLicense(provider);
        provider = (ILicenseManager) proxy;
      }
      this._licensingProvider = provider;
      if (this._licensingProvider != null)
      {
        this._licensingProvider.Selected(true);
        this._licensingProvider.AuthenticationCompleted += new EventHandler<AuthenticationEventArgs>(this.OnAuthenticationCompleted);
      }
      // Clearing the cache after the swap means the next GetEdition reads the new provider.
      this._cachedEdition = SourceKind.Unknown;
      // The proxy's cache is refreshed only after it has been stored and subscribed, so any
      // authentication event raised by the refresh reaches OnAuthenticationCompleted.
      proxy?.RefreshCache();
    }

    /// <summary>
    /// Guarantees a provider by creating a NullLicenseProvider when none is set. That provider is
    /// not subscribed to AuthenticationCompleted and is not marked selected, unlike one given to
    /// SetLicense.
    /// </summary>
    public ILicenseManager EnsureLicense()
    {
      if (this._licensingProvider == null)
      {
        this._licensingProvider = (ILicenseManager) new NullLicenseProvider();
        this._cachedEdition = SourceKind.Unknown;
      }
      return this._licensingProvider;
    }

    /// <summary>
    /// Lets callers inject a clock. Passing null makes GetProvider create a UtcClock again on its
    /// next call.
    /// </summary>
    public void SetProvider(IClock clock) => this._clock = clock;

    public IClock GetProvider()
    {
      if (this._clock == null)
        this._clock = (IClock) new UtcClock();
      return this._clock;
    }

    /// <summary>
    /// Forwarded only when the current provider implements ILicenseSettings; otherwise the call
    /// does nothing. When the provider is a LicenseProxy, the proxy's own type decides this.
    /// </summary>
    public void SetLicenseBaseDirectory2(string directory)
    {
      if (!(this._licensingProvider is ILicenseSettings settings))
        return;
      settings.SetLicenseBaseDirectory(directory);
    }

    /// <summary>
    /// Same forwarding rule as SetLicenseBaseDirectory2: nothing happens for a provider without
    /// ILicenseSettings.
    /// </summary>
    public void SetThrowIOExceptions2(bool value)
    {
      if (!(this._licensingProvider is ILicenseSettings settings))
        return;
      settings.SetThrowIOExceptions(value);
    }

    /// <summary>
    /// Maps feature characters to an edition. The checks run in a fixed order and the first match
    /// wins. For example, a licence carrying both ']' and '#' yields Kind18, because ']' is tested
    /// earlier. 'V' yields None, and a licence with none of the characters stays Unknown.
    /// </summary>
    private static SourceKind DetectSource(ILicenseManager license)
    {
      SourceKind kind = SourceKind.Unknown;
      if (license.HasFeature(';'))
        kind = SourceKind.Kind15;
      else if (license.HasFeature('R'))
        kind = SourceKind.Kind19;
      else if (license.HasFeature('*'))
        kind = SourceKind.Kind9;
      else if (license.HasFeature('='))
        kind = SourceKind.Kind14;
      else if (license.HasFeature('['))
        kind = SourceKind.Kind17;
      else if (license.HasFeature(']'))
        kind = SourceKind.Kind18;
      else if (license.HasFeature('@'))
        kind = SourceKind.Kind2;
      else if (license.HasFeature('!'))
        kind = SourceKind.Kind1;
      else if (license.HasFeature('~'))
        kind = SourceKind.Kind8;
      else if (license.HasFeature('^'))
        kind = SourceKind.Kind10;
      else if (license.HasFeature('('))
        kind = SourceKind.Kind7;
      else if (license.HasFeature('#'))
        kind = SourceKind.Kind3;
      else if (license.HasFeature('$'))
        kind = SourceKind.Kind4;
      else if (license.HasFeature('-'))
        kind = SourceKind.Kind13;
      else if (license.HasFeature('>'))
        kind = SourceKind.Kind12;
      else if (license.HasFeature('<'))
        kind = SourceKind.Kind11;
      else if (license.HasFeature('%'))
        kind = SourceKind.Kind5;
      else if (license.HasFeature('&'))
        kind = SourceKind.Kind6;
      else if (license.HasFeature('_'))
        kind = SourceKind.Kind16;
      else if (license.HasFeature('V'))
        kind = SourceKind.None;
      // Unknown here makes GetEdition fall back to the first-use trial.
      return kind;
    }

    /// <summary>
    /// The attribute lets nullable analysis treat _licensingProvider as non-null wherever this
    /// property returned true.
    /// </summary>
    [MemberNotNullWhen(true, new string[] {"_licensingProvider"})]
    private bool HasValidLicense => this._licensingProvider != null && this._licensingProvider.HasLicense && !this.IsExpired();

    /// <summary>
    /// True for a current, unexpired licence or an open first-use trial. Many feature gates call
    /// this before looking at the edition.
    /// </summary>
    private bool IsLicensedOrTrial() => this.HasValidLicense || this.GetTrialSource() == LicenseManager.TrialSource;

    /// <summary>
    /// Any licence data, even without HasLicense, blocks the first-use trial. A kill date or
    /// maintenance end date counts only when it is not the MinValue or MaxValue sentinel.
    /// </summary>
    private bool HasLicenseData()
    {
      if (this._licensingProvider == null)
        return false;
      if (this._licensingProvider.HasLicense)
        return true;
      if (this._licensingProvider.KillDate != DateTime.MinValue && this._licensingProvider.KillDate != DateTime.MaxValue)
        return true;
      return this._licensingProvider.EndMaintenanceDate != DateTime.MinValue && this._licensingProvider.EndMaintenanceDate != DateTime.MaxValue;
    }

    /// <summary>
    /// Returns the persisted first-use date, writing one on the first run. The result is memoised
    /// in _firstUseDate so later calls skip Storage.
    /// </summary>
    private DateTime GetFirstUseDate()
    {
      if (this.Storage == null)
        return DateTime.MinValue;
      if (!this._firstUseDate.HasValue)
      {
        DateTime firstUse;
        DateTime? stored = this.Storage.StoredDate;
        if (stored.HasValue)
        {
          firstUse = stored.GetValueOrDefault();
        }
        else
        {
          DateTime now = this.GetProvider().RightNowUTC;
          // Stores the current UTC day at midnight, so a first run at 14:35 records 00:00 of that
          // day and the window is measured in whole days.
          this.Storage.StoredDate = new DateTime?(new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc));
          // The date is read back from Storage rather than trusted as written, so the memo holds
          // whatever the storage actually kept.
          stored = this.Storage.StoredDate;
          // If the storage keeps nothing, MinValue is memoised. The trial window then counts as
          // long past and is never reopened for this instance.
          firstUse = stored.HasValue ? stored.GetValueOrDefault() : DateTime.MinValue;
        }
        this._firstUseDate = new DateTime?(firstUse);
      }
      return this._firstUseDate.Value;
    }

    /// <summary>
    /// Opens the trial only when no licence data exists and now falls within [first use, first use
    /// + 30 days], both ends inclusive. For a first use at day 0 midnight, the trial runs until day
    /// 30 midnight. A first-use date later than now fails the first test. A MinValue first use
    /// makes the end also far in the past, so both give Unknown.
    /// </summary>
    private SourceKind GetTrialSource()
    {
      if (!this.HasLicenseData())
      {
        DateTime trialEnd = this.GetFirstUseDate() + LicenseManager.TrialPeriod;
        if (this.GetFirstUseDate() <= this.GetProvider().RightNowUTC && trialEnd >= this.GetProvider().RightNowUTC)
          return LicenseManager.TrialSource;
      }
      return SourceKind.Unknown;
    }

    /// <summary>
    /// Detection runs only while the cache holds Unknown, and an expired or missing licence skips
    /// straight to the trial check. The flag adjustments below run on every call and never write
    /// the cache, so changing a flag takes effect on the next call.
    /// </summary>
    public SourceKind GetEdition()
    {
      if (this._cachedEdition == SourceKind.Unknown)
      {
        if (this.HasValidLicense)
        {
          SourceKind detected = LicenseManager.DetectSource(this._licensingProvider);
          if (detected != SourceKind.Unknown)
            this._cachedEdition = detected;
        }
        if (this._cachedEdition == SourceKind.Unknown)
          this._cachedEdition = this.GetTrialSource();
      }
      // The adjustments are tested in order and the first that applies returns. A manager with
      // both the student and government flags set and a cached Kind14 reports Kind17, because the
      // student test comes first.
      if (this.IsAcademic() && this._cachedEdition == SourceKind.Kind9)
        return SourceKind.Kind10;
      if (this.IsStudent() && (this._cachedEdition == SourceKind.Kind14 || this._cachedEdition == SourceKind.Kind15 || this._cachedEdition == SourceKind.Kind6))
        return SourceKind.Kind17;
      if (this.IsGovernment() && (this._cachedEdition == SourceKind.Kind14 || this._cachedEdition == SourceKind.Kind15 || this._cachedEdition == SourceKind.Kind6))
        return SourceKind.Kind18;
      return this.IsEvaluation() && (this._cachedEdition == SourceKind.Kind15 || this._cachedEdition == SourceKind.Kind6) ? SourceKind.Kind19 : this._cachedEdition;
    }

    public bool IsAcademic() => this._academic;

    public void SetAcademic(bool value) => this._academic = value;

    public bool IsStudent() => this._student;

    public void SetStudent(bool value) => this._student = value;

    public bool IsEvaluation() => this._evaluation;

    public void SetEvaluation(bool value) => this._evaluation = value;

    public bool IsGovernment() => this._government;

    public void SetGovernment(bool value) => this._government = value;

    /// <summary>
    /// Classifies the adjusted edition, so the flags affect the class too.
    /// </summary>
    public LicenseStatus GetLicenseClass() => this.ClassifySource(this.GetEdition());

    /// <summary>
    /// Student, university and None editions are Rejected, and most commercial, runtime and trial
    /// editions are Accepted. Unknown, Kind5 and Kind6 fall to the default and report
    /// LicenseStatus.Unknown, which IsCompatible treats as "no comparison".
    /// </summary>
    internal LicenseStatus ClassifySource(SourceKind kind)
    {
      switch (kind)
      {
        case SourceKind.None:
        case SourceKind.Kind3:
        case SourceKind.Kind4:
        case SourceKind.Kind7:
        case SourceKind.Kind11:
        case SourceKind.Kind12:
        case SourceKind.Kind13:
          return LicenseStatus.Rejected;
        case SourceKind.Kind1:
        case SourceKind.Kind2:
        case SourceKind.Kind8:
        case SourceKind.Kind9:
        case SourceKind.Kind10:
        case SourceKind.Kind14:
        case SourceKind.Kind15:
        case SourceKind.Kind16:
        case SourceKind.Kind17:
        case SourceKind.Kind18:
        case SourceKind.Kind19:
          return LicenseStatus.Accepted;
        default:
          return LicenseStatus.Unknown;
      }
    }

    /// <summary>
    /// Kind6 gets a fixed name instead of the provider's. Without a provider the result is an empty
    /// string rather than null.
    /// </summary>
    public string GetUserName()
    {
      if (this.GetEdition() == SourceKind.Kind6)
        return "Internal Employee";
      return this._licensingProvider != null ? this._licensingProvider.UserName : string.Empty;
    }

    public string GetOrganization() => this._licensingProvider != null ? this._licensingProvider.Organization : string.Empty;

    public string GetSerialNumber() => this._licensingProvider != null ? this._licensingProvider.SerialNumber : string.Empty;

    /// <summary>
    /// EnsureLicense supplies a NullLicenseProvider when none exists, so the call always reaches a
    /// provider. The cache is cleared afterwards because managing licensing can change what the
    /// provider reports.
    /// </summary>
    public void ManageLicensing(bool value, string argument = null)
    {
      if (this.EnsureLicense() != null)
        this.EnsureLicense().ManageLicensing(value, argument);
      this._cachedEdition = SourceKind.Unknown;
    }

    /// <summary>
    /// Returns false when there is no provider or it holds no licence. Otherwise the licence is
    /// expired once its kill date has passed or its start date still lies ahead. Both dates are
    /// converted to UTC before comparing them with the clock.
    /// </summary>
    public bool IsExpired()
    {
      bool expired = false;
      if (this._licensingProvider != null)
        expired = this._licensingProvider.HasLicense && (this._licensingProvider.KillDate.ToUniversalTime() < this.GetProvider().RightNowUTC || this._licensingProvider.StartDate.ToUniversalTime() > this.GetProvider().RightNowUTC);
      // Kind6 licences get an extra test. This uses DetectSource directly, so the edition flags
      // cannot bypass it.
      if (!expired && this._licensingProvider != null && this._licensingProvider.HasLicense && LicenseManager.DetectSource(this._licensingProvider) == SourceKind.Kind6)
      {
        try
        {
          // A missing start date is treated as twelve hours ago. With that start, a kill date 200
          // days ahead gives a span of about 200.5 days and passes, while one 400 days ahead
          // exceeds 365 days and expires.
          DateTime startDate = this._licensingProvider.StartDate;
          if (startDate == DateTime.MinValue)
            startDate = this.GetProvider().RightNowUTC - TimeSpan.FromHours(12.0);
          DateTime killDate = this._licensingProvider.KillDate;
          TimeSpan timeSpan = killDate.ToUniversalTime() - startDate.ToUniversalTime();
          if (killDate.ToUniversalTime() < startDate.ToUniversalTime() || timeSpan > TimeSpan.FromDays(365.0))
            expired = true;
        }
        catch
        {
          expired = true;
        }
      }
      return expired;
    }

    /// <summary>
    /// True for the trial and Unknown editions, and for a licence whose kill date is not the
    /// MaxValue sentinel. IsAllowed and ValidateRequest apply their expiry and clock checks only
    /// when this holds.
    /// </summary>
    private bool HasExpiringLicense()
    {
      return this.GetEdition() == LicenseManager.TrialSource || this.GetEdition() == SourceKind.Unknown || this._licensingProvider != null && this._licensingProvider.HasLicense && this._licensingProvider.KillDate != DateTime.MaxValue;
    }

    /// <summary>
    /// With a licence this is the provider's kill date as given. Without one it is the first-use
    /// date converted to local time plus the trial period, which becomes MinValue plus 30 days when
    /// Storage is null.
    /// </summary>
    public DateTime GetExpirationDate()
    {
      return this._licensingProvider != null && this._licensingProvider.HasLicense ? this._licensingProvider.KillDate : this.GetFirstUseDate().ToLocalTime() + LicenseManager.TrialPeriod;
    }

    /// <summary>
    /// MinValue stands for "no maintenance date" whenever there is no licence.
    /// </summary>
    public DateTime GetMaintenanceEndDate()
    {
      return this._licensingProvider != null && this._licensingProvider.HasLicense ? this._licensingProvider.EndMaintenanceDate : DateTime.MinValue;
    }

    /// <summary>
    /// Compares the maintenance end date with local DateTime.Now, not with the injected clock that
    /// the expiry checks use.
    /// </summary>
    public bool IsMaintenanceActive()
    {
      return this._licensingProvider != null && this._licensingProvider.HasLicense && this._licensingProvider.EndMaintenanceDate >= DateTime.Now;
    }

    /// <summary>
    /// Counts partial days upward and clamps past dates to zero. A date 2.1 days ahead gives 3, and
    /// one already passed gives 0. MinValue or MaxValue expiration dates give int.MaxValue, which
    /// callers show as unlimited.
    /// </summary>
    private int GetDaysRemaining()
    {
      return this.GetExpirationDate() != DateTime.MinValue && !(this.GetExpirationDate() == DateTime.MaxValue) ? (int) Math.Ceiling(Math.Max(0.0, (this.GetExpirationDate().ToUniversalTime() - this.GetProvider().RightNowUTC).TotalDays)) : int.MaxValue;
    }

    public bool IsInternal() => this.GetEdition() == SourceKind.Kind6;

    /// <summary>
    /// Outside a valid licence or trial only the None edition passes. Inside one, the listed
    /// editions, the student and university kinds, Kind5 and Kind6 pass.
    /// </summary>
    public bool CanUseFeatures()
    {
      if (!this.IsLicensedOrTrial())
        return this.GetEdition() == SourceKind.None;
      return this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || this.GetEdition() == SourceKind.Kind9 || this.GetEdition() == SourceKind.Kind14 || this.GetEdition() == SourceKind.Kind17 || this.GetEdition() == SourceKind.Kind18 || LicenseManager.IsStudentOrUniversity(this.GetEdition()) || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind6;
    }

    public bool CanPrint() => this.GetEdition() != SourceKind.Kind17 && !this.IsKind19Edition();

    /// <summary>
    /// Saving additionally requires CanUseBasic, so Unknown and Kind17 editions cannot save either.
    /// </summary>
    public bool CanSave() => !this.IsKind19Edition() && this.CanUseBasic();

    /// <summary>
    /// Static membership test that IsPaidLicense and IsRecognizedSource reuse. Kind19 appears here
    /// but is excluded separately by several gates below.
    /// </summary>
    public static bool IsPaidSource(SourceKind kind)
    {
      switch (kind)
      {
        case SourceKind.Kind3:
        case SourceKind.Kind4:
        case SourceKind.Kind5:
        case SourceKind.Kind6:
        case SourceKind.Kind7:
        case SourceKind.Kind9:
        case SourceKind.Kind11:
        case SourceKind.Kind12:
        case SourceKind.Kind13:
        case SourceKind.Kind15:
        case SourceKind.Kind19:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// None counts as paid even without a valid licence or trial. The other paid kinds count only
    /// inside one.
    /// </summary>
    public bool IsPaidLicense() => this.GetEdition() == SourceKind.None || this.IsLicensedOrTrial() && LicenseManager.IsPaidSource(this.GetEdition());

    /// <summary>
    /// True when the academic flag is set on a Kind15 or Kind6 edition. This excludes those
    /// editions from export, editing and several feature gates.
    /// </summary>
    private bool IsAcademicRestricted()
    {
      return this.IsAcademic() && (this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind6);
    }

    /// <summary>
    /// The '^' test asks the provider directly. It therefore still succeeds when DetectSource
    /// picked an earlier-priority character, provided a valid licence or trial holds.
    /// </summary>
    public bool HasExtendedFeatures()
    {
      return this.IsLicensedOrTrial() && ((this._licensingProvider?.HasFeature('^') ?? false) || this.GetEdition() == SourceKind.Kind10 || this.GetEdition() == SourceKind.Kind19 || this.IsAcademicRestricted() || LicenseManager.IsStudentOrUniversity(this.GetEdition()) || this.GetEdition() == SourceKind.Kind6);
    }

    /// <summary>
    /// The union of the paid and extended gates. IsCurrent, IsActiveOrTrial, CanRunModels,
    /// CanRunExperiments and several other members simply return this value.
    /// </summary>
    public bool IsActive() => this.IsPaidLicense() || this.HasExtendedFeatures();

    /// <summary>
    /// False for the trial edition and for Unknown; the four members with this same test behave
    /// identically.
    /// </summary>
    public bool IsNotLicensedOut() => this.GetEdition() != SourceKind.Kind18 && this.GetEdition() != SourceKind.Unknown;

    public bool IsCurrent() => this.IsActive();

    public bool HasEdition() => this.GetEdition() != SourceKind.Unknown && this.GetEdition() != SourceKind.Kind17;

    public bool IsInternalEdition() => this.GetEdition() == SourceKind.Kind6;

    public bool IsTrialEdition() => this.GetEdition() == SourceKind.Kind18;

    public bool IsRestricted()
    {
      if (!this.IsLicensedOrTrial())
        return false;
      SourceKind edition = this.GetEdition();
      return edition == SourceKind.Kind14 || edition == SourceKind.Kind18 || edition == SourceKind.Kind15 || LicenseManager.IsStudentOrUniversity(this.GetEdition()) || edition == SourceKind.Kind5 || edition == SourceKind.Kind6;
    }

    public bool IsSpecialEdition()
    {
      return LicenseManager.IsStudentOrUniversity(this.GetEdition()) || this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5;
    }

    private static bool IsStudentOrUniversity(SourceKind kind)
    {
      switch (kind)
      {
        case SourceKind.Kind3:
        case SourceKind.Kind4:
        case SourceKind.Kind7:
        case SourceKind.Kind11:
        case SourceKind.Kind12:
        case SourceKind.Kind13:
          return true;
        default:
          return false;
      }
    }

    public bool AllowsExport()
    {
      return this.GetEdition() != SourceKind.Kind8 && this.GetEdition() != SourceKind.Kind10 && this.GetEdition() != SourceKind.Kind17 && this.GetEdition() != SourceKind.Kind19 && this.GetEdition() != SourceKind.Unknown && !this.IsAcademicRestricted();
    }

    /// <summary>
    /// Runtime log expressions (extra columns computed into the run logs) are a data output feature
    /// and follow the same edition gate as data export.
    /// </summary>
    public bool AllowsRuntimeLogExpressions() => this.AllowsExport();

    /// <summary>
    /// The resource, constraint, transporter and task logs follow the material usage log's gate:
    /// export or an active licence.
    /// </summary>
    public bool AllowsUsageLogs() => this.AllowsExport() || this.IsActiveOrTrial();

    /// <summary>
    /// The periodic output, state and tally statistic logs need an active licence.
    /// </summary>
    public bool AllowsPeriodicStatisticLogs() => this.IsActiveOrTrial();

    /// <summary>
    /// Keeping table values between runs (and saving the kept table states with the model) needs an
    /// active licence.
    /// </summary>
    public bool IsKeepValuesAllowed() => this.IsActive();

    /// <summary>
    /// A key column value for rows added to output tables follows the output-table gate of the model
    /// limits.
    /// </summary>
    public bool AllowsKeyedOutputRows() => this.CanUseFeatures();

    /// <summary>
    /// Non-standard identifiers in renames are an editing feature; without a licence names must be
    /// standard.
    /// </summary>
    public bool AllowsNonStandardNames() => this.CanEditModel();

    /// <summary>
    /// Model helper add-ins load only under a licensed edition other than the evaluation, as add-in
    /// assemblies do.
    /// </summary>
    public bool AllowsModelAddIns() => this.HasEditionOrNotNone();

    /// <summary>
    /// Objects outside the standard library need a known edition other than Express.
    /// </summary>
    public bool AllowsCustomObjects() => this.GetEdition() != SourceKind.Kind8 && this.HasKnownEdition();

    /// <summary>
    /// Only the internal edition reads saved document information without checking its signature.
    /// </summary>
    public bool SkipsDocumentSignatureCheck() => this.IsInternalEdition();

    /// <summary>
    /// Profiling and debugging a run are model-building tools: any known edition except the runtime
    /// editions.
    /// </summary>
    public bool AllowsProfiling() => this.CanUseCore();

    /// <summary>
    /// Shares the CanUseCore gate with AllowsProfiling, so the two answers always agree.
    /// </summary>
    public bool AllowsDebugging() => this.CanUseCore();

    /// <summary>
    /// A licence check applies to a run while no edition is known; such a run does not start
    /// active.
    /// </summary>
    public bool HasLicenseCheck() => !this.HasKnownEdition();

    /// <summary>
    /// Distributing experiment runs to local network nodes is a feature of paid editions.
    /// </summary>
    public bool CanDistributeRuns() => this.IsPaidLicense();

    /// <summary>
    /// Running on the real-time clock is a feature of paid editions.
    /// </summary>
    public bool CanUseRealTimeClock() => this.IsPaidLicense();

    /// <summary>
    /// An uninstalled or unlicensed copy has no known edition, so it is not installed.
    /// </summary>
    public bool IsInstalled() => this.HasKnownEdition();

    /// <summary>
    /// The academic flag combined with None, Kind15 or Kind6 makes this true, as does Kind10
    /// itself.
    /// </summary>
    public bool IsPreview()
    {
      return this.GetEdition() == SourceKind.Kind10 || this.IsAcademicRestricted() || (this.GetEdition() == SourceKind.None && this.IsAcademic());
    }

    public bool IsFloatingSeat() => this.GetEdition() == SourceKind.Kind17;

    public bool IsDisabled() => this.IsKind19Edition();

    public bool IsFloatingOrDisabled() => this.IsFloatingSeat() || this.IsDisabled();

    /// <summary>
    /// CanEditCore and CanEditAny test the same conditions. CanEditBasic also excludes Kind17, and
    /// CanEditFull excludes Kind19 as well. Each of them denies Kind10, the academic-restricted
    /// editions, None with the academic flag, and Unknown.
    /// </summary>
    private bool CanEditCore()
    {
      return this.GetEdition() != SourceKind.Kind10 && !this.IsAcademicRestricted() && (this.GetEdition() != SourceKind.None || !this.IsAcademic()) && this.HasKnownEdition();
    }

    private bool CanEditFull()
    {
      return this.GetEdition() != SourceKind.Kind10 && this.GetEdition() != SourceKind.Kind17 && this.GetEdition() != SourceKind.Kind19 && !this.IsAcademicRestricted() && (this.GetEdition() != SourceKind.None || !this.IsAcademic()) && this.HasKnownEdition();
    }

    private bool CanEditBasic()
    {
      return this.GetEdition() != SourceKind.Kind10 && this.GetEdition() != SourceKind.Kind17 && !this.IsAcademicRestricted() && (this.GetEdition() != SourceKind.None || !this.IsAcademic()) && this.HasKnownEdition();
    }

    private bool CanEditAny()
    {
      return this.GetEdition() != SourceKind.Kind10 && !this.IsAcademicRestricted() && (this.GetEdition() != SourceKind.None || !this.IsAcademic()) && this.HasKnownEdition();
    }

    /// <summary>
    /// Unlike the edit gates, this ignores the academic flag and Kind10, and excludes only Kind17,
    /// Kind19 and Unknown.
    /// </summary>
    private bool CanUseCore()
    {
      return this.GetEdition() != SourceKind.Kind17 && this.GetEdition() != SourceKind.Kind19 && this.HasKnownEdition();
    }

    private bool CanUseBasic() => this.GetEdition() != SourceKind.Kind17 && this.HasKnownEdition();

    private bool IsKind19Edition() => this.GetEdition() == SourceKind.Kind19;

    /// <summary>
    /// Base check behind the edit and use gates. It calls GetEdition, so an undetected edition
    /// triggers detection here.
    /// </summary>
    private bool HasKnownEdition() => this.GetEdition() != SourceKind.Unknown;

    public bool HasAnyEdition() => this.HasKnownEdition();

    public bool HasAnyEditionCheck() => this.HasKnownEdition();

    public bool CanUseFeature1() => this.CanEditFull();

    public bool HasClientSeat() => this.CanEditFull();

    public bool CanUseFeature2() => this.CanEditCore();

    /// <summary>
    /// Widens CanEditCore to admit Kind19 as well.
    /// </summary>
    public bool HasExtendedSeat() => this.CanEditCore() || this.GetEdition() == SourceKind.Kind19;

    public bool CanUseFeature3() => this.CanEditFull();

    public bool CanUseFeature4() => this.CanEditFull();

    public bool CanUseFeature5() => this.CanUseCore();

    public bool CanUseFeature6() => this.CanUseCore();

    public bool CanUseFeature7() => this.CanUseCore();

    public bool CanUseFeature8() => this.CanUseCore();

    public bool CanUseFeature9() => this.CanUseCore();

    public bool IsNetworkSeat() => this.CanUseCore();

    public bool CanUseFeature10() => this.CanUseCore();

    public bool CanUseFeature11() => this.CanEditBasic();

    public bool CanUseFeature12() => this.CanEditCore();

    public bool CanUseFeature13() => this.CanEditFull();

    public bool CanUseFeature14() => this.CanEditFull();

    public bool CanUseFeature15() => this.CanEditFull();

    public bool CanUseFeature16() => this.CanEditFull();

    public bool CanUseFeature17() => this.CanEditCore();

    public bool CanUseFeature18() => this.CanEditAny();

    public bool CanUseFeature19() => this.CanEditFull();

    public bool CanUseFeature20() => this.CanEditCore();

    /// <summary>
    /// The Kind17 test is kept on top of CanEditCore, which does not exclude that edition by
    /// itself.
    /// </summary>
    public bool CanUseFeature21() => this.CanEditCore() && this.GetEdition() != SourceKind.Kind17;

    public bool CanUseFeature22() => this.CanEditBasic();

    public bool CanUseFeature23() => this.CanEditCore();

    public bool CanUseFeature24() => this.CanUseBasic() && !this.IsKind19Edition();

    public bool CanUseFeature25() => this.CanUseBasic();

    /// <summary>
    /// A paid edition other than Kind19 may edit. Otherwise Kind2, Kind14, Kind18, the student and
    /// university kinds and None may. For example, Kind17 is neither paid nor listed and gets
    /// false, and Kind19 falls through to the list and also gets false.
    /// </summary>
    public bool CanEditModel()
    {
      if (!this.IsPaidLicense() || this.GetEdition() == SourceKind.Kind19)
      {
        if (this.GetEdition() != SourceKind.Kind2 && this.GetEdition() != SourceKind.Kind14 && this.GetEdition() != SourceKind.Kind18 && !LicenseManager.IsStudentOrUniversity(this.GetEdition()))
          return this.GetEdition() == SourceKind.None;
      }
      return true;
    }

    /// <summary>
    /// Membership union of the paid kinds and the other named editions. It takes a kind argument
    /// and ignores the current edition and the flags.
    /// </summary>
    public static bool IsRecognizedSource(SourceKind kind)
    {
      return LicenseManager.IsPaidSource(kind) || kind == SourceKind.Kind2 || kind == SourceKind.Kind14 || kind == SourceKind.Kind17 || kind == SourceKind.Kind19 || kind == SourceKind.Kind18 || LicenseManager.IsStudentOrUniversity(kind) || kind == SourceKind.Kind10 || kind == SourceKind.Kind6;
    }

    public bool CanEditOrExtend() => this.CanEditModel() || this.HasExtendedFeatures();

    public bool IsInternalUser() => this.GetEdition() == SourceKind.Kind6;

    /// <summary>
    /// A paid edition other than Kind19 may run. Otherwise only Kind2 and the student and
    /// university kinds may, so Kind19 and Kind14 both get false.
    /// </summary>
    public bool CanRunSimulation()
    {
      if (!this.IsPaidLicense() || this.GetEdition() == SourceKind.Kind19)
      {
        if (this.GetEdition() != SourceKind.Kind2)
          return LicenseManager.IsStudentOrUniversity(this.GetEdition());
      }
      return true;
    }

    /// <summary>
    /// Limited to the professional, runtime and trial editions, and only inside a valid licence or
    /// open trial.
    /// </summary>
    public bool CanUseFeature26()
    {
      return this.IsLicensedOrTrial() && (this.GetEdition() == SourceKind.Kind14 || this.GetEdition() == SourceKind.Kind17 || this.GetEdition() == SourceKind.Kind19 || this.GetEdition() == SourceKind.Kind18);
    }

    public bool IsActiveOrTrial() => this.IsActive();

    public bool HasTrialFeatures() => this.GetEdition() != SourceKind.Kind18 && this.GetEdition() != SourceKind.Unknown;

    public bool CanUseFeature27() => this.IsLicensedOrTrial() && (this.GetEdition() != SourceKind.Kind2 && this.GetEdition() != SourceKind.Kind9 && this.GetEdition() != SourceKind.Unknown);

    public bool CanUseFeature28() => this.GetEdition() != SourceKind.Kind18 && this.GetEdition() != SourceKind.Unknown;

    public bool CanUseFeature29()
    {
      return this.IsLicensedOrTrial() && (this.GetEdition() == SourceKind.Kind14 || this.GetEdition() == SourceKind.Kind17 || this.GetEdition() == SourceKind.Kind18 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition()) || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind6);
    }

    public bool CanUseFeature30() => this.GetEdition() != SourceKind.Kind18 && this.GetEdition() != SourceKind.Unknown;

    public bool HasFullAccess() => this.IsNotRestricted() && this.CanUseCore();

    /// <summary>
    /// Outside a valid licence or trial this returns true whatever the edition. Inside one, only
    /// Kind2, Kind9 and Unknown are excluded.
    /// </summary>
    public bool IsNotRestricted() => !this.IsLicensedOrTrial() || this.GetEdition() != SourceKind.Kind2 && this.GetEdition() != SourceKind.Kind9 && this.GetEdition() != SourceKind.Unknown;

    /// <summary>
    /// None is capped at 500 and Kind14, Kind17 and Kind18 are unlimited. Any other edition is
    /// unlimited while IsActive holds and zero otherwise. GetTrialLimit uses the same table.
    /// </summary>
    public int GetTrialDays()
    {
      switch (this.GetEdition())
      {
        case SourceKind.None:
          return 500;
        case SourceKind.Kind14:
        case SourceKind.Kind17:
        case SourceKind.Kind18:
          return int.MaxValue;
        default:
          return this.IsActive() ? int.MaxValue : 0;
      }
    }

    /// <summary>
    /// Outside the trial edition this is always unlimited; inside it, the value is the table result
    /// for Kind18, which is int.MaxValue.
    /// </summary>
    public int GetRemainingTrial() => this.GetEdition() == SourceKind.Kind18 ? this.GetTrialDays() : int.MaxValue;

    public bool CanRunModels() => this.IsActive();

    public bool IsTrialWithModels() => this.GetEdition() == SourceKind.Kind18 && this.CanRunModels();

    public int GetTrialLimit()
    {
      switch (this.GetEdition())
      {
        case SourceKind.None:
          return 500;
        case SourceKind.Kind14:
        case SourceKind.Kind17:
        case SourceKind.Kind18:
          return int.MaxValue;
        default:
          return this.IsActive() ? int.MaxValue : 0;
      }
    }

    public int GetRemainingTrialLimit() => this.GetEdition() == SourceKind.Kind18 ? this.GetTrialLimit() : int.MaxValue;

    public bool CanRunExperiments() => this.IsActive();

    public bool IsTrialWithExperiments() => this.GetEdition() == SourceKind.Kind18 && this.CanRunExperiments();

    /// <summary>
    /// Pure edition membership, with no check for a valid licence or open trial.
    /// </summary>
    public bool CanUseFeature31()
    {
      return this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || this.GetEdition() == SourceKind.Kind9 || this.GetEdition() == SourceKind.Kind2 || this.GetEdition() == SourceKind.Kind14 || this.GetEdition() == SourceKind.Kind17 || LicenseManager.IsStudentOrUniversity(this.GetEdition()) || this.GetEdition() == SourceKind.Kind18 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind6;
    }

    public bool CanRunAnyModel() => this.IsPaidLicense() || this.GetEdition() == SourceKind.Kind19;

    public bool HasNonTrialAccess() => this.GetEdition() != SourceKind.Kind18 && this.GetEdition() != SourceKind.Unknown;

    public bool CanUseFeature32() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind15 || LicenseManager.IsStudentOrUniversity(this.GetEdition()) || this.GetEdition() == SourceKind.Kind9 || this.GetEdition() == SourceKind.Kind18 || this.GetEdition() == SourceKind.Kind14;

    public bool CanUseFeature33() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind15 || LicenseManager.IsStudentOrUniversity(this.GetEdition()) || this.GetEdition() == SourceKind.Kind9;

    public bool CanUseFeature34() => this.GetEdition() == SourceKind.Kind6;

    public bool CanUseFeature35() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    public bool CanUseFeature36() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    public bool CanUseFeature37() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    public bool CanUseFeature38() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    /// <summary>
    /// The two members are exact opposites: an edition is machine bound when its class is Rejected,
    /// which covers the student, university and None editions.
    /// </summary>
    public bool IsNotMachineBound() => this.GetLicenseClass() != LicenseStatus.Rejected;

    public bool IsMachineBound() => this.GetLicenseClass() == LicenseStatus.Rejected;

    public bool CanUseFeature39() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    public bool CanUseFeature40() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    public bool CanUseFeature41() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    public bool CanUseFeature42()
    {
      return this.GetEdition() != SourceKind.Kind10 && !this.IsAcademicRestricted() && this.GetEdition() != SourceKind.Kind17 && this.GetEdition() != SourceKind.Unknown;
    }

    public bool CanUseFeature43() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    public bool CanUseFeature44() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    public bool CanUseFeature45() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    public bool CanUseFeature46() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind14 || this.GetEdition() == SourceKind.Kind17 || this.GetEdition() == SourceKind.Kind18 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    public bool CanUseFeature47() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind14 || this.GetEdition() == SourceKind.Kind18 || this.GetEdition() == SourceKind.Kind15 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    public bool CanUseFeature48() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    public bool CanUseFeature49()
    {
      return this.GetEdition() == SourceKind.Kind14 || this.GetEdition() == SourceKind.Kind17 || this.GetEdition() == SourceKind.Kind18 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind6 || LicenseManager.IsStudentOrUniversity(this.GetEdition());
    }

    public bool CanUseFeature50() => this.CanUseFeature46();

    public bool CanUseFeature51() => this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition()) || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind6;

    public bool CanUseFeature52() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind15 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    public bool CanUseFeature53()
    {
      return this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind14 || this.GetEdition() == SourceKind.Kind18 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition());
    }

    /// <summary>
    /// Excludes both None and Unknown, unlike HasKnownEdition, which excludes only Unknown.
    /// </summary>
    public bool HasEditionAssigned() => this.GetEdition() != SourceKind.None && this.GetEdition() != SourceKind.Unknown;

    public bool CanUseFeature54() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind14 || this.GetEdition() == SourceKind.Kind18 || this.GetEdition() == SourceKind.Kind15 || LicenseManager.IsStudentOrUniversity(this.GetEdition());

    public bool CanUseFeature55() => this.IsActive();

    public bool CanUseFeature56() => this.IsActive();

    public bool CanUseFeature57() => this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19 || LicenseManager.IsStudentOrUniversity(this.GetEdition()) || this.GetEdition() == SourceKind.Kind5;

    public bool CanUseFeature58() => this.HasKnownEdition();

    /// <summary>
    /// The student and university kinds are checked first and share one academic hint. Only None,
    /// Kind5 and Kind18 have their own hints, and every other edition gets null.
    /// </summary>
    public string GetEditionHint(LicenseDocument document)
    {
      if (LicenseManager.IsStudentOrUniversity(this.GetEdition()))
        return ResourceStrings.AcademicNotification();
      switch (this.GetEdition())
      {
        case SourceKind.None:
          return ResourceStrings.EvaluationNotification();
        case SourceKind.Kind5:
          return ResourceStrings.PartnerNotification();
        case SourceKind.Kind18:
          return ResourceStrings.TrialNotification();
        default:
          return (string) null;
      }
    }

    /// <summary>
    /// Maps an explicit kind to display text, so callers may pass any edition and not only the
    /// current one. Only the Kind15 text also depends on the academic flag. Kind6 and Unknown-like
    /// values use fixed or fallback text.
    /// </summary>
    public string GetEditionText(SourceKind kind)
    {
      string editionText;
      switch (kind)
      {
        case SourceKind.None:
          editionText = LicenseManager.EvaluationEditionText;
          break;
        case SourceKind.Kind8:
          editionText = LicenseManager.ExpressEditionText;
          break;
        case SourceKind.Kind1:
          editionText = LicenseManager.DesignEditionText;
          break;
        case SourceKind.Kind2:
          editionText = LicenseManager.TeamEditionText;
          break;
        case SourceKind.Kind14:
          editionText = LicenseManager.ProfessionalEditionText;
          break;
        case SourceKind.Kind17:
          editionText = LicenseManager.ProfessionalRuntimeEditionText;
          break;
        case SourceKind.Kind18:
          editionText = LicenseManager.TrialEditionText;
          break;
        case SourceKind.Kind9:
          editionText = LicenseManager.EnterpriseEditionText;
          break;
        case SourceKind.Kind15:
          editionText = this.IsAcademic() ? LicenseManager.SchedulingEditionText : LicenseManager.Kind15EditionText;
          break;
        case SourceKind.Kind10:
          editionText = LicenseManager.SchedulingEditionText;
          break;
        case SourceKind.Kind19:
          editionText = LicenseManager.Kind19EditionText;
          break;
        case SourceKind.Kind3:
          editionText = LicenseManager.StudentEditionText;
          break;
        case SourceKind.Kind7:
          // Kind7 appends a space and the key's Passphrase when LicenseKey is set; otherwise the
          // plain student text is returned.
          string str = LicenseManager.StudentEditionText;
          if (this.LicenseKey != null)
            str = str + " " + this.LicenseKey.Passphrase;
          editionText = str;
          break;
        case SourceKind.Kind13:
        case SourceKind.Kind4:
          editionText = LicenseManager.UniversityDesignEditionText;
          break;
        case SourceKind.Kind11:
        case SourceKind.Kind12:
          editionText = LicenseManager.UniversityEnterpriseEditionText;
          break;
        case SourceKind.Kind5:
          editionText = LicenseManager.PartnerEditionText;
          break;
        case SourceKind.Kind6:
          editionText = "Internal Edition";
          break;
        default:
          editionText = LicenseManager.UnknownEditionText;
          break;
      }
      return editionText;
    }

    /// <summary>
    /// Same mapping as GetEditionText with short texts. Here Kind7 shares the student short text
    /// and no passphrase is appended.
    /// </summary>
    public string GetEditionShortText(SourceKind kind)
    {
      string shortText;
      switch (kind)
      {
        case SourceKind.None:
          shortText = LicenseManager.EvaluationEditionShortText;
          break;
        case SourceKind.Kind8:
          shortText = LicenseManager.ExpressEditionShortText;
          break;
        case SourceKind.Kind1:
          shortText = LicenseManager.DesignEditionShortText;
          break;
        case SourceKind.Kind2:
          shortText = LicenseManager.TeamEditionShortText;
          break;
        case SourceKind.Kind14:
          shortText = LicenseManager.ProfessionalEditionShortText;
          break;
        case SourceKind.Kind17:
          shortText = LicenseManager.ProfessionalRuntimeEditionShortText;
          break;
        case SourceKind.Kind18:
          shortText = LicenseManager.TrialEditionShortText;
          break;
        case SourceKind.Kind9:
          shortText = LicenseManager.EnterpriseEditionShortText;
          break;
        case SourceKind.Kind15:
          shortText = this.IsAcademic() ? LicenseManager.SchedulingEditionShortText : LicenseManager.Kind15EditionShortText;
          break;
        case SourceKind.Kind10:
          shortText = LicenseManager.SchedulingEditionShortText;
          break;
        case SourceKind.Kind19:
          shortText = LicenseManager.Kind19EditionShortText;
          break;
        case SourceKind.Kind3:
        case SourceKind.Kind7:
          shortText = LicenseManager.StudentEditionShortText;
          break;
        case SourceKind.Kind4:
        case SourceKind.Kind13:
          shortText = LicenseManager.UniversityDesignEditionShortText;
          break;
        case SourceKind.Kind11:
        case SourceKind.Kind12:
          shortText = LicenseManager.UniversityEnterpriseEditionShortText;
          break;
        case SourceKind.Kind5:
          shortText = LicenseManager.PartnerEditionShortText;
          break;
        case SourceKind.Kind6:
          shortText = "Internal";
          break;
        default:
          shortText = LicenseManager.UnknownEditionShortText;
          break;
      }
      return shortText;
    }

    public bool IsDismissed() => this._dismissed;

    public void SetDismissed(bool value) => this._dismissed = value;

    /// <summary>
    /// Fills the common evaluation format with eight limits in a fixed order: three model-wide
    /// limits, then five project limits queried with no project. The format's placeholders must
    /// stay within indices 0 to 7, or string.Format throws a FormatException.
    /// </summary>
    private string GetLimitsSummary()
    {
      string format = ResourceStrings.CommonEvaluationMessage;
      object[] limits = new object[8];
      limits[0] = (object) ModelLimitMonitor.GetMinimumCountLimit(this);
      limits[1] = (object) ModelLimitMonitor.GetObjectCountLimit(this);
      limits[2] = (object) ModelLimitMonitor.GetElementCountLimit(this);
      limits[3] = (object) ModelLimitMonitor.GetProjectElementLimit(this, (ProjectInfo) null);
      limits[4] = (object) ModelLimitMonitor.GetProjectTypeLimit(this, (ProjectInfo) null);
      limits[5] = (object) ModelLimitMonitor.GetProjectSecondaryLimit(this, (ProjectInfo) null);
      limits[6] = (object) ModelLimitMonitor.GetProjectResourceLimit(this, (ProjectInfo) null);
      limits[7] = (object) ModelLimitMonitor.GetProjectCountLimit(this, (ProjectInfo) null);
      return string.Format(format, limits);
    }

    /// <summary>
    /// The evaluation edition warns on restricted documents first. Otherwise a warning is given
    /// only to machine-bound (Rejected) editions whose class differs from the document's, and every
    /// other case returns null.
    /// </summary>
    public string GetWarningMessage(string fileName, LicenseDocument document)
    {
      if (this.GetEdition() == SourceKind.None && this.IsRestrictedDocument(document))
        return string.Format(ResourceStrings.OpenTeamOrEnterpriseFileInEvalWarning(), (object) fileName);
      if (this.GetLicenseClass() != LicenseStatus.Rejected || !this.IsCompatible(document))
        return (string) null;
      string contact = "academic@vendor.example";
      return string.Format(ResourceStrings.OpenCommercialFileInAcademicWarning(), (object) fileName, (object) contact);
    }

    /// <summary>
    /// False for a null document, a document code of 0 or 18, an edition value of 0, or an Unknown
    /// current class. Otherwise it is true exactly when the document's edition number differs from
    /// the numeric value of the current class.
    /// </summary>
    public bool IsCompatible(LicenseDocument document)
    {
      return document != null && document.LicenseCodeValue() != 0 && document.LicenseCodeValue() != 18 && document.EditionValue() != 0 && this.GetLicenseClass() != LicenseStatus.Unknown && document.EditionValue() != (int) this.GetLicenseClass();
    }

    /// <summary>
    /// The gates run in order and the first failing one denies: Unknown edition, expired expiring
    /// licence, restricted document under None, code 1 under a Rejected class, then code 18 under
    /// Kind5. Past the first two gates the document is dereferenced, so a null document must not
    /// reach them.
    /// </summary>
    public bool IsAllowed(LicenseDocument document)
    {
      if (this.GetEdition() == SourceKind.Unknown)
        return false;
      if (this.HasExpiringLicense() && this.IsExpired())
        return false;
      if (this.GetEdition() == SourceKind.None && this.IsRestrictedDocument(document))
        return false;
      if (this.GetLicenseClass() == LicenseStatus.Rejected && document.LicenseCodeValue() == 1)
        return false;
      return this.GetEdition() != SourceKind.Kind5 || document.LicenseCodeValue() != 18;
    }

    /// <summary>
    /// Document codes that the evaluation edition may not open, and that trigger its warning in
    /// GetWarningMessage.
    /// </summary>
    private bool IsRestrictedDocument(LicenseDocument document)
    {
      return document.LicenseCodeValue() == 5 || document.LicenseCodeValue() == 2 || document.LicenseCodeValue() == 14 || document.LicenseCodeValue() == 17 || document.LicenseCodeValue() == 18 || document.LicenseCodeValue() == 9 || document.LicenseCodeValue() == 15 || document.LicenseCodeValue() == 19;
    }

    /// <summary>
    /// Decides whether a saved document may open under the current edition, setting message to
    /// explain a refusal. A null document or code -2 is accepted with message untouched. Each later
    /// check may overwrite message, so after several failures the last one sets the text.
    /// </summary>
    public bool ValidateRequest(LicenseDocument document, ref string message)
    {
      if (document == null || document.LicenseCodeValue() == -2)
        return true;
      // For expiring licences other than Kind6, a document saved more than one hour after the
      // clock's current time is refused. For example, a save date two hours ahead fails while
      // thirty minutes ahead passes.
      if (this.HasExpiringLicense() && this.GetEdition() != SourceKind.Kind6 && document.GetSaveDate() > this.GetProvider().RightNowUTC + TimeSpan.FromHours(1.0))
      {
        message = ResourceStrings.ExpiringLicenseTimeRollbackFailOpen();
        return false;
      }
      int code = document.LicenseCodeValue();
      int edition = document.EditionValue();
      bool allowed = false;
      // Each edition accepts its own set of document codes. message is set only when the result is
      // false. Kind5 and Kind6 accept every code.
      switch (this.GetEdition())
      {
        case SourceKind.Unknown:
          allowed = false;
          message = ResourceStrings.UnlicensedFailOpen();
          break;
        case SourceKind.None:
          // Codes 5 and 6 are accepted only when the document's edition value is not 1. Because of
          // the parentheses the edition test applies to those two codes alone.
          allowed = code == 0 || code == 3 || code == 13 || code == 4 || code == 11 || code == 12 || code == 7 || code == 2 || code == 14 || code == 18 || code == 9 || code == 17 || code == 15 || code == 19 || (code == 5 || code == 6) && edition != 1;
          if (!allowed)
            message = ResourceStrings.EvaluationVersionFailOpen();
          break;
        case SourceKind.Kind1:
        case SourceKind.Kind2:
        case SourceKind.Kind8:
        case SourceKind.Kind14:
          allowed = code == 0 || code == 1 || code == 8 || code == 2 || code == 14 || code == 18 || code == 17 || code == 9 || code == 15 || code == 19 || (code == 5 || code == 6) && edition != 2;
          if (!allowed)
            message = ResourceStrings.CommercialVersionFailOpen;
          break;
        case SourceKind.Kind18:
          // The trial edition opens only code 18 and code 6 documents.
          allowed = code == 18 || code == 6;
          if (!allowed)
            message = ResourceStrings.TrialVersionFailOpen();
          break;
        case SourceKind.Kind17:
          allowed = code == 14 || code == 18 || code == 17 || code == 15 || code == 6;
          if (!allowed)
            message = ResourceStrings.ProfessionalRuntimeVersionFailOpen();
          break;
        case SourceKind.Kind9:
        case SourceKind.Kind15:
        case SourceKind.Kind16:
          // Same list as the Kind1 group plus code 10.
          allowed = code == 0 || code == 1 || code == 8 || code == 2 || code == 14 || code == 18 || code == 17 || code == 9 || code == 15 || code == 19 || code == 10 || (code == 5 || code == 6) && edition != 2;
          if (!allowed)
            message = ResourceStrings.CommercialVersionFailOpen;
          break;
        case SourceKind.Kind19:
          allowed = code == 15 || code == 18 || code == 19 || code == 14 || code == 6;
          if (!allowed)
            message = ResourceStrings.RPSRuntimeVersionFailOpen;
          break;
        case SourceKind.Kind10:
          // && binds tighter than ||, so only code 6 is refused for edition value 2. A code 6
          // document with edition 2 gets the commercial message, and any other refusal gets the
          // scheduling one.
          allowed = code == 9 || code == 15 || code == 10 || code == 6 && edition != 2;
          if (!allowed)
            message = edition == 2 ? ResourceStrings.CommercialVersionFailOpen : ResourceStrings.SchedulingEditionFailOpen();
          break;
        case SourceKind.Kind3:
        case SourceKind.Kind4:
        case SourceKind.Kind7:
        case SourceKind.Kind11:
        case SourceKind.Kind12:
        case SourceKind.Kind13:
          // Code 1 documents are admitted only when they were saved before a fixed cutoff; later
          // code 1 documents are refused.
          allowed = code == 0 || code == 3 || code == 13 || code == 4 || code == 11 || code == 12 || code == 7 || code == 2 || code == 14 || code == 18 || code == 17 || code == 9 || code == 15 || code == 19 || code == 1 && document.GetSaveDate() < new DateTime(2009, 7, 1) || (code == 5 || code == 6) && edition != 1;
          if (!allowed)
            message = ResourceStrings.AcademicVersionFailOpen();
          break;
        case SourceKind.Kind5:
          allowed = true;
          break;
        case SourceKind.Kind6:
          allowed = true;
          break;
      }
      // For the trial and Unknown editions every document needs a machine identity, and documents
      // other than code 6 must match this machine. A missing identity refuses even a document
      // already refused, while a mismatch can only turn an allowed result into a refusal.
      if (!this.IsNotTrialOrNone())
      {
        if (this.MachineIdentity == null)
        {
          allowed = false;
          message = ResourceStrings.MachineDataValidatorFailOpen();
        }
        else if (allowed && document.GetLicenseCode() != 6 && !this.MachineIdentity.IsForThisMachine(document.GetMachineData2()))
        {
          allowed = false;
          message = ResourceStrings.DifferentMachineFailOpen;
        }
      }
      // Code 18 documents need a matching machine except under Kind5 and Kind6. The mismatch
      // message here differs from the one above, so for the trial edition a code 18 mismatch ends
      // with this text.
      if (this.RequiresMachineCheck(document.GetLicenseCode()))
      {
        if (this.MachineIdentity == null)
        {
          allowed = false;
          message = ResourceStrings.MachineDataValidatorFailOpen();
        }
        else if (allowed && !this.MachineIdentity.IsForThisMachine(document.GetMachineData2()))
        {
          allowed = false;
          message = ResourceStrings.TrialVersionFileFailOpen();
        }
      }
      return allowed;
    }

    /// <summary>
    /// True only in the None edition for a non-null code 5 document.
    /// </summary>
    public bool IsTrialRequest(LicenseDocument document)
    {
      return this.GetEdition() == SourceKind.None && document != null && document.LicenseCodeValue() == 5;
    }

    /// <summary>
    /// A null document yields a new empty document tied to this container instead of a copy.
    /// </summary>
    public LicenseDocument CloneRequest(LicenseDocument document) => document != null ? LicenseDocument.CloneLicenseInfo(document) : new LicenseDocument(this._services);

    /// <summary>
    /// Same test as HasEditionAssigned: excludes both None and Unknown.
    /// </summary>
    public bool HasEditionOrNotNone() => this.GetEdition() != SourceKind.None && this.GetEdition() != SourceKind.Unknown;

    /// <summary>
    /// Each returned scope raises the suppression nesting and must be disposed to lower it again.
    /// Nested scopes keep suppression active until the outermost one is disposed.
    /// </summary>
    public IDisposable BeginSuppression() => (IDisposable) this._suppression.CreateScope();

    /// <summary>
    /// Suppression overrides the edition check. Otherwise only the listed commercial and internal
    /// editions may show it.
    /// </summary>
    public bool CanDisplayBanner()
    {
      if (this._suppression.IsActive)
        return true;
      return this.GetEdition() == SourceKind.Kind6 || this.GetEdition() == SourceKind.Kind5 || this.GetEdition() == SourceKind.Kind2 || this.GetEdition() == SourceKind.Kind14 || this.GetEdition() == SourceKind.Kind9 || this.GetEdition() == SourceKind.Kind15 || this.GetEdition() == SourceKind.Kind19;
    }

    public bool CanUseFeature59()
    {
      switch (this.GetEdition())
      {
        case SourceKind.Kind6:
        case SourceKind.Kind5:
        case SourceKind.Kind14:
        case SourceKind.Kind15:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Suppression turns this on for any edition; otherwise only Kind6 gets it.
    /// </summary>
    public bool CanUseFeature60()
    {
      if (!this._suppression.IsActive)
        return this.GetEdition() == SourceKind.Kind6;
      return true;
    }

    /// <summary>
    /// False for Kind18 and Unknown. ValidateRequest and GetMachineKey add machine data only in
    /// those cases.
    /// </summary>
    public bool IsNotTrialOrNone() => this.GetEdition() != SourceKind.Kind18 && this.GetEdition() != SourceKind.Unknown;

    /// <summary>
    /// Only code 18 documents need the check, and Kind5 and Kind6 are exempt from it.
    /// </summary>
    private bool RequiresMachineCheck(int licenseCode)
    {
      switch (this.GetEdition())
      {
        case SourceKind.Kind5:
        case SourceKind.Kind6:
          return false;
        default:
          return licenseCode == 18;
      }
    }

    public bool CanUseFeature61() => this.GetEdition() == SourceKind.Kind6;

    public bool CanUseFeature62()
    {
      return this.GetEdition() != SourceKind.Kind8 && this.GetEdition() != SourceKind.Kind10 && !this.IsAcademicRestricted() && this.GetEdition() != SourceKind.Unknown;
    }

    public bool CanUseFeature63() => this.GetEdition() != SourceKind.Kind8 && this.GetEdition() != SourceKind.Unknown;

    /// <summary>
    /// Formats the numeric edition and class with the invariant culture, as "e:c". For Kind18 and
    /// Unknown the machine data is appended as a third field, and a null identity gives an empty
    /// third field.
    /// </summary>
    public string GetMachineKey()
    {
      if (!this.IsNotTrialOrNone())
        return string.Format((IFormatProvider) CultureInfo.InvariantCulture, "{0}:{1}:{2}", (object) (int) this.GetEdition(), (object) (int) this.GetLicenseClass(), (object) (this.MachineIdentity?.GetMachineData() ?? string.Empty));
      return string.Format((IFormatProvider) CultureInfo.InvariantCulture, "{0}:{1}", (object) (int) this.GetEdition(), (object) (int) this.GetLicenseClass());
    }

    /// <summary>
    /// Parses a key laid out like GetMachineKey's output and validates it as a document. The first
    /// field becomes the document's licence code and the second its edition. Fewer than two fields,
    /// or a non-integer in either, returns false and leaves message untouched.
    /// </summary>
    public bool TryParseKey(string key, ref string message)
    {
      string[] strArray = key.Split(':');
      if (strArray != null && strArray.Length >= 2)
      {
        int result1;
        int result2;
        if (int.TryParse(strArray[0], NumberStyles.Any, (IFormatProvider) CultureInfo.InvariantCulture, out result1) && int.TryParse(strArray[1], NumberStyles.Any, (IFormatProvider) CultureInfo.InvariantCulture, out result2))
        {
          LicenseDocument document = new LicenseDocument(this._services);
          document.SetLicenseCode(result1);
          document.SetEdition(result2);
          // Machine data is cleared first, so a two-field key carries none. Only a key with
          // exactly three fields sets it: "6:0:xyz" gives code 6, edition 0 and machine data xyz,
          // while a four-field key keeps the empty value.
          document.AssignMachineData(string.Empty);
          if (strArray.Length == 3)
            document.AssignMachineData(strArray[2]);
          if (this.ValidateRequest(document, ref message))
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The cache is cleared before forwarding, so handlers that query the edition see what the
    /// provider reports after authentication.
    /// </summary>
    private void OnAuthenticationCompleted(object sender, AuthenticationEventArgs e)
    {
      this._cachedEdition = SourceKind.Unknown;
      if (this._authenticationCompleted == null)
        return;
      this._authenticationCompleted(sender, e);
    }

    /// <summary>
    /// Lock-free add: the current chain is combined with value and stored only if the field still
    /// holds the chain that was read. If another thread changed it meanwhile, the loop rereads and
    /// retries.
    /// </summary>
    public void AddAuthenticationHandler(EventHandler<AuthenticationEventArgs> value)
    {
      EventHandler<AuthenticationEventArgs> eventHandler;
      EventHandler<AuthenticationEventArgs> comparand;
      do
      {
        eventHandler = this._authenticationCompleted;
        EventHandler<AuthenticationEventArgs> combined = eventHandler + value;
        comparand = eventHandler;
        eventHandler = Interlocked.CompareExchange<EventHandler<AuthenticationEventArgs>>(ref this._authenticationCompleted, combined, comparand);
      }
      while (eventHandler != comparand);
    }

    /// <summary>
    /// Mirrors AddAuthenticationHandler with delegate removal. Removing a handler that is absent
    /// leaves the chain unchanged, and removing the last one leaves null.
    /// </summary>
    public void RemoveAuthenticationHandler(EventHandler<AuthenticationEventArgs> value)
    {
      EventHandler<AuthenticationEventArgs> eventHandler;
      EventHandler<AuthenticationEventArgs> comparand;
      do
      {
        eventHandler = this._authenticationCompleted;
        EventHandler<AuthenticationEventArgs> remaining = eventHandler - value;
        comparand = eventHandler;
        eventHandler = Interlocked.CompareExchange<EventHandler<AuthenticationEventArgs>>(ref this._authenticationCompleted, remaining, comparand);
      }
      while (eventHandler != comparand);
    }
  }
}
