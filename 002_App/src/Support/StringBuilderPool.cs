/*
 * Keeps at most one cached StringBuilder per thread. Rent hands that builder out cleared when the
 * requested capacity is at most 360 and fits within the builder's capacity, and otherwise creates
 * a new one. Return caches any builder of capacity 360 or less, replacing the previous one.
 */
using System;
using System.Text;

namespace Support
{
  internal static class StringBuilderPool
  {
    private const int MaxCachedCapacity = 360;

    [ThreadStatic]
    private static StringBuilder? cachedInstance;

    public static StringBuilder Rent(int capacity = 16)
    {
      if (capacity <= MaxCachedCapacity)
      {
        StringBuilder? cached = StringBuilderPool.cachedInstance;
        if (cached != null && capacity <= cached.Capacity)
        {
          // The slot is emptied so the same builder is never rented twice at once.
          StringBuilderPool.cachedInstance = (StringBuilder) null;
          return cached.Clear();
        }
      }
      return new StringBuilder(capacity);
    }

    public static void Return(StringBuilder builder)
    {
      if (builder.Capacity > MaxCachedCapacity)
        return;
      StringBuilderPool.cachedInstance = builder;
    }

    public static string ToStringAndReturn(StringBuilder builder)
    {
      string str = builder.ToString();
      StringBuilderPool.Return(builder);
      return str;
    }
  }
}
