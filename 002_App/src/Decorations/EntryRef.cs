/*
 * Read-only value tying a symbol instance to an integer index and a placed value, all set once by
 * the constructor.
 */
using Schedules;
using Visuals;

namespace Decorations
{
   internal struct EntryRef
   {
      public readonly SymbolInstance Owner;
      public readonly int Index;
      public readonly PlacedValue Bounds;

      public EntryRef (SymbolInstance envObject, int pointIndex, PlacedValue shape)
      {
         Owner = envObject;
         Index = pointIndex;
         Bounds = shape;
      }
   }
}
