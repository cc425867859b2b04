/*
 * Holds three nullable settings, each null until set, and keeps one instance per service
 * container.
 */
using System;

namespace Constraints
{
  internal class OptionalSettings
  {
    private int? limit;
    private string label;
    private bool? enabled;

    public int? GetLimit() => this.limit;

    public void SetEnabled(int? value) => this.limit = value;

    public string GetLabel() => this.label;

    public void SetLabel(string value) => this.label = value;

    public bool? GetEnabled() => this.enabled;

    public void SetEnabled(bool? value) => this.enabled = value;

    /// <summary>
    /// Creates the instance on first request and stores it in Slot48, so later callers with the
    /// same container get the same object.
    /// </summary>
    public static OptionalSettings FromContainer(ServiceContainer item) => item.GetOrCreateSlot<OptionalSettings>(ServiceContainer.ServiceSlot.Slot48, (Func<ServiceContainer, OptionalSettings>) (container => new OptionalSettings()));
  }
}
