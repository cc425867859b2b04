namespace ReplicationRunner {
  using System;

  /// <summary>
  ///   Holds the replication runner addresses that were defined explicitly.
  /// </summary>
  internal static class PreferencesWrapper {
    public static string[] ExplicitlyDefinedRunners { get; set; }
  }

  internal static class ExternalProcessDiscovery {
    /// <summary>
    ///   Gets the time to wait before giving up on the external executable, starting.
    /// </summary>
    public static TimeSpan ExeStartupWaitTime = TimeSpan.FromSeconds(30);
  }
}
