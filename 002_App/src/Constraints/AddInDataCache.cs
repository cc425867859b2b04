/*
 * Stores any object under a string key in a dictionary. On disposal it disposes each stored value
 * that implements IDisposable, then clears the store.
 */
using System;
using System.Collections.Generic;
using GalteZa.Extensions;

namespace Constraints
{
  internal class AddInDataCache : IAddInDataCache, IGridDataOpenContext, IDisposable
  {
    private readonly Dictionary<string, object> namedValues = new Dictionary<string, object>();
    private bool disposed;

    private Dictionary<string, object> NamedValues() => this.namedValues;

    /// <summary>
    /// Returns null for a missing key, so a stored null and an absent key look the same to callers.
    /// </summary>
    public object GetNamedValue(string key) => this.NamedValues().TryGetValue(key, out object obj) ? obj : (object) null;

    public void SetNamedValue(string varName, object value) => this.NamedValues()[varName] = value;

    protected virtual void DisposeCore(bool disposing)
    {
      // The flag makes repeated Dispose calls do nothing.
      if (this.disposed)
        return;
      if (disposing)
      {
        foreach (object obj in this.NamedValues().Values)
        {
          if (obj is IDisposable)
            (obj as IDisposable).Dispose();
        }
        this.NamedValues().Clear();
      }
      this.disposed = true;
    }

    public void Dispose() => this.DisposeCore(true);
  }
}
