using System;
using System.Collections.Generic;
using App.Geometry;
using Decorations;

namespace App.Tools
{
   /// <summary>
   /// Selection variant whose members hide the base ones with different behaviour.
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
      public new void ForEachItem (Action<IPositionable> action)
      {
         List<IPositionable> list = new List<IPositionable>(base.Items());
         Items();
         list.ForEach(action);
      }

      /// <summary>
      /// Empties the selection, unlike the base Items which returns the list.
      /// </summary>
      public new void Items ()
      {
         base.Items().Clear();
      }
   }
}
