/*
 * Holds optional S3 connection options and builds them from text. Parse reads a
 * semicolon-separated list of Name=Value pairs and matches names without regard to case. It
 * returns null with an error message on the first bad pair, or when only one of the two key fields
 * is given. ParseBypassList separately reads a proxy bypass list written either as a JSON string
 * array or as comma-separated text. Every option is nullable, so an unset option stays
 * distinguishable from an explicit value.
 */
using System.Text.RegularExpressions;

namespace PeriodicStatistics;

using System;
using System.Linq;
using Newtonsoft.Json;

internal class ConnectionSettings
{
    /// <summary>
    /// Each field stays null until its setter runs; null means the option was not supplied.
    /// </summary>
    private string regionalEndpoint;
    private string serviceUrl;
    private string proxyHost;
    private int? proxyPort;
    private string[] proxyBypassList;
    private bool? proxyBypassOnLocal;
    private string accessKeyId;
    private string secretAccessKey;
    private bool? forcePathStyle;
    public string? GetRegionalEndpoint()
    {
        return regionalEndpoint;
    }
    public void SetRegionalEndpoint(string? value)
    {
        regionalEndpoint = value;
    }
    public string? GetServiceUrl()
    {
        return serviceUrl;
    }
    public void SetServiceUrl(string? value)
    {
        serviceUrl = value;
    }
    public string? GetProxyHost()
    {
        return proxyHost;
    }
    public void SetProxyHost(string? value)
    {
        proxyHost = value;
    }
    public int? GetProxyPort()
    {
        return proxyPort;
    }
    public void SetProxyPort(int? value)
    {
        proxyPort = value;
    }
    public string[]? ProxyBypassList { get => proxyBypassList; set => proxyBypassList = value; }
    public bool? GetProxyBypassOnLocal()
    {
        return proxyBypassOnLocal;
    }
    public void SetProxyBypassOnLocal(bool? value)
    {
        proxyBypassOnLocal = value;
    }
    public string? GetAccessKeyId()
    {
        return accessKeyId;
    }
    public void SetAccessKeyId(string? value)
    {
        accessKeyId = value;
    }
    public string? GetSecretAccessKey()
    {
        return secretAccessKey;
    }
    public void SetSecretAccessKey(string? value)
    {
        secretAccessKey = value;
    }
    public bool? GetForcePathStyle()
    {
        return forcePathStyle;
    }
    public void SetForcePathStyle(bool? value)
    {
        forcePathStyle = value;
    }
    /// <summary>
    /// Blank input gives an empty array. Input whose first non-space characters are '[' and then
    /// '"' is parsed as a JSON string array, and malformed JSON of that shape throws from
    /// JsonConvert instead of falling back. Any other input is split on commas, trimmed and
    /// stripped of empty entries, so ' a, b,,c ' gives a, b and c.
    /// </summary>
    public static string[] ParseBypassList(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return Array.Empty<string>();
        }
        if (JsonArrayPattern.IsMatch(value))
        {
            return JsonConvert.DeserializeObject<string[]>(value)!;
        }
        return value.Split(',').Select(e => e.Trim()).Where(e => !string.IsNullOrWhiteSpace(e)).ToArray();
    }
    public static ConnectionSettings? Parse(string? connectionSettings, out string? error)
    {
        error = null;
        // Null or empty input returns the shared Empty instance with no error, not a fresh object.
        if (string.IsNullOrEmpty(connectionSettings))
        {
            return Empty;
        }
        ConnectionSettings settings = new ConnectionSettings();
        // Segments are not trimmed, so a trailing ';' leaves an empty segment that fails the '='
        // check below.
        foreach (string setting in connectionSettings.Split(';'))
        {
            // Only the first '=' separates name from value, so values may contain '=':
            // 'SecretAccessKey=ab=c' sets the value 'ab=c'. A repeated name overwrites the earlier
            // value.
            int separatorIndex = setting.IndexOf('=');
            if (separatorIndex == -1)
            {
                error = "Could not find '=' when parsing '" + setting + "'";
                return null;
            }
            if (separatorIndex == 0)
            {
                error = "Must provide name for setting '" + setting + "'";
                return null;
            }
            string name = setting.Substring(0, separatorIndex);
            string value = setting.Substring(separatorIndex + 1);
            if (string.Compare(name, "RegionalEndpoint", true) == 0)
            {
                settings.SetRegionalEndpoint(value);
            }
            else if (string.Compare(name, "ServiceUrl", true) == 0)
            {
                settings.SetServiceUrl(value);
            }
            else if (string.Compare(name, "ProxyHost", true) == 0)
            {
                settings.SetProxyHost(value);
            }
            else if (string.Compare(name, "ProxyPort", true) == 0 && int.TryParse(value, out var port))
            {
                settings.SetProxyPort(port);
            }
            else if (string.Compare(name, "ProxyBypassList", true) == 0)
            {
                // Here the value is only split on commas, with none of the trimming, empty-entry
                // removal or JSON handling that ParseBypassList applies.
                settings.ProxyBypassList = value.Split(',');
            }
            else if (string.Compare(name, "ProxyBypassOnLocal", true) == 0 && bool.TryParse(value, out var bypassOnLocal))
            {
                settings.SetProxyBypassOnLocal(bypassOnLocal);
            }
            else if (string.Compare(name, "AccessKeyId", true) == 0)
            {
                settings.SetAccessKeyId(value);
            }
            else if (string.Compare(name, "SecretAccessKey", true) == 0)
            {
                settings.SetSecretAccessKey(value);
            }
            else if (string.Compare(name, "ForcePathStyle", true) == 0 && bool.TryParse(value, out var pathStyle))
            {
                settings.SetForcePathStyle(pathStyle);
            }
            else
            {
                error = "Unknown parameter '" + name + "'";
                return null;
            }
        }
        // The XOR is true when exactly one of the two is blank. Both missing (whitespace counts as
        // missing) or both present pass the check.
        if (string.IsNullOrWhiteSpace(settings.GetAccessKeyId()) ^ string.IsNullOrWhiteSpace(settings.GetSecretAccessKey()))
        {
            error = "Either both AccessKeyId and SecretAccessKey must be provided, or neither should be provided";
            return null;
        }
        return settings;
    }

    /// <summary>
    /// A single shared instance with every option unset, returned for empty input.
    /// </summary>
    public static readonly ConnectionSettings Empty = new ConnectionSettings();
    /// <summary>
    /// Compiled once and limited to one second per match. It checks only the start of the value,
    /// not whether the whole text is valid JSON.
    /// </summary>
    private static readonly Regex JsonArrayPattern = new Regex("^\\s*\\[\\s*\"", RegexOptions.Compiled, TimeSpan.FromSeconds(1L));
}
