/*
 * Holds an ordered list of positionable items and answers queries over it: emptiness, first item,
 * membership, predicate tests over all or any items, and lock state. An item's lock comes from its
 * own EditsLocked flag or, for display containers, from the change tracker. Items returns the live
 * list, so derived selections add and remove through it, while the iteration helpers copy it
 * first. The static FindNearestIn scans path items for a query point. A segment within the snap
 * distance wins; otherwise the nearer free end of an open path is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Geometry;
using App.Tools;
using Behaviors;
using DorvetecTypes;

namespace Decorations
{
   internal class ItemSet
   {
      private readonly ChangeTracker changeTracker;
      /// <summary>
      /// Largest projection distance from the resolver at which a point still counts as on a
      /// segment; endpoint matches have no such limit.
      /// </summary>
      private const double SnapDistance = 10.0;
      private List<IPositionable> items = new List<IPositionable>();
      public ItemSet (ChangeTracker context)
      {
         changeTracker = context;
      }

      /// <summary>
      /// Returns the backing list itself, not a copy, so changes made through it change this set.
      /// </summary>
      public IList<IPositionable> Items ()
      {
         return items;
      }

      public bool HasItems ()
      {
         return items.Count > 0;
      }

      public bool IsSingle ()
      {
         return items.Count == 1;
      }

      /// <summary>
      /// Gives null rather than throwing when the set is empty.
      /// </summary>
      public IPositionable First ()
      {
         if (items.Count <= 0)
         {
            return null;
         }
         return items[0];
      }

      public bool Contains (IPositionable obj)
      {
         return items.Contains(obj);
      }

      public IEnumerable<object> Objects ()
      {
         return items.ConvertAll<object>((IPositionable o) => o);
      }

      public int Count ()
      {
         return items.Count;
      }

      /// <summary>
      /// Delegates to AllMatch with IsLocked, so an empty set yields false.
      /// </summary>
      public bool AllEditable ()
      {
         return AllMatch(IsLocked);
      }

      public void ForEachItem (Action<IPositionable> action)
      {
         // Copying first lets the action add or remove items without breaking the enumeration.
         List<IPositionable> list = new List<IPositionable>(items);
         list.ForEach(action);
      }

      public bool AllMatch (Predicate<IPositionable> p)
      {
         // An empty set gives false here, whereas TrueForAll alone would return true on an empty
         // list.
         if (items.Count > 0)
         {
            return items.TrueForAll(p);
         }
         return false;
      }

      public bool AnyMatch (Predicate<IPositionable> p)
      {
         return items.Any((IPositionable obj) => p(obj));
      }

      public HitInfo FindNearest (Vector3 value, CollectionState resolver)
      {
         // Only items implementing IPath take part; all others are skipped.
         return FindNearestIn(value, resolver, items.Where((IPositionable obj) => obj is IPath).OfType<IPath>());
      }

      public static HitInfo FindNearestIn (Vector3 value, CollectionState resolver, IEnumerable<IPath> isegmentables)
      {
         HitInfo result = default(HitInfo);
         // Starting at SnapDistance means a segment must be at most 10 units away to register, and
         // the <= test below lets a later segment at equal distance replace an earlier one.
         double nearestSegmentDistance = SnapDistance;
         double nearestEndDistance = double.MaxValue;
         foreach (IPath item in isegmentables)
         {
            if (item == null)
            {
               continue;
            }
            // These stay at MaxValue for a path with no segments, so neither endpoint test below
            // can pass and such a path contributes nothing.
            double startDistance = double.MaxValue;
            double endDistance = double.MaxValue;
            Vector3 start = Vector3.ZERO;
            Vector3 end = Vector3.ZERO;
            IEnumerable<Segment> segments = item.Segments;
            int segmentIndex = 0;
            foreach (Segment segment in segments)
            {
               // The start is taken from the first segment only, while the end is overwritten on
               // every pass, so after the loop it belongs to the last segment.
               if (segmentIndex == 0)
               {
                  start = segment.Start;
                  startDistance = (segment.Start - value).Length;
               }
               // The projection's Scale serves as the distance and its Offset as the hit point.
               ScaledVector projection = resolver.ProjectOntoSegment(value, segment.Start, segment.End);
               double distance = projection.Scale;
               if (distance <= nearestSegmentDistance)
               {
                  result.Path = item;
                  result.SegmentIndex = segmentIndex;
                  result.Point = projection.Offset;
                  result.Kind = HitKind.OnSegment;
                  result.Direction = Vector3.ZERO;
                  nearestSegmentDistance = distance;
               }
               endDistance = (segment.End - value).Length;
               end = segment.End;
               segmentIndex++;
            }
            // Once any segment hit exists, from this path or an earlier one, endpoints are no
            // longer considered, and closed paths have no free ends. A later path's segment hit
            // can still replace an earlier endpoint hit.
            if ((result.Path != null && result.Kind == HitKind.OnSegment) || item.Closed)
            {
               continue;
            }
            // Example: with the point 12 away from every segment (beyond SnapDistance), an open
            // path whose start is 15 away and whose end is 30 away yields AtStart, unless an
            // earlier path already had an end nearer than 15.
            if (startDistance < endDistance && startDistance < nearestEndDistance)
            {
               result.Path = item;
               // -1 marks a hit before the first segment.
               result.SegmentIndex = -1;
               result.Point = value;
               if (segments != null && segments.Any())
               {
                  // Adds the height of the path's start to the query point's own y.
                  result.Point += new Vector3(0.0, segments.First().Start.y, 0.0);
               }
               result.Direction = start;
               result.Kind = HitKind.AtStart;
               nearestEndDistance = startDistance;
            }
            else if (endDistance < nearestEndDistance)
            {
               result.Path = item;
               // After the loop segmentIndex equals the segment count, one past the last segment.
               result.SegmentIndex = segmentIndex;
               result.Point = value;
               if (segments != null && segments.Any())
               {
                  result.Point += new Vector3(0.0, segments.Last().End.y, 0.0);
               }
               result.Direction = end;
               result.Kind = HitKind.AtEnd;
               nearestEndDistance = endDistance;
            }
         }
         return result;
      }

      private bool IsLocked (IPositionable item)
      {
         // The pattern 'not false' matches EditsLocked being true.
         if (item is IDeletable2 { EditsLocked: not false })
         {
            return true;
         }
         if (item is IDisplayContainer element)
         {
            // Containers that carry no flag of their own take their lock state from the change
            // tracker.
            return changeTracker.IsLocked(element);
         }
         return false;
      }

      public enum HitKind
      {
         None = 0,
         OnSegment = 1,
         AtStart = 2,
         AtEnd = 3,
      }

      /// <summary>
      /// The default value has a null Path and Kind None, which FindNearestIn returns when nothing
      /// matched.
      /// </summary>
      public struct HitInfo
      {
         public IPath Path;
         public int SegmentIndex;
         public HitKind Kind;
         public Vector3 Point;
         /// <summary>
         /// Holds the endpoint's position for AtStart and AtEnd hits and zero for segment hits.
         /// </summary>
         public Vector3 Direction;
      }
   }
}
