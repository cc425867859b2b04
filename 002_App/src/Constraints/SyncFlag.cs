using System.Threading;

namespace Constraints
{
  /// <summary>
  /// A boolean that several threads can read and change safely, e.g. a guard that only one
  /// thread may take at a time (TrySet).
  /// </summary>
  internal sealed class SyncFlag
  {
    private int value;

    public SyncFlag(bool initialValue) => this.value = initialValue ? 1 : 0;

    public bool IsSet => Volatile.Read(ref this.value) == 1;

    public void Set(bool newValue) => Interlocked.Exchange(ref this.value, newValue ? 1 : 0);

    /// <summary>Sets the flag if it was clear; false when another caller had already set it.</summary>
    public bool TrySet() => Interlocked.CompareExchange(ref this.value, 1, 0) == 0;
  }
}
