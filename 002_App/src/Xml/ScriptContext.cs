using System;
using System.Globalization;
using Constraints;

namespace Xml;

/// <summary>
/// Options the Python script host runs with: sandboxing in an app container, a separate host
/// process, debug logging and the debugger port. One set is kept per service container; it is
/// read once from the DORVETEC_SCRIPT_HOST_* environment variables.
/// </summary>
internal sealed class ScriptContext
{
    /// <summary>
    /// Port a debugger attaches to when none is configured.
    /// </summary>
    public const int DefaultDebugPort = 5678;

    private const string VariablePrefix = "DORVETEC_SCRIPT_HOST_";

    private readonly bool appContainer;
    private readonly bool separateHostProcess;
    private readonly bool debugLogging;
    private readonly bool debugRelay;
    private readonly int debugPort;
    private bool? packaging;

    public ScriptContext(bool appContainer, bool separateHostProcess, bool debugLogging, bool debugRelay, int debugPort)
    {
        this.appContainer = appContainer;
        this.separateHostProcess = separateHostProcess;
        this.debugLogging = debugLogging;
        this.debugRelay = debugRelay;
        this.debugPort = debugPort;
    }

    /// <summary>
    /// The options of the service container, created from the environment on first use.
    /// </summary>
    public static ScriptContext ForExtension(ServiceContainer services)
    {
        return services.GetOrCreateSlot<ScriptContext>(ServiceContainer.ServiceSlot.Slot52, container => FromEnvironment());
    }

    /// <summary>
    /// The options a build of the model's venv (pip installs, network access checks) runs with:
    /// those of the service container the model's script host executes in.
    /// </summary>
    public static ScriptContext ForBuild(ServiceContainer executionLocation)
    {
        return ForExtension(executionLocation);
    }

    /// <summary>
    /// Boolean variables are on only for "true" or "1", with case ignored; a port that does not
    /// parse as a number from 1 to 65535 gives the default port.
    /// </summary>
    public static ScriptContext FromEnvironment()
    {
        int port;
        string portText = Environment.GetEnvironmentVariable(VariablePrefix + "DEBUG_PORT");
        if (!int.TryParse(portText, NumberStyles.Integer, CultureInfo.InvariantCulture, out port) || port <= 0 || port > 65535)
        {
            port = DefaultDebugPort;
        }
        var context = new ScriptContext(ReadFlag("APP_CONTAINER"), ReadFlag("SEPARATE_PROCESS"), ReadFlag("DEBUG_LOGGING"), ReadFlag("DEBUG_RELAY"), port);
        string packagingText = Environment.GetEnvironmentVariable(VariablePrefix + "PACKAGING");
        if (!string.IsNullOrEmpty(packagingText))
        {
            context.packaging = ReadFlag("PACKAGING");
        }
        return context;
    }

    private static bool ReadFlag(string name)
    {
        string value = Environment.GetEnvironmentVariable(VariablePrefix + name);
        return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || value == "1";
    }

    /// <summary>
    /// Run the host and pip inside an app container with access only to the folders granted.
    /// </summary>
    public bool UseAppContainer()
    {
        return appContainer;
    }

    /// <summary>
    /// Run scripts in a host process of their own rather than in this process.
    /// </summary>
    public bool UseSeparateHostProcess()
    {
        return separateHostProcess;
    }

    /// <summary>
    /// Pass loggers to the host, its installers and the sandbox, so their output is traced.
    /// </summary>
    public bool GetDebugLogging()
    {
        return debugLogging;
    }

    /// <summary>
    /// Relay the debugger connection into the app container.
    /// </summary>
    public bool GetDebugRelayEnabled()
    {
        return debugRelay;
    }

    public int GetDebugPort()
    {
        return debugPort;
    }

    /// <summary>
    /// True when the host builds a package of the model (its venv is prepared for shipping, not
    /// run here); null when DORVETEC_SCRIPT_HOST_PACKAGING is not set.
    /// </summary>
    public bool? IsPackaging()
    {
        return packaging;
    }

    /// <summary>
    /// Whether a model's script runner is started with network access: only when its script asks
    /// for it ("#option networkAccess"), and never for a Python.NET model (scripts run in this
    /// process) or a packaging build, which start no sandboxed host of their own (the same
    /// exceptions as PythonVenv.RequiresNetworkAccess).
    /// </summary>
    public bool GrantsNetworkAccess(bool pythonDotNetEnabled, bool requested)
    {
        if (!requested || pythonDotNetEnabled)
        {
            return false;
        }
        return !IsPackaging().GetValueOrDefault();
    }
}
