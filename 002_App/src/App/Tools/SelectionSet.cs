using System;
using System.Collections.Generic;
using App.Geometry;
using Decorations;

namespace App.Tools
{
   /// <summary>
   /// Selection that adds an item only when absent and can be emptied.
   /// </summary>
   internal class SelectionSet : ItemSet
   {
      public SelectionSet (ChangeTracker context)
         : base(context)
      {
      }

      /// <summary>
      /// Adds the item if absent; true means it was added.
      /// </summary>
      public bool AddIfAbsent (IPositionable obj)
      {
         if (!base.Items().Contains(obj))
         {
            base.Items().Add(obj);
            return true;
         }
         return false;
      }

      public void Remove (IPositionable ol)
      {
         base.Items().Remove(ol);
      }

      /// <summary>
      /// Runs the action over the items the selection held before it is emptied.
      /// </summary>
      public void ClearAndForEach (Action<IPositionable> action)
      {
         List<IPositionable> list = new List<IPositionable>(base.Items());
         Clear();
         list.ForEach(action);
      }

      /// <summary>
      /// Empties the selection.
      /// </summary>
      public void Clear ()
      {
         base.Items().Clear();
      }
   }
}
