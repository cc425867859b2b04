/*
 * Holds a fixed set of shared services and boolean flags in arrays indexed by enum value, with
 * writes done through Interlocked operations. GetOrCreateSlot builds a service on first request
 * and keeps whichever instance reaches the slot first. Disposal walks the slots, disposes what
 * they hold and leaves them filled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xml;

namespace Constraints
{
  internal class ServiceContainer : IDisposable, IAsyncDisposable
  {
    public SyncFlag Guard = new SyncFlag(false);
    /// <summary>
    /// There are 59 slots, indexes 0 to 58, one for each enum value.
    /// </summary>
    private readonly object[] slots = new object[59];
    /// <summary>
    /// There are 6 flags, one for each enum value.
    /// </summary>
    private readonly int[] flags = new int[6];

    public void SetSlot(ServiceContainer.ServiceSlot kind, object value)
    {
      Interlocked.Exchange(ref this.slots[(int) kind], value);
    }

    public void SetFlag(ServiceContainer.ServiceFlag kind, bool value)
    {
      Interlocked.Exchange(ref this.flags[(int) kind], value ? 1 : 0);
    }

    /// <summary>
    /// Returns null both for an empty slot and for one holding another type.
    /// </summary>
    public T GetSlot<T>(ServiceContainer.ServiceSlot kind) where T : class => this.slots[(int) kind] as T;

    /// <summary>
    /// Only a stored 1 reads as true, and SetFlag writes just 0 or 1.
    /// </summary>
    public bool GetFlag(ServiceContainer.ServiceFlag kind) => this.flags[(int) kind] == 1;

    public T GetOrCreateSlot<T>(ServiceContainer.ServiceSlot kind, Func<ServiceContainer, T> init) where T : class
    {
      // The unlocked read returns an existing instance without calling init.
      if (this.slots[(int) kind] is T obj1)
        return obj1;
      T obj2 = init(this);
      // The value is stored only if the slot is still empty. When another thread stored first,
      // that thread's instance is returned and the new one is dropped without being disposed. If
      // the slot holds an object of another type, nothing is stored and null is returned.
      Interlocked.CompareExchange(ref this.slots[(int) kind], (object) obj2, (object) null);
      return this.slots[(int) kind] as T;
    }

    public void Dispose()
    {
      foreach (object obj in this.slots)
      {
        if (obj is IDisposable disposable)
          disposable.Dispose();
      }
    }

    public async ValueTask DisposeAsync()
    {
      // Async disposables are awaited first, one at a time in slot order. The second pass skips
      // them, so an object that implements both interfaces is disposed once.
      foreach (object obj in this.slots)
      {
        if (obj is IAsyncDisposable asyncDisposable)
          await asyncDisposable.DisposeAsync();
      }
      foreach (object obj in this.slots)
      {
        if (obj is IDisposable disposable && !(obj is IAsyncDisposable))
          disposable.Dispose();
      }
    }

    public enum ServiceSlot
    {
      Slot0,
      Slot1,
      Slot2,
      Slot3,
      Slot4,
      Slot5,
      Slot6,
      Slot7,
      Slot8,
      Slot9,
      Slot10,
      Slot11,
      Slot12,
      Slot13,
      Slot14,
      Slot15,
      Slot16,
      Slot17,
      Slot18,
      Slot19,
      Slot20,
      Slot21,
      Slot22,
      Slot23,
      Slot24,
      Slot25,
      Slot26,
      Slot27,
      Slot28,
      Slot29,
      Slot30,
      Slot31,
      Slot32,
      Slot33,
      Slot34,
      Slot35,
      Slot36,
      Slot37,
      Slot38,
      Slot39,
      Slot40,
      Slot41,
      Slot42,
      Slot43,
      Slot44,
      Slot45,
      Slot46,
      Slot47,
      Slot48,
      Slot49,
      Slot50,
      Slot51,
      Slot52,
      Slot53,
      Slot54,
      Slot55,
      Slot56,
      Slot57,
      Slot58,
    }

    public enum ServiceFlag
    {
      Flag0,
      Flag1,
      Flag2,
      Flag3,
      Flag4,
      Flag5,
    }
  }
}
