/*
 * Positions the display objects shown for the items in a queue entity, either spaced along a path
 * or at point offsets, and keeps those displays alive between calls so they can be reused.
 * PlaceQueue gathers the queue's items and chooses one of three placement routines by alignment
 * type. Each routine takes displays from GetOrCreateDisplay and ticks the placed item off a list.
 * Displays that end up unused are then released. The displaysByObject map holds every live
 * display, and queueSlots remembers slot assignments for the keep-in-place mode. ReleaseAll,
 * Contains, FindNode and AllNodes query or clear that same map.
 */
namespace Decorations
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using App.Geometry;
    using Behaviors;
    using Expressions;
    using Expressions2;
    using ModelElements;
    using Storage;
    using Textures;
    using Visuals;
    using DorvetecTypes;

    /// <summary>
    /// Owns the displays for one queue across repeated PlaceQueue calls, so it should stay with
    /// that queue rather than be recreated on every update.
    /// </summary>
    class AlignmentPlacer
    {
        #region Fields
        /// <summary>
        /// Item held in each point slot after the last keep-in-place pass, indexed like the label
        /// offsets. Only AlignedPointsKeepObjectsInPlace reads or replaces it, and a null entry
        /// marks a free slot.
        /// </summary>
        private ObjectRunSpace[] queueSlots;
        /// <summary>
        /// One display per occurrence of an item in the queue: an item queued twice has two
        /// entries. GetOrCreateDisplay hands them out in list order, so the unused ones always sit
        /// at the tail of each list.
        /// </summary>
        private Dictionary<ObjectRunSpace, List<DisplayHost>> displaysByObject = new Dictionary<ObjectRunSpace, List<DisplayHost>>();

        #endregion
        #region Methods

        /// <summary>
        /// Runs one placement pass: reuses or creates a display for each shown item, positions and
        /// orients it, and releases whatever displays were not used this time.
        /// </summary>
        public void PlaceQueue (EntityKind queue, List<Vector3> labelOffsetList, List<Vector3> cameraOffsetList,
            Vector3 scale, Vector3 pathStart, Vector3 pathEnd,
            ActiveVisual.AlignmentType alignmentType, ActiveVisual.Options options, ChangeTracker context, DisplayGroup renderRotation,
            ContextStack objectRenderer, Predicate<ObjectRunSpace> hideObjectPred,
            Func<ObjectRunSpace, Direction3D, Quaternion?> orientationFunc)
        {
            // Nothing is placed or released when there is no queue or the context is not a
            // NetworkModelView, so existing displays stay as they were.
            if (queue == null) return;
            if (!(context is NetworkModelView)) return;

            // Adds each item once per display it owns. Each placement routine removes one entry
            // per item it places, so the entries left over count the surplus displays.
            List<ObjectRunSpace> visibleObjectList = new List<ObjectRunSpace>();
            foreach (KeyValuePair<ObjectRunSpace, List<DisplayHost>> keyValuePair in displaysByObject)
            {
                for (int i = 0; i < keyValuePair.Value.Count; i++)
                {
                    visibleObjectList.Add(keyValuePair.Key);
                }
            }

            // Items rejected by hideObjectPred get no display in this pass, so their existing
            // displays are released at the end.
            List<ObjectRunSpace> insertedObjectList = new List<ObjectRunSpace>();
            queue.AddInsertedObjectsToList(insertedObjectList);
            if (hideObjectPred != null)
            {
                insertedObjectList.RemoveAll(hideObjectPred);
            }

            ObjectRunSpace element = queue.GetRunSpace() as ObjectRunSpace;

            // Any alignment type not listed here places nothing, which leaves every existing
            // display in the leftover list to be released.
            if (alignmentType == ActiveVisual.AlignmentType.None || alignmentType == ActiveVisual.AlignmentType.Inline)
            {
                AlignedElements(element, insertedObjectList,
                    labelOffsetList, cameraOffsetList, scale, pathStart, pathEnd,
                    alignmentType, visibleObjectList, context, renderRotation, objectRenderer, orientationFunc);
            }
            else if (alignmentType == ActiveVisual.AlignmentType.Point || alignmentType == ActiveVisual.AlignmentType.OrientedPoint)
            {
                if ((options & ActiveVisual.Options.KeepInPlace) == ActiveVisual.Options.KeepInPlace)
                {
                    AlignedPointsKeepObjectsInPlace(element, insertedObjectList,
                        labelOffsetList, cameraOffsetList, scale, alignmentType, visibleObjectList, context, renderRotation, objectRenderer, orientationFunc);
                }
                else
                {
                    AlignedPointsForceOrientationToKeepObjectsInPosition(element, insertedObjectList,
                        labelOffsetList, cameraOffsetList, scale, alignmentType, visibleObjectList, context, renderRotation,
                        objectRenderer, orientationFunc);
                }
            }

            // Trims one display per leftover entry from the tail of the list. Example: item A had
            // two displays and was placed once; one A entry remains, so A's second display is
            // released and its first is kept.
            foreach (ObjectRunSpace entityObject in visibleObjectList)
            {
                List<DisplayHost> inserterObjectList = displaysByObject[entityObject];
                inserterObjectList[inserterObjectList.Count - 1].ReleaseGraphics();
                inserterObjectList.RemoveAt(inserterObjectList.Count - 1);
                // An empty list is removed so FindNode's direct lookup never indexes into an empty
                // list.
                if (inserterObjectList.Count == 0)
                {
                    displaysByObject.Remove(entityObject);
                }
            }
        }

        /// <summary>
        /// Spreads items along a path built from the label offsets, or from pathStart to pathEnd
        /// when there are none. For Inline each item faces along the path, and for None each item
        /// faces +X.
        /// </summary>
        private void AlignedElements(
            ObjectRunSpace elementEntity,
            IEnumerable<ObjectRunSpace> insertedEntities,
            List<Vector3> labelOffsets,
            List<Vector3> cameraOffsets,
            Vector3 scale,
            Vector3 pathStart,
            Vector3 pathEnd,
            ActiveVisual.AlignmentType alignmentType,
            List<ObjectRunSpace> visibleObjectList,
            ChangeTracker context,
            DisplayGroup renderRotation,
            ContextStack objectRenderer,
            Func<ObjectRunSpace, Direction3D, Quaternion?> orientationFunc)
        {
            // Tracks how many displays each item has used in this pass, so duplicate items get
            // separate displays.
            Dictionary<ObjectRunSpace, int> objectIndexMap = new Dictionary<ObjectRunSpace, int>();
            PathSampler pointsBounds = null;

            if (labelOffsets != null)
            {
                pointsBounds = new PathSampler(labelOffsets, false);
            }
            else
            {
                pointsBounds = new PathSampler(pathStart, pathEnd, false);
            }

            foreach (ObjectRunSpace insertedEntity in insertedEntities)
            {
                if (insertedEntity == null) continue;

                // Samples the path at the distance given by the item's own SizeLength().
                PathSampler.PathSample? bounds = pointsBounds.SampleAbsolute(insertedEntity.SizeLength());
                // A failed sample ends the pass for this item and for every item after it. Their
                // entries stay in visibleObjectList, so PlaceQueue releases their displays.
                if (bounds == null)
                {
                    return;
                }

                DisplayHost v = GetOrCreateDisplay(elementEntity, insertedEntity, objectIndexMap, context as NetworkModelView, renderRotation);
                if (v.GetPrimaryDisplay() != null)
                {
                    ((IVisualTransform)v.GetPrimaryDisplay()).MoveTo(bounds.Value.GetPosition() / scale);

                    // The direction handed to orientationFunc matches the default orientation
                    // below: +X for None and the path direction for Inline.
                    Quaternion? custom = null;
                    if (orientationFunc != null)
                    {
                        Vector3 facingDirection = Vector3.UNIT_X; // None
                        switch (alignmentType)
                        {
                            case ActiveVisual.AlignmentType.None:
                                facingDirection = Vector3.UNIT_X;
                                break;
                            case ActiveVisual.AlignmentType.Inline:
                                facingDirection = bounds.Value.GetDirection();
                                break;
                        }

                        custom = orientationFunc?.Invoke(insertedEntity, new Direction3D(facingDirection));
                    }

                    // A custom orientation is pre-multiplied by the inverse of the group's
                    // LinkEndpoint rotation (identity with no group), so mount * (unmount *
                    // custom) equals the custom orientation.
                    if (custom != null)
                    {
                        Quaternion mount = renderRotation != null ? renderRotation.LinkEndpoint() : Quaternion.IDENTITY;
                        Quaternion unmount = mount.Inverse();
                        v.GetPrimaryDisplay().SetOrientation(unmount * custom.Value);
                    }
                    else
                    {

                        switch (alignmentType)
                        {
                            case ActiveVisual.AlignmentType.None:
                                v.GetPrimaryDisplay().SetOrientation(Quaternion.UprightOrientationFromDirection(Vector3.UNIT_X));
                                break;
                            case ActiveVisual.AlignmentType.Inline:
                                v.GetPrimaryDisplay().SetOrientation(bounds.Value.GetOrientation());
                                break;
                            default:
                                break;
                        }
                    }
                }

                // The display is updated even when it has no primary display, so it still receives
                // the current context and scale.
                v.UpdateDisplay(context.Display, context, scale, null, renderRotation, elementEntity, objectRenderer);

                // Removes one entry for this item, marking one of its displays as used in this
                // pass.
                visibleObjectList.Remove(insertedEntity);
            }
        }

        /// <summary>
        /// Moves one display to a point offset and orients it. Point faces along the first camera
        /// offset, and OrientedPoint faces along the camera offset at the same index as the slot.
        /// </summary>
        private void PlaceAtPoint(DisplayHost v, ActiveVisual.AlignmentType alignmentType, Vector3 position, List<Vector3> cameraOffsets, int index,
            Vector3 scale, ObjectRunSpace insertedEntity, DisplayGroup renderRotation,
            Func<ObjectRunSpace, Direction3D, Quaternion?> orientationFunc)
        {
            ((IVisualTransform)v.GetPrimaryDisplay()).MoveTo(position / scale);

            Vector3 facingDirection = Vector3.ZERO;
            switch (alignmentType)
            {
                case ActiveVisual.AlignmentType.Point:
                    if (cameraOffsets != null && cameraOffsets.Count > 0)
                    {
                        facingDirection = cameraOffsets[0].NormalisedCopy;
                    }
                    break;
                case ActiveVisual.AlignmentType.OrientedPoint:
                    if (cameraOffsets != null && index < cameraOffsets.Count)
                    {
                        facingDirection = cameraOffsets[index].NormalisedCopy;
                    }
                    break;
            }

            // Falls back to +X when no camera offset applies or the chosen offset has zero length,
            // so the upright orientation always gets a usable direction.
            if (facingDirection.IsZeroLength)
            {
                facingDirection = Vector3.UNIT_X;
            }

            Quaternion? custom = null;
            // Same mount cancellation as in AlignedElements; without orientationFunc the upright
            // orientation from facingDirection is used.
            if (orientationFunc != null)
            {
                Quaternion mount = renderRotation != null ? renderRotation.LinkEndpoint() : Quaternion.IDENTITY;
                Quaternion unmount = mount.Inverse();

                custom = orientationFunc?.Invoke(insertedEntity, new Direction3D(facingDirection));

                if (custom != null)
                {
                    custom = unmount * custom.Value;
                }
            }
            v.GetPrimaryDisplay().SetOrientation(custom ?? Quaternion.UprightOrientationFromDirection(facingDirection));
        }

        /// <summary>
        /// Puts the nth non-null item at the nth label offset with no regard to earlier positions.
        /// Items beyond the offset count are not shown, and with no offsets every item sits at the
        /// origin.
        /// </summary>
        private void AlignedPointsForceOrientationToKeepObjectsInPosition(
            ObjectRunSpace elementEntity,
            IEnumerable<ObjectRunSpace> insertedEntities,
            List<Vector3> labelOffsets,
            List<Vector3> cameraOffsets,
            Vector3 scale,
            ActiveVisual.AlignmentType alignmentType,
            List<ObjectRunSpace> visibleObjectList,
            ChangeTracker context,
            DisplayGroup renderRotation,
            ContextStack objectRenderer,
            Func<ObjectRunSpace, Direction3D, Quaternion?> orientationFunc)
        {
            Dictionary<ObjectRunSpace, int> objectIndexMap = new Dictionary<ObjectRunSpace, int>();
            // Counts only non-null items, so null entries do not consume an offset.
            int toIndex = 0;
            foreach (ObjectRunSpace insertedEntity in insertedEntities)
            {
                if (insertedEntity == null) continue;

                // Stops once all offsets are used. Example: with three offsets and five items, the
                // last two get no display this pass, and any displays they had are released.
                if (labelOffsets != null)
                {
                    if (toIndex >= labelOffsets.Count)
                    {
                        return;
                    }
                }

                DisplayHost v = GetOrCreateDisplay(elementEntity, insertedEntity, objectIndexMap, context as NetworkModelView, renderRotation);
                if (v.GetPrimaryDisplay() != null)
                {
                    Vector3 position = Vector3.ZERO;
                    int index = toIndex;
                    if (labelOffsets != null && toIndex < labelOffsets.Count)
                    {
                        position = labelOffsets[toIndex];
                    }

                    PlaceAtPoint(v, alignmentType, position, cameraOffsets, index, scale, insertedEntity, renderRotation, orientationFunc);
                }

                // toIndex advances even when the display has no primary display, so later items
                // still land on their own offsets.
                v.UpdateDisplay(context.Display, context, scale, null, renderRotation, elementEntity, objectRenderer);

                toIndex++;
                visibleObjectList.Remove(insertedEntity);
            }
        }

        /// <summary>
        /// Keeps each item that was already shown at the same slot it held in the last pass, then
        /// fills the empty slots with new items in queue order. This limits how much labels move
        /// when items join or leave.
        /// </summary>
        private void AlignedPointsKeepObjectsInPlace(
            ObjectRunSpace elementEntity,
            IEnumerable<ObjectRunSpace> insertedEntities,
            List<Vector3> labelOffsets,
            List<Vector3> cameraOffsets,
            Vector3 scale,
            ActiveVisual.AlignmentType alignmentType,
            List<ObjectRunSpace> visibleObjectList,
            ChangeTracker context,
            DisplayGroup renderRotation,
            ContextStack objectRenderer,
            Func<ObjectRunSpace, Direction3D, Quaternion?> orientationFunc)
        {
            Dictionary<ObjectRunSpace, int> objectIndexMap = new Dictionary<ObjectRunSpace, int>();

            // Move the objects that were already in the queue to wherever their new destination is,
            // with the postulate that queue has been repositioned by one new object.
            // This should minimize the need to change label orientations.
            ObjectRunSpace[] previousSlots = queueSlots;
            // Always reinitialize end-of-queue objects to null.
            // When they are deleted and later replaced with new objects, the end-of-queue
            // objects need to stop being rendered.
            if (labelOffsets == null)
            {
                // With no offsets, every item sits at the origin.
                labelOffsets = Enumerable.Repeat(Vector3.ZERO, insertedEntities.Count()).ToList();
            }
            // New slot array sized to the current offsets. Previous slots at or beyond this length
            // are dropped.
            queueSlots = new ObjectRunSpace[labelOffsets.Count];
            // A mutable copy from which placed items are removed. What remains afterwards are the
            // items that still need a slot.
            List<ObjectRunSpace> queueObjectsToMove = new List<ObjectRunSpace>(insertedEntities);

            if (previousSlots != null)
            {
                for (int i = 0; i < previousSlots.Length; i++)
                {
                    ObjectRunSpace entityObject = previousSlots[i];
                    // Contains and Remove match one occurrence per previous slot, so an item
                    // queued twice can keep two slots.
                    if (queueObjectsToMove.Contains(entityObject))
                    {
                        // An item whose previous slot no longer exists is still removed from the
                        // move list below. It gets no slot this pass, so its display is released.
                        if (i < labelOffsets.Count)
                        {
                            DisplayHost v = GetOrCreateDisplay(elementEntity, entityObject, objectIndexMap, context as NetworkModelView, renderRotation);
                            if (v.GetPrimaryDisplay() != null)
                            {
                                PlaceAtPoint(v, alignmentType, labelOffsets[i], cameraOffsets, i, scale, entityObject, renderRotation, orientationFunc);
                            }
                            v.UpdateDisplay(context.Display, context, scale, null, renderRotation, elementEntity, objectRenderer);
                            visibleObjectList.Remove(entityObject);
                            queueSlots[i] = entityObject;
                        }
                        queueObjectsToMove.Remove(entityObject);
                    }
                }
            }

            // Example: previous slots [A, B, C] and queue [B, C, D] leave slot 0 free; B and C
            // keep slots 1 and 2, and D takes slot 0.
            foreach (ObjectRunSpace entityObject in queueObjectsToMove)
            {
                if (entityObject != null)
                {
                    // With every slot taken, the remaining items get no display and their existing
                    // displays are released by PlaceQueue.
                    if (queueSlots.Count(e => e == null) == 0)
                    {
                        return;
                    }

                    DisplayHost v = GetOrCreateDisplay(elementEntity, entityObject, objectIndexMap, context as NetworkModelView, renderRotation);
                    // First free slot; the check above guarantees one exists.
                    int index = Array.FindIndex(queueSlots, e => e == null);
                    if (v.GetPrimaryDisplay() != null)
                    {
                        ((IVisualTransform)v.GetPrimaryDisplay()).MoveTo(labelOffsets[index] / scale);

                        Quaternion? custom = null;
                        if (orientationFunc != null)
                        {
                            Vector3 facingDirection = Vector3.UNIT_X;
                            switch (alignmentType)
                            {
                                case ActiveVisual.AlignmentType.Point:
                                    if (cameraOffsets != null && cameraOffsets.Count > 0)
                                    {
                                        facingDirection = cameraOffsets[0].NormalisedCopy;
                                    }

                                    break;
                                case ActiveVisual.AlignmentType.OrientedPoint:
                                    if (cameraOffsets != null && index < cameraOffsets.Count)
                                    {
                                        facingDirection = cameraOffsets[index].NormalisedCopy;
                                    }

                                    break;
                            }

                            custom = orientationFunc?.Invoke(entityObject, new Direction3D(facingDirection));
                        }
                        
                        // Unlike PlaceAtPoint, when there is no custom orientation and no camera
                        // offset applies, the orientation is left as it was, with no +X fallback.
                        if (custom != null)
                        {
                            Quaternion mount = renderRotation != null ? renderRotation.LinkEndpoint() : Quaternion.IDENTITY;
                            Quaternion unmount = mount.Inverse();
                            v.GetPrimaryDisplay().SetOrientation(unmount * custom.Value);
                        }
                        else
                        {

                            switch (alignmentType)
                            {
                                case ActiveVisual.AlignmentType.Point:
                                    if (cameraOffsets != null && cameraOffsets.Count > 0)
                                    {
                                        v.GetPrimaryDisplay().SetOrientation(Quaternion.UprightOrientationFromDirection(cameraOffsets[0].NormalisedCopy));
                                    }
                                    break;
                                case ActiveVisual.AlignmentType.OrientedPoint:
                                    if (cameraOffsets != null && index < cameraOffsets.Count)
                                    {
                                        v.GetPrimaryDisplay().SetOrientation(Quaternion.UprightOrientationFromDirection(cameraOffsets[index].NormalisedCopy));
                                        
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    v.UpdateDisplay(context.Display, context, scale, null, renderRotation, elementEntity, objectRenderer);

                    visibleObjectList.Remove(entityObject);
                    // Marks the slot as taken, so the next item gets the next free slot and the
                    // next pass can keep this item here.
                    queueSlots[index] = entityObject;
                }
            }
        }

        /// <summary>
        /// Returns the next display for an item in this pass. The nth request for an item gets its
        /// nth stored display, and a new display is created and appended when the list runs out.
        /// </summary>
        private DisplayHost GetOrCreateDisplay (ObjectRunSpace elementEntity, ObjectRunSpace insertedEntity, Dictionary<ObjectRunSpace, int> objectIndexMap, NetworkModelView context, DisplayGroup renderRotation)
        {
            List<DisplayHost> inserterObjectList = null;
            if (!displaysByObject.TryGetValue (insertedEntity, out inserterObjectList))
            {
                inserterObjectList = new List<DisplayHost> ();
                displaysByObject[insertedEntity] = inserterObjectList;
            }

            // A missing entry leaves objectIndex at 0, so an item's first request in a pass starts
            // at the head of its list.
            int objectIndex = 0;
            objectIndexMap.TryGetValue (insertedEntity, out objectIndex);
            DisplayHost v = null;
            // Example: A already has one display and is queued twice. The first request reuses
            // index 0 and the map becomes 1. The second finds Count 1 equal to the index, so it
            // creates a second display and the map becomes 2.
            if (inserterObjectList.Count == objectIndex)
            {
                v = new DisplayHost (insertedEntity.ElementDefinition as IExportContext2, context.Display, context, insertedEntity, renderRotation, null, context.ResolveView, false);
                inserterObjectList.Add (v);
                objectIndexMap[insertedEntity] = objectIndex + 1;
            }
            else
            {
                v = inserterObjectList[objectIndex];
                objectIndex++;
                objectIndexMap[insertedEntity] = objectIndex;
            }

            return v;
        }

        /// <summary>
        /// Releases the graphics of every display and empties the map. queueSlots is not changed
        /// here.
        /// </summary>
        public void ReleaseAll()
        {
            foreach (List<DisplayHost> list in this.displaysByObject.Values)
            {
                foreach (DisplayHost display in list)
                {
                    display.ReleaseGraphics();
                }
            }
            this.displaysByObject.Clear();
        }

        /// <summary>
        /// Checks only each display's primary display, not any nested displays.
        /// </summary>
        public bool Contains (IVisualTransform renderedObject)
        {
            foreach (List<DisplayHost> list in this.displaysByObject.Values)
            {
                foreach (DisplayHost display in list)
                {
                    // Casting both sides to object forces a reference comparison, so any
                    // overloaded equality on the display types is bypassed.
                    if ((object)display.GetPrimaryDisplay () == (object)renderedObject)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for the display of an agent. A direct key hit returns the primary display of that
        /// item's first display, and otherwise each display is asked in turn and the first match is
        /// returned.
        /// </summary>
        internal IVisualTransform FindNode (PopulationAgent entityObject)
        {
            List<DisplayHost> displays = null;
            if (this.displaysByObject.TryGetValue ((ObjectRunSpace)entityObject, out displays))
            {
                return displays[0].GetPrimaryDisplay ();
            }
            // Covers agents that are not keys themselves but are shown inside some item's display.
            foreach (List<DisplayHost> list in this.displaysByObject.Values)
            {
                foreach (DisplayHost display in list)
                {
                    IVisualTransform found = display.FindDisplayForAgent (entityObject);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Flattens the top-level displays of every stored display.
        /// </summary>
        public IEnumerable<IVisualTransform> AllNodes ()
        {
            // The query runs lazily on each enumeration, so it sees the map as it stands then.
            // Changing displaysByObject while enumerating makes the dictionary enumerator throw.
            return this.displaysByObject.Values.SelectMany (list => list.SelectMany (display => display.GetTopLevelDisplays ()));
        }
        #endregion
    }
}
