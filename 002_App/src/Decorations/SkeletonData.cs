/*
 * Holds a bone hierarchy as parallel arrays indexed by bone id (parent id, name and local binding
 * position), together with the animation clips that drive it. Global and skinning transforms are
 * found by composing each bone with its chain of parents. Animation edits replace the clips array
 * and drop the name cache that FindAnimation rebuilds on demand. CreateSubset derives a smaller
 * skeleton with renumbered bones and re-expressed binding positions. WriteXml and ReadXml
 * round-trip the hierarchy and clips, and reading detaches out-of-range or cyclic parent links so
 * the recursive parent walk ends at a root.
 */
using System.Collections.Generic;
using System.Linq;
using App.Geometry;
using App.Tools;
using Xml;

namespace Decorations
{
    internal class SkeletonData
    {
        /// <summary>
        /// Parent id of a root bone. A missing ParentId is read as -1, and (ushort)-1 is 65535,
        /// which is this value.
        /// </summary>
        private const ushort NoParent = ushort.MaxValue;

        /// <summary>
        /// parentIds[i] holds bone i's parent index or NoParent. boneNames and bindingPositions use
        /// the same indexing. Binding positions are local to the parent, since GetGlobalPosition
        /// composes them down the chain.
        /// </summary>
        private ushort[] parentIds;

        private string[] boneNames;

        private DorvetecTypes.SkeletonBonePosition[] bindingPositions;
        private AnimationClip[] animations;
        /// <summary>
        /// Name lookup built lazily by FindAnimation. AddAnimation, RemoveAnimation and ReadXml set
        /// it to null so that it is rebuilt from the current clips.
        /// </summary>
        private Dictionary<string, AnimationClip> animationsByName;

        /// <summary>
        /// Used by Read, which fills the fields through ReadXml.
        /// </summary>
        private SkeletonData()
        {
        }

        public SkeletonData(ushort[] parentIds, string[] boneNames, DorvetecTypes.SkeletonBonePosition[] bindingPositions, AnimationClip[] animations)
        {
            this.parentIds = parentIds;
            this.boneNames = boneNames;
            this.bindingPositions = bindingPositions;
            this.animations = animations;
        }

        public ushort[] ParentIds
        {
            get
            {
                return this.parentIds;
            }
        }

        public string[] BoneNames
        {
            get
            {
                return this.boneNames;
            }
        }

        public DorvetecTypes.SkeletonBonePosition[] BindingPositions
        {
            get
            {
                return this.bindingPositions;
            }
        }

        public AnimationClip[] Animations
        {
            get
            {
                return this.animations;
            }
        }

        public void AddAnimation(AnimationClip animation, DorvetecTypes.SkeletonBonePosition[] sourceBindingPositions)
        {
            // The caller's clip is changed in place: it is retargeted from its source binding pose
            // to this skeleton's, and may be renamed.
            animation.Retarget(sourceBindingPositions, BindingPositions);
            var list = this.animations.ToList();
            var suffix = 1;
            var baseName = animation.Name;
            // Appends _1, _2 and so on to the original name until no clip shares it. With Walk and
            // Walk_1 present, an added Walk is tried as Walk, then Walk_1, and ends as Walk_2.
            while (list.Any((AnimationClip existing) => existing.Name == animation.Name))
            {
                animation.Name = baseName + "_" + suffix;
                suffix++;
            }
            list.Add(animation);
            this.animations = list.ToArray();
            this.animationsByName = null;
        }

        public void RemoveAnimation(AnimationClip animation)
        {
            var list = this.animations.ToList();
            // List.Remove drops only the first matching entry. A clip not in the list leaves the
            // contents unchanged.
            list.Remove(animation);
            this.animations = list.ToArray();
            this.animationsByName = null;
        }

        /// <summary>
        /// Clips named in names come first, in that order. Unknown names are skipped, and unmatched
        /// clips follow in their previous order. With clips A, B, C and names C, X, A, the result
        /// is C, A, B.
        /// </summary>
        public void ReorderAnimations(string[] names)
        {
            var remaining = this.animations.ToList();
            List<AnimationClip> ordered = new List<AnimationClip>();
            foreach (var name in names)
            {
                var match = remaining.FirstOrDefault((AnimationClip candidate) => candidate.Name == name);
                if (match != null)
                {
                    remaining.Remove(match);
                    ordered.Add(match);
                }
            }
            ordered.AddRange(remaining);
            this.animations = ordered.ToArray();
        }

        /// <summary>
        /// Replaces the binding pose without touching the clips. To keep the clips consistent, call
        /// RebindAnimations with the new positions first, since it retargets from the current
        /// BindingPositions.
        /// </summary>
        public void SetBindingPositions(DorvetecTypes.SkeletonBonePosition[] positions)
        {
            this.bindingPositions = positions;
        }

        public DorvetecTypes.Matrix4[] ComputeSkinningMatrices(DorvetecTypes.SkeletonBonePosition[] positions)
        {
            // Null input returns null. Each matrix is current * inverse(bind), built from the
            // global poses of that bone. positions is indexed like the bone arrays and must not be
            // longer than them.
            DorvetecTypes.Matrix4[] matrices = null;
            if (positions != null)
            {
                DorvetecTypes.SkeletonBonePosition[] bindGlobals = positions.Select((DorvetecTypes.SkeletonBonePosition position, int index) => SkeletonData.GetGlobalPosition(
                index, this.ParentIds, this.BindingPositions)).ToArray();
                var currentGlobals = positions.Select((DorvetecTypes.SkeletonBonePosition position, int index) => SkeletonData.GetGlobalPosition(
                index, this.ParentIds, positions)).ToArray();
                matrices = new DorvetecTypes.Matrix4[positions.Length];
                for (var bone = 0; bone < matrices.Length; bone++)
                {
                    DorvetecTypes.Matrix4 current = new DorvetecTypes.Matrix4();
                    current.MakeTransform(currentGlobals[bone].Position, currentGlobals[bone].Scale, currentGlobals[bone].Orientation);
                    DorvetecTypes.Matrix4 bind = new DorvetecTypes.Matrix4();
                    bind.MakeTransform(bindGlobals[bone].Position, bindGlobals[bone].Scale, bindGlobals[bone].Orientation);
                    matrices[bone] = current * bind.Inverse();
                }
            }
            return matrices;
        }

        internal static DorvetecTypes.SkeletonBonePosition Combine(
        DorvetecTypes.SkeletonBonePosition local, DorvetecTypes.SkeletonBonePosition parent)
        {
            // The result applies the local transform first and then the parent's, as parentMatrix
            // * localMatrix.
            DorvetecTypes.Matrix4 parentMatrix = parent.ToMatrixTransform();
            DorvetecTypes.Matrix4 localMatrix = local.ToMatrixTransform();
            return DorvetecTypes.SkeletonBonePosition.FromMatrixTransform(
            parentMatrix * localMatrix);
        }

        private static DorvetecTypes.SkeletonBonePosition GetGlobalPosition(
        int index, ushort[] parents, DorvetecTypes.SkeletonBonePosition[] positions)
        {
            // Recurses to the root. A root's global position is a copy of its own; any other
            // bone's is its parent's global position * its local one. The parent chain must be
            // acyclic and in range, and the recursion depth equals the bone's depth.
            DorvetecTypes.SkeletonBonePosition position = positions[index];
            var parentId = parents[index];
            if (parentId == NoParent)
            {
                return new DorvetecTypes.SkeletonBonePosition
                {
                    Orientation = position.Orientation,
                    Position = position.Position,
                    Scale = position.Scale
                };
            }
            return SkeletonData.GetGlobalPosition(parentId, parents, positions) * position;
        }

        internal void RebindAnimations(DorvetecTypes.SkeletonBonePosition[] newBindingPositions)
        {
            // Retargets each clip from the current binding pose to the new one. It does not store
            // the new positions; SetBindingPositions does that.
            foreach (var animation in Animations)
            {
                animation.Retarget(BindingPositions, newBindingPositions);
            }
        }

        internal SkeletonData CreateSubset(HashSet<ushort> keptBones, out Dictionary<ushort, ushort> indexMap)
        {
            // Kept bones are renumbered in ascending old-id order. indexMap sends old ids to
            // 0..n-1, and oldIndexByNew is its inverse.
            var sortedBones = keptBones.OrderBy((ushort bone) => bone).ToArray();
            var newIndexByOld = sortedBones.Select((ushort bone, int index) => new IndexMapping<ushort, ushort>(
            bone, (ushort)index)).ToDictionary((IndexMapping<ushort, ushort> entry) => entry.OldIndex,
            (IndexMapping<ushort, ushort> entry) => entry.NewIndex);
            indexMap = newIndexByOld;
            var oldIndexByNew = new ushort[newIndexByOld.Count];
            foreach (var pair in newIndexByOld)
            {
                oldIndexByNew[pair.Value] = pair.Key;
            }
            // A kept bone whose parent was dropped is attached to its nearest kept ancestor, or
            // becomes a root. For the chain 0 <- 1 <- 2 with {0, 2} kept, old bone 2 becomes new
            // bone 1 and, skipping bone 1, gets new parent 0.
            var newParentIds = oldIndexByNew.Select((ushort oldIndex) =>
            {
                var parent = this.ParentIds[oldIndex];
                while (parent != NoParent && !newIndexByOld.ContainsKey(parent))
                {
                    parent = this.ParentIds[parent];
                }
                return parent == NoParent ? NoParent : newIndexByOld[parent];
            }).ToArray();
            string[] newBoneNames = oldIndexByNew.Select((ushort oldIndex) => this.BoneNames[oldIndex]).ToArray();
            // Binding positions come from the global poses of the full skeleton. Each kept bone's
            // global pose is divided by its new parent's global pose, and roots keep their global
            // pose as their local one.
            var globalPositions = BindingPositions.Select((DorvetecTypes.SkeletonBonePosition position, int index) =>
            SkeletonData.GetGlobalPosition(index, this.ParentIds, this.BindingPositions)).ToArray();
            var keptGlobalPositions = oldIndexByNew.Select((ushort oldIndex) => globalPositions[oldIndex]).ToArray();
            var newBindingPositions = keptGlobalPositions.Select((DorvetecTypes.SkeletonBonePosition position, int index) =>
            {
                var parent = newParentIds[index];
                if (parent == NoParent)
                {
                    return position;
                }
                return position / keptGlobalPositions[parent];
            }).ToArray();
            // Each clip gets its own subset, built from the old ids and both parent arrays.
            var newAnimations = this.animations.Select((AnimationClip animation) => animation.CreateSubset(
            oldIndexByNew, this.ParentIds, newParentIds)).ToArray();
            return new SkeletonData(newParentIds, newBoneNames, newBindingPositions, newAnimations);
        }

        public AnimationClip FindAnimation(string name)
        {
            // Built on the first lookup from the current clips. With duplicate names, the later
            // clip wins. A name with no clip returns null.
            if (animationsByName == null)
            {
                animationsByName = new Dictionary<string, AnimationClip>();
                foreach (var animation in animations)
                {
                    animationsByName[animation.Name] = animation;
                }
            }
            var found = default(AnimationClip);
            if (animationsByName.TryGetValue(name, out found))
            {
                return found;
            }
            return default(AnimationClip);
        }

        public void WriteXml(string basePath, System.Xml.XmlWriter writer, SymbolExportWriter context)
        {
            writer.WriteStartElement("SkeletonData");
            writer.WriteStartElement("Skeleton");
            writer.WriteStartElement("Bones");
            // Writes one Bone element per entry of parentIds, so bindingPositions must be at least
            // as long. A root's ParentId is written as 65535, which reads back as NoParent. A
            // blank or missing name is left out.
            for (var bone = 0; bone < parentIds.Length; bone++)
            {
                writer.WriteStartElement("Bone");
                XmlFormatter.WriteIntAttributeIfChanged(writer, "Id", bone, -100);
                if (boneNames != null && bone < boneNames.Length && !System.String.IsNullOrWhiteSpace(boneNames[bone]))
                {
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", boneNames[bone]);
                }
                XmlFormatter.WriteIntAttributeIfChanged(writer, "ParentId", parentIds[bone], -100);
                writer.WriteStartElement("BindingLocation");
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "Position", PointFormatter.Format(bindingPositions[bone].Position));
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "Orientation", PointFormatter.Format(bindingPositions[bone].Orientation));
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "Scale", PointFormatter.Format(bindingPositions[bone].Scale));
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
            // The SkeletonAnimations element is written only when at least one clip exists.
            if (animations != null && animations.Length != 0)
            {
                writer.WriteStartElement("SkeletonAnimations");
                foreach (var animation in animations)
                {
                    animation.WriteXml(basePath, writer, context);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public static SkeletonData Read(System.Xml.XmlReader reader, XmlReadContext context)
        {
            // Returns null unless the reader is on a SkeletonData element.
            if (reader.Name == "SkeletonData")
            {
                SkeletonData data = new SkeletonData();
                data.ReadXml(reader, context);
                return data;
            }
            return default(SkeletonData);
        }

        public bool ReadXml(System.Xml.XmlReader reader, XmlReadContext context)
        {
            var parents = new List<ushort>();
            var names = new List<string>();
            var positions = new List<DorvetecTypes.SkeletonBonePosition>();
            var loadedAnimations = new List<AnimationClip>();
            bool result = XmlFormatter.ReadSimpleElement(reader, "SkeletonData", null, (System.Xml.XmlReader dataReader) =>
            {
                if (XmlFormatter.ReadSimpleElement(dataReader, "Skeleton", null, (System.Xml.XmlReader skeletonReader) =>
                    XmlFormatter.ReadSimpleElement(skeletonReader, "Bones", null, (System.Xml.XmlReader bonesReader) =>
                    {
                        // boneId is shared between the Bone attribute callback and its
                        // BindingLocation child callback, so each binding position is stored under
                        // the id of the Bone being read.
                        var boneId = 0;
                        return XmlFormatter.ReadSimpleElement(bonesReader, "Bone", (System.Xml.XmlReader boneReader) =>
                        {
                            // Reset for each bone, so a Bone without an Id is stored as bone 0.
                            // parentId starts at -1, which becomes NoParent when cast.
                            boneId = 0;
                            var parentId = -1;
                            string boneName = null;
                            XmlFormatter.ReadBoolAttribute(boneReader, "Id", (int value) => boneId = value);
                            XmlFormatter.ReadBoolAttribute(boneReader, "Name", (string value) => boneName = value);
                            XmlFormatter.ReadBoolAttribute(boneReader, "ParentId", (int value) => parentId = value);
                            // Ids from 0 to 65534 are accepted; 65535 is reserved for NoParent.
                            if (boneId < 0 || boneId >= NoParent)
                            {
                                throw new System.Xml.XmlException("Bone id out of range: " + boneId);
                            }
                            // The lists grow up to boneId, so ids may arrive in any order. Gap
                            // entries get parent 0 and no name until their own Bone fills them.
                            while (parents.Count < boneId + 1)
                            {
                                parents.Add(0);
                                names.Add(null);
                            }
                            parents[boneId] = (ushort)parentId;
                            names[boneId] = boneName;
                        }, (System.Xml.XmlReader boneReader) =>
                            XmlFormatter.ReadSimpleElement(boneReader, "BindingLocation", (System.Xml.XmlReader locationReader) =>
                            {
                                DorvetecTypes.Vector3 position = DorvetecTypes.Vector3.ZERO;
                                DorvetecTypes.Quaternion orientation = DorvetecTypes.Quaternion.IDENTITY;
                                XmlFormatter.ReadBoolAttribute(reader, "Position", (string value) => position = PointFormatter.Parse(value));
                                XmlFormatter.ReadBoolAttribute(reader, "Orientation", (string value) => orientation = PointFormatter.ParseQuaternion(value));
                                DorvetecTypes.Vector3 scale = DorvetecTypes.Vector3.UNIT_SCALE;
                                XmlFormatter.ReadBoolAttribute(reader, "Scale", (string value) => scale = PointFormatter.Parse(value));
                                // Padded the same way, with default positions for ids not yet
                                // seen.
                                while (positions.Count < boneId + 1)
                                {
                                    positions.Add(default(DorvetecTypes.SkeletonBonePosition));
                                }
                                positions[boneId] = new DorvetecTypes.SkeletonBonePosition
                                {
                                    Position = position,
                                    Orientation = orientation,
                                    Scale = scale
                                };
                            }, null));
                    })))
                {
                    return true;
                }
                if (XmlFormatter.ReadSimpleElement(dataReader, "SkeletonAnimations", null, (System.Xml.XmlReader animationsReader) =>
                {
                    // Each child of SkeletonAnimations is read as a clip. A clip that reads as
                    // null makes the callback return false for that child.
                    AnimationClip animation = AnimationClip.Read(reader, context);
                    if (animation != null)
                    {
                        loadedAnimations.Add(animation);
                        return true;
                    }
                    return false;
                }))
                {
                    return true;
                }
                return false;
            });
            // The fields are replaced even when the read reports failure. Invalid parent links are
            // detached before any global position can be computed.
            parentIds = parents.ToArray();
            SkeletonData.DetachInvalidParents(parentIds);
            boneNames = names.ToArray();
            bindingPositions = positions.ToArray();
            animations = loadedAnimations.ToArray();
            animationsByName = null;
            return result;
        }

        private static void DetachInvalidParents(ushort[] parents)
        {
            // Walks each bone's chain for at most parents.Length steps. If the walk hits an
            // out-of-range id, or has not reached NoParent by then, the bone becomes a root. Fixes
            // are made in place, so later bones see them. For parents 1, 0, bone 0 walks 1, 0, 1,
            // stops after two steps and becomes a root. Bone 1 then reaches NoParent through bone
            // 0 and keeps its parent.
            for (var bone = 0; bone < parents.Length; bone++)
            {
                var parent = parents[bone];
                var steps = 0;
                while (parent != NoParent && parent < parents.Length && steps < parents.Length)
                {
                    parent = parents[parent];
                    steps++;
                }
                if (parent != NoParent)
                {
                    parents[bone] = NoParent;
                }
            }
        }

        /// <summary>
        /// Exposes the clips as animation sources by returning the array itself, not a copy.
        /// </summary>
        public IEnumerable<DorvetecTypes.IGeometryAnimationSource> AnimationSources
        {
            get
            {
                return this.animations;
            }
        }
    }
}
