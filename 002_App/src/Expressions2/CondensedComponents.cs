/*
 * Declares contracts for auto-completion, value holders, error-list sources, runtime tracing and
 * error reporting, credentials and licensing, plus the flag set that filters auto-complete choices
 * and a three-state license status. Only enums and interfaces appear, so all behaviour lives in
 * implementers. AutoCompleteOptions values are single bits that combine into one argument passed
 * to both IAutoCompleteProvider methods.
 */
namespace Expressions2
{
    /// <summary>
    /// Each member is one bit, so options combine with the | operator, for example PrefixMatch |
    /// IncludeTables is 2 + 1024 = 1026. No member is 0, so a value with no bits set has no name.
    /// </summary>
    [global::System.Flags]
    internal enum AutoCompleteOptions
    {
        ExactMatch = 1,
        PrefixMatch = 2,
        ContainsMatch = 4,
        IncludeForeign = 8,
        IncludeBlank = 16,
        IncludeStatus = 32,
        IncludeExperiments = 64,
        IncludeObjects = 128,
        IncludeFunctions = 256,
        IncludeLists = 512,
        IncludeTables = 1024,
        IncludeStates = 2048,
        IncludeSchedules = 4096,
    }
    interface IAutoCompleteProvider
    {
        /// <summary>
        /// Choices are written into a list the caller supplies instead of being returned, so the
        /// caller owns and can reuse that list.
        /// </summary>
        void GetAutoCompleteChoices(global::System.Collections.Generic.List<AutoCompleteChoice> choices, AutoCompleteOptions options, global::Storage.ObjectDefinition context);
        IAutoCompleteProvider GetAutoCompleteObject(string name, AutoCompleteOptions options, global::Storage.ObjectDefinition context);
    }
    /// <summary>
    /// Inheriting IDisposable means whoever creates a holder should dispose of it. Text, object and
    /// image each have a setter, but only text and object have getters.
    /// </summary>
    interface IValueHolder
        : global::System.IDisposable
    {
        void SetText(string text);
        string GetText();
        void SetObject(object value);
        object GetObject();
        void SetImage(global::System.Drawing.Image image);
    }
    interface IErrorListSource
    {
        string ErrorListObjectType { get; }
        string ErrorListObjectName { get; }
        string PropertyNamePrefix { get; }
    }
    /// <summary>
    /// Each trace and handler method has two overloads, one of which adds an explicit double time
    /// parameter.
    /// </summary>
    interface IRuntimeEventHandler
    {
        bool TraceFlag { get; }
        void traceMethod(global::Definitions.TokenRunSpace2 token, global::Localization.ScopeKind scope, string message);
        void traceMethod(double time, global::Definitions.TokenRunSpace2 token, global::Localization.ScopeKind scope, string message);
        void runtimeWarningHandler(global::Storage.ObjectRunSpace objectRunSpace, global::Localization.RuntimeWarning warning, global::Definitions.TokenRunSpace2 token, string source, string message, string details);
        void runtimeWarningHandler(global::Storage.ObjectRunSpace objectRunSpace, global::Localization.RuntimeWarning warning, double time, global::Definitions.TokenRunSpace2 token, string source, string message, string details);
        void runtimeErrorHandler(global::Calendars.ExecutionContext runSpaceContext, global::Bindings.ObjectInstance objectInstance, global::Properties2.PropertyInstance property, string message, global::LogExpressions.ElementRunSpace foreignElementRunSpace);
        void runtimeErrorHandler(double time, global::Calendars.ExecutionContext runSpaceContext, global::Bindings.ObjectInstance objectInstance, global::Properties2.PropertyInstance property, string message, global::LogExpressions.ElementRunSpace foreignElementRunSpace);
    }
    interface ICredentials
    {
        string Passphrase { get; set; }
        string Passcode { get; set; }
    }
    /// <summary>
    /// Authenticate always assigns its out errorCode and errorMessage before returning normally,
    /// beside its bool result. ReturnLicenseOnExit is a nullable bool, so null is a third state
    /// beside true and false.
    /// </summary>
    interface ILicenseManager
    {
        bool ManageLicensing(bool interactive, string arguments = null);
        bool Authenticate(string key, out int errorCode, out string errorMessage);
        void Selected(bool selected);
        void FeatureStart(string feature);
        void FeatureEnd(string feature);
        void ShutdownLicensing();
        string UserName { get; }
        string Organization { get; }
        string SerialNumber { get; }
        bool HasLicense { get; }
        bool IsRoamedLicense { get; }
        string FailureSummary { get; }
        bool HasFeature(char feature);
        int GetCount(char feature);
        global::System.DateTime StartDate { get; }
        global::System.DateTime KillDate { get; }
        global::System.DateTime EndMaintenanceDate { get; }
        global::System.Collections.Generic.IEnumerable<string> InstalledLicenseSummaries { get; }
        bool IsThisOneOfYours(string licenseKey);
        bool? ReturnLicenseOnExit { get; set; }
        event global::System.EventHandler<AuthenticationEventArgs> AuthenticationCompleted;
    }
    /// <summary>
    /// Unknown is 0, so an unset status reads as Unknown.
    /// </summary>
    internal enum LicenseStatus
    {
        Unknown,
        Accepted,
        Rejected
    }
}
