/*
 * Provides eight drag handles around a rectangle shape lying in the XZ plane and turns handle
 * drags into size or rotation changes on that shape. Handle positions are computed on demand from
 * the shape's center, width, length and yaw, so they follow the shape without stored coordinates.
 * A drag in Hidden mode resizes by moving the dragged handle's edges in the rectangle's local
 * frame, either freely or keeping the width-to-length ratio, while Visible mode rotates the shape
 * about its center. Handles() creates the handle objects once. When a drag pushes an edge past its
 * opposite, their indices are swapped so each object then refers to the mirrored position.
 */
using System;
using System.Collections.Generic;
using App.Geometry;
using App.Tools;
using Behaviors;
using DorvetecTypes;
using Visuals;

namespace Decorations
{
   internal class RectangleHandles
   {
      private IRectangleShape shape;
      /// <summary>
      /// Either Free or Proportional, fixed at construction.
      /// </summary>
      private ResizeMode resizeMode;
      /// <summary>
      /// Anchored keeps the center in place during a resize.
      /// </summary>
      private AnchorMode anchorMode;
      /// <summary>
      /// Stays null until Handles() is first called; the index swaps in ApplyOffset run only once
      /// it exists.
      /// </summary>
      private List<IRenderableItem> handles;
      /// <summary>
      /// resizeStyle defaults to Moving, so the center shifts along with the dragged edges.
      /// </summary>
      public RectangleHandles (IRectangleShape self, ResizeMode resizeMode, AnchorMode resizeStyle = AnchorMode.Moving)
      {
         shape = self;
         this.resizeMode = resizeMode;
         anchorMode = resizeStyle;
      }

      public IRectangleShape Target ()
      {
         return shape;
      }

      /// <summary>
      /// Local layout, with x across the width and z along the length: 0, 2, 5 and 7 are corners, 1
      /// and 6 the middles of the -z and +z edges, and 3 and 4 the middles of the -x and +x edges.
      /// Any index outside 0–7 leaves the zero vector and yields the center. Example: width 4,
      /// length 2, no rotation, center at the origin gives index 7 at (2, 0, 1).
      /// </summary>
      internal Vector3 HandlePosition (int index)
      {
         Vector3 vector = Vector3.ZERO;
         switch (index)
         {
            case 0:
               vector = new Vector3((0.0 - shape.Width) / 2.0, 0.0, (0.0 - shape.Length) / 2.0);
               break;
            case 1:
               vector = new Vector3(0.0, 0.0, (0.0 - shape.Length) / 2.0);
               break;
            case 2:
               vector = new Vector3(shape.Width / 2.0, 0.0, (0.0 - shape.Length) / 2.0);
               break;
            case 3:
               vector = new Vector3((0.0 - shape.Width) / 2.0, 0.0, 0.0);
               break;
            case 4:
               vector = new Vector3(shape.Width / 2.0, 0.0, 0.0);
               break;
            case 5:
               vector = new Vector3((0.0 - shape.Width) / 2.0, 0.0, shape.Length / 2.0);
               break;
            case 6:
               vector = new Vector3(0.0, 0.0, shape.Length / 2.0);
               break;
            case 7:
               vector = new Vector3(shape.Width / 2.0, 0.0, shape.Length / 2.0);
               break;
         }
         // Rotates the local point about Y by the shape's yaw before translating it into world
         // space.
         vector = new Quaternion(shape.RectangleRotation, Vector3.UNIT_Y) * vector;
         vector += shape.Center;
         return vector;
      }

      private bool IsCorner (int index)
      {
         return index switch
         {
            0 => true,
            2 => true,
            5 => true,
            7 => true,
            _ => false,
         };
      }

      /// <summary>
      /// Returns false only when a Hidden-mode drag has no component along the axes the handle
      /// controls, so Handle.Offset skips the change notification. Every other case returns true,
      /// and modes other than Hidden and Visible change nothing.
      /// </summary>
      internal bool ApplyOffset (int index, Vector3 offset, ModeKind mode)
      {
         if (mode == ModeKind.Hidden)
         {
            // Undoes the yaw so the offset is expressed in the rectangle's own axes, matching the
            // min/max bounds below.
            offset = new Quaternion(0.0 - shape.RectangleRotation, Vector3.UNIT_Y) * offset;
            // Bounds pair the world center with local half-extents. Only their extents and
            // midpoint are used later, and ResizeTo subtracts the center again, so the result is a
            // local shift.
            double minZ = shape.Center.z - shape.Length / 2.0;
            double maxZ = shape.Center.z + shape.Length / 2.0;
            double minX = shape.Center.x - shape.Width / 2.0;
            double maxX = shape.Center.x + shape.Width / 2.0;
            switch (index)
            {
               // Corners move two edges and return false only when both components are zero; edge
               // middles move a single edge and check only that axis.
               case 0:
                  if (offset.x == 0.0 && offset.z == 0.0)
                  {
                     return false;
                  }
                  minZ += offset.z;
                  minX += offset.x;
                  break;
               case 1:
                  if (offset.z == 0.0)
                  {
                     return false;
                  }
                  minZ += offset.z;
                  break;
               case 2:
                  if (offset.x == 0.0 && offset.z == 0.0)
                  {
                     return false;
                  }
                  minZ += offset.z;
                  maxX += offset.x;
                  break;
               case 3:
                  if (offset.x == 0.0)
                  {
                     return false;
                  }
                  minX += offset.x;
                  break;
               case 4:
                  if (offset.x == 0.0)
                  {
                     return false;
                  }
                  maxX += offset.x;
                  break;
               case 5:
                  if (offset.x == 0.0 && offset.z == 0.0)
                  {
                     return false;
                  }
                  maxZ += offset.z;
                  minX += offset.x;
                  break;
               case 6:
                  if (offset.z == 0.0)
                  {
                     return false;
                  }
                  maxZ += offset.z;
                  break;
               case 7:
                  if (offset.x == 0.0 && offset.z == 0.0)
                  {
                     return false;
                  }
                  maxZ += offset.z;
                  maxX += offset.x;
                  break;
            }
            // Dragging an edge past its opposite would give a negative size, so the bounds are
            // swapped and the -z row of handles trades indices with the +z row.
            if (maxZ < minZ)
            {
               double swapZ = maxZ;
               maxZ = minZ;
               minZ = swapZ;
               if (handles != null)
               {
                  SwapHandles(0, 5);
                  SwapHandles(1, 6);
                  SwapHandles(2, 7);
               }
            }
            // The same applies for crossing in x: the -x column trades indices with the +x column.
            if (maxX < minX)
            {
               double swapX = maxX;
               maxX = minX;
               minX = swapX;
               if (handles != null)
               {
                  SwapHandles(0, 2);
                  SwapHandles(3, 4);
                  SwapHandles(5, 7);
               }
            }
            switch (resizeMode)
            {
               case ResizeMode.Free:
                  ResizeTo(minZ, maxZ, minX, maxX);
                  break;
               case ResizeMode.Proportional:
                  {
                     double width = maxX - minX;
                     double length = maxZ - minZ;
                     double widthChange = shape.Width - width;
                     double lengthChange = shape.Length - length;
                     // By default the dimension whose size changed more drives the other; for
                     // corners the larger resulting dimension drives instead.
                     bool useWidth = (Math.Abs(widthChange) > Math.Abs(lengthChange));
                     if (IsCorner(index))
                     {
                        useWidth = (Math.Abs(width) > Math.Abs(length));
                     }
                     // Example: a 4 by 2 shape dragged at corner 7 by x 2 and z 0.5 gives width 6
                     // and length 2.5. Since 6 > 2.5, width drives and length becomes 2 / 4 × 6 =
                     // 3. A zero length also forces width to drive.
                     if (length == 0.0 || useWidth)
                     {
                        length = shape.Length / shape.Width * width;
                     }
                     else
                     {
                        width = shape.Width / shape.Length * length;
                     }
                     ResizeProportional(width, length, minZ, maxZ, minX, maxX, index);
                     break;
                  }
            }
         }
         else if (mode == ModeKind.Visible)
         {
            // Rotation mode adds to the shape's yaw the turn between the center-to-handle
            // direction before and after the drag, leaving the size unchanged.
            Vector3 vector = HandlePosition(index);
            Vector3 vector2 = vector + offset;
            Vector3 normalisedCopy = (vector - shape.Center).NormalisedCopy;
            Vector3 normalisedCopy2 = (vector2 - shape.Center).NormalisedCopy;
            shape.RectangleRotation = shape.RectangleRotation + normalisedCopy.GetRotationTo(normalisedCopy2).Yaw.ValueRadians;
         }
         return true;
      }

      /// <summary>
      /// Takes local-frame bounds. The new center is their midpoint, turned into a world shift by
      /// the yaw, and the new size is their extents.
      /// </summary>
      private void ResizeTo (double minZ, double maxZ, double minX, double maxX)
      {
         Vector3 center = shape.Center;
         // Subtracting the current center leaves a shift in local coordinates with zero y, since
         // the y terms cancel.
         Vector3 shift = new Vector3((minX + maxX) / 2.0, shape.Center.y, (minZ + maxZ) / 2.0) - center;
         if (anchorMode == AnchorMode.Anchored)
         {
            // Anchored keeps the center where it is, so the size changes symmetrically around it.
            shift = Vector3.ZERO;
         }
         shift = new Quaternion(shape.RectangleRotation, Vector3.UNIT_Y) * shift;
         shape.Center = shape.Center + shift;
         shape.Width = maxX - minX;
         shape.Length = maxZ - minZ;
      }

      /// <summary>
      /// Rebuilds the bounds from the ratio-adjusted size while keeping the side or corner opposite
      /// the dragged handle fixed; edge handles center the other dimension on the current midpoint.
      /// Example: handle 7 keeps minX and minZ and sets maxX = minX + width and maxZ = minZ +
      /// length.
      /// </summary>
      private void ResizeProportional (double width, double length, double minZ, double maxZ, double minX, double maxX, int index)
      {
         double centerX = minX + (maxX - minX) / 2.0;
         double centerZ = minZ + (maxZ - minZ) / 2.0;
         switch (index)
         {
            case 0:
               minZ = maxZ - length;
               minX = maxX - width;
               break;
            case 1:
               minZ = maxZ - length;
               minX = centerX - width / 2.0;
               maxX = centerX + width / 2.0;
               break;
            case 2:
               minZ = maxZ - length;
               maxX = minX + width;
               break;
            case 3:
               minX = maxX - width;
               minZ = centerZ - length / 2.0;
               maxZ = centerZ + length / 2.0;
               break;
            case 4:
               maxX = minX + width;
               minZ = centerZ - length / 2.0;
               maxZ = centerZ + length / 2.0;
               break;
            case 5:
               maxZ = minZ + length;
               minX = maxX - width;
               break;
            case 6:
               maxZ = minZ + length;
               minX = centerX - width / 2.0;
               maxX = centerX + width / 2.0;
               break;
            case 7:
               maxZ = minZ + length;
               maxX = minX + width;
               break;
         }
         ResizeTo(minZ, maxZ, minX, maxX);
      }

      /// <summary>
      /// Swaps the index fields of the handles at two list positions, so each object then reads and
      /// drives the other's position.
      /// </summary>
      private void SwapHandles (int first, int second)
      {
         int index = ((Handle)handles[first]).index;
         ((Handle)handles[first]).index = ((Handle)handles[second]).index;
         ((Handle)handles[second]).index = index;
      }

      /// <summary>
      /// Builds the list once and returns that same list on every call, so handle objects stay the
      /// same across calls.
      /// </summary>
      public List<IRenderableItem> Handles ()
      {
         if (handles == null)
         {
            handles = new List<IRenderableItem>();
            for (int i = 0; i < 8; i++)
            {
               handles.Add(new Handle(this, i));
            }
         }
         return handles;
      }

      /// <summary>
      /// Holds only an owner and an index. Position, lock state and undo data are all read from the
      /// owner's shape when asked.
      /// </summary>
      private class Handle : IRenderableItem, IRestorable, IPositionable, IEquatable<IRenderableItem>, IDeletable2
      {
         private RectangleHandles owner;
         internal int index;

         public Handle (RectangleHandles owner, int index)
         {
            this.owner = owner;
            this.index = index;
         }

         public Vector3 Position
         {
            get
            {
               return owner.HandlePosition(index);
            }
         }

         public IDisplayContainer Parent
         {
            get
            {
               // Null when the shape is not a display container.
               return owner.shape as IDisplayContainer;
            }
         }

         /// <summary>
         /// Notifies the target's change context only when ApplyOffset reports a change.
         /// </summary>
         public void Offset (Vector3 offset, ModeKind mode)
         {
            if (owner.ApplyOffset(index, offset, mode))
            {
               owner.Target().Context.NotifyChanged(owner.Target().InteractionObject, ChangeTracker.ChangeKind.Modified, true);
            }
         }

         /// <summary>
         /// Mirrors the target's lock flag, or false when the target has none. ItemSet.IsLocked
         /// reads this, so a handle counts as locked exactly when its shape does. The setter
         /// ignores the value.
         /// </summary>
         public bool EditsLocked
         {
            get
            {
               IDeletable2 deletable = owner.Target() as IDeletable2;
               return deletable != null && deletable.EditsLocked;
            }
            set
            {
            }
         }

         /// <summary>
         /// Two handles are equal when they share the same owner and the same current index.
         /// </summary>
         public bool Equals (IRenderableItem other)
         {
            Handle handle = other as Handle;
            return handle != null && handle.owner == owner && handle.index == index;
         }

         public override bool Equals (object obj)
         {
            return Equals(obj as IRenderableItem);
         }

         public override int GetHashCode ()
         {
            return index.GetHashCode() ^ owner.GetHashCode();
         }

         /// <summary>
         /// The undo snapshot is the whole shape size from ISizeable, or null for shapes without
         /// it; RestoreTo applies such a snapshot back.
         /// </summary>
         public object GetRestoreData ()
         {
            ISizeable sizeable = owner.Target() as ISizeable;
            if (sizeable != null)
            {
               return sizeable.GetSize();
            }
            return null;
         }

         public void RestoreTo (object data)
         {
            ISizeable sizeable = owner.Target() as ISizeable;
            if (sizeable != null)
            {
               sizeable.SetSize(data);
            }
         }
      }

      /// <summary>
      /// Proportional keeps the shape's width-to-length ratio while resizing.
      /// </summary>
      public enum ResizeMode
      {
         Free = 0,
         Proportional = 1,
      }

      public enum AnchorMode
      {
         Moving = 0,
         Anchored = 1,
      }
   }
}
