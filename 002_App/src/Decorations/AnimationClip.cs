using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Geometry;
using App.Tools;
using DorvetecTypes;
using Xml;

namespace Decorations
{
    /// <summary>
    /// One skeletal animation of a model: for each bone a list of timed local poses. A clip either
    /// plays (looping or once) or is a keyframe, a single pose tied to a model time in hours.
    /// The renderer plays clips by name and time; the engine keeps the data, poses the skeleton
    /// for keyframes and adapts clips when the skeleton changes.
    /// </summary>
    internal class AnimationClip : IGeometryAnimationSource
    {
        private const ushort NoParent = ushort.MaxValue;

        public const string AnimationElementName = "Animation";

        private string name;
        private double lengthInSeconds;
        private bool oneShot;
        private double movementSpeed;
        private double timeInHours;
        private bool keyframed;
        /// <summary>
        /// Keys of each bone by bone index, sorted by time; an empty list leaves the bone alone.
        /// </summary>
        private List<BoneKey>[] bones;

        private AnimationClip()
        {
            this.bones = new List<BoneKey>[0];
        }

        public AnimationClip(string name, int boneCount)
        {
            this.name = name;
            this.bones = new List<BoneKey>[boneCount];
            for (int bone = 0; bone < boneCount; bone++)
            {
                this.bones[bone] = new List<BoneKey>();
            }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public double LengthInSeconds
        {
            get { return this.lengthInSeconds; }
            set { this.lengthInSeconds = value; }
        }

        /// <summary>
        /// A one-shot clip plays once and holds its last pose instead of looping.
        /// </summary>
        public bool IsOneShot() => this.oneShot;

        public void SetOneShot(bool value) => this.oneShot = value;

        /// <summary>
        /// The walking speed (model units a second) the clip was made for; 0 when it is not a
        /// movement clip. Playback rate is matched to an agent's speed through it.
        /// </summary>
        public double MovementSpeed() => this.movementSpeed;

        public void SetMovementSpeed(double value) => this.movementSpeed = value;

        /// <summary>
        /// For a keyframe, the model time in hours at which its pose applies.
        /// </summary>
        public double GetTimeInHours() => this.timeInHours;

        public bool IsKeyframed() => this.keyframed;

        public void SetKeyframe(double hours)
        {
            this.keyframed = true;
            this.timeInHours = hours;
        }

        /// <summary>
        /// A clip can be picked to play when it is not a keyframe and moves at least one bone.
        /// </summary>
        public bool IsPlayable() => !this.keyframed && this.bones.Any(keys => keys != null && keys.Count > 0);

        public int BoneCount => this.bones.Length;

        /// <summary>
        /// Adds a local pose of the bone at the given time (seconds), keeping the keys sorted and
        /// stretching the length to cover it.
        /// </summary>
        public void AddKey(int bone, double time, SkeletonBonePosition pose)
        {
            if (bone >= this.bones.Length)
            {
                int oldLength = this.bones.Length;
                Array.Resize(ref this.bones, bone + 1);
                for (int i = oldLength; i < this.bones.Length; i++)
                {
                    this.bones[i] = new List<BoneKey>();
                }
            }
            List<BoneKey> keys = this.bones[bone];
            int index = keys.FindIndex(key => key.Time > time);
            keys.Insert(index < 0 ? keys.Count : index, new BoneKey(time, pose));
            this.lengthInSeconds = Math.Max(this.lengthInSeconds, time);
        }

        /// <summary>
        /// The skeleton's local poses at the start of the clip: bones the clip moves take its
        /// pose, the others keep the binding pose.
        /// </summary>
        public SkeletonBonePosition[] ApplyTo(SkeletonBonePosition[] bindingPose)
        {
            return this.ApplyTo(bindingPose, 0.0);
        }

        /// <summary>
        /// The skeleton's local poses at time seconds into the clip. Looping clips wrap the time,
        /// one-shot clips hold their last pose.
        /// </summary>
        public SkeletonBonePosition[] ApplyTo(SkeletonBonePosition[] bindingPose, double time)
        {
            SkeletonBonePosition[] poses = (SkeletonBonePosition[])bindingPose.Clone();
            double clipTime = this.WrapTime(time);
            for (int bone = 0; bone < poses.Length && bone < this.bones.Length; bone++)
            {
                List<BoneKey> keys = this.bones[bone];
                if (keys != null && keys.Count > 0)
                {
                    poses[bone] = AnimationClip.Evaluate(keys, clipTime);
                }
            }
            return poses;
        }

        /// <summary>
        /// Moves the clip from one binding pose to another: each key keeps its offset from the
        /// bone's binding pose, so the motion looks the same on the new skeleton.
        /// </summary>
        public void Retarget(SkeletonBonePosition[] sourceBinding, SkeletonBonePosition[] targetBinding)
        {
            if (sourceBinding == null || targetBinding == null)
            {
                return;
            }
            for (int bone = 0; bone < this.bones.Length && bone < sourceBinding.Length && bone < targetBinding.Length; bone++)
            {
                List<BoneKey> keys = this.bones[bone];
                if (keys == null || keys.Count == 0)
                {
                    continue;
                }
                Matrix4 change = targetBinding[bone].ToMatrixTransform() * sourceBinding[bone].ToMatrixTransform().Inverse();
                for (int i = 0; i < keys.Count; i++)
                {
                    keys[i] = new BoneKey(keys[i].Time, SkeletonBonePosition.FromMatrixTransform(change * keys[i].Pose.ToMatrixTransform()));
                }
            }
        }

        /// <summary>
        /// A copy for a skeleton reduced to some of its bones. oldIndexByNew gives each kept bone's
        /// old index, oldParents and newParents the hierarchy before and after. The poses of left-out
        /// bones between a kept bone and its new parent are folded into the kept bone's keys; a
        /// left-out bone without keys counts as not moved.
        /// </summary>
        public AnimationClip CreateSubset(ushort[] oldIndexByNew, ushort[] oldParents, ushort[] newParents)
        {
            AnimationClip subset = new AnimationClip(this.name, oldIndexByNew.Length);
            subset.lengthInSeconds = this.lengthInSeconds;
            subset.oneShot = this.oneShot;
            subset.movementSpeed = this.movementSpeed;
            subset.timeInHours = this.timeInHours;
            subset.keyframed = this.keyframed;
            for (int bone = 0; bone < oldIndexByNew.Length; bone++)
            {
                ushort newParent = newParents[bone];
                int stopAt = newParent == NoParent ? NoParent : oldIndexByNew[newParent];
                // The chain runs from the kept bone up to, but not including, its new parent.
                List<int> chain = new List<int>();
                int current = oldIndexByNew[bone];
                while (current != NoParent && current != stopAt && current < oldParents.Length)
                {
                    chain.Add(current);
                    current = oldParents[current];
                }
                List<BoneKey> keys = subset.bones[bone];
                if (chain.Count == 1)
                {
                    keys.AddRange(this.KeysOf(chain[0]));
                    continue;
                }
                IEnumerable<double> times = chain.SelectMany(oldBone => this.KeysOf(oldBone).Select(key => key.Time)).Distinct().OrderBy(time => time);
                foreach (double time in times)
                {
                    Matrix4 combined = Matrix4.IDENTITY;
                    // Outermost ancestor first, the kept bone last.
                    for (int i = chain.Count - 1; i >= 0; i--)
                    {
                        List<BoneKey> chainKeys = this.KeysOf(chain[i]);
                        if (chainKeys.Count > 0)
                        {
                            combined = combined * AnimationClip.Evaluate(chainKeys, time).ToMatrixTransform();
                        }
                    }
                    keys.Add(new BoneKey(time, SkeletonBonePosition.FromMatrixTransform(combined)));
                }
            }
            return subset;
        }

        /// <summary>
        /// Writes the clip inline under the skeleton data. basePath is where the model's files are
        /// written; clip keys need no file of their own, so it is not used here.
        /// </summary>
        public void WriteXml(string basePath, System.Xml.XmlWriter writer, SymbolExportWriter context)
        {
            writer.WriteStartElement(AnimationElementName);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", this.name);
            XmlFormatter.WriteDoubleAttribute(writer, "Length", this.lengthInSeconds, 0.0);
            XmlFormatter.WriteBoolAttributeIfTrue(writer, "OneShot", this.oneShot);
            XmlFormatter.WriteDoubleAttribute(writer, "MovementSpeed", this.movementSpeed, 0.0);
            if (this.keyframed)
            {
                XmlFormatter.WriteBoolAttributeIfTrue(writer, "Keyframe", true);
                XmlFormatter.WriteDoubleAttribute(writer, "TimeInHours", this.timeInHours, 0.0);
            }
            for (int bone = 0; bone < this.bones.Length; bone++)
            {
                List<BoneKey> keys = this.bones[bone];
                if (keys == null || keys.Count == 0)
                {
                    continue;
                }
                writer.WriteStartElement("Bone");
                writer.WriteAttributeString("Id", bone.ToString(CultureInfo.InvariantCulture));
                foreach (BoneKey key in keys)
                {
                    writer.WriteStartElement("Key");
                    writer.WriteAttributeString("Time", key.Time.ToString("R", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Position", PointFormatter.Format(key.Pose.Position));
                    writer.WriteAttributeString("Orientation", PointFormatter.Format(key.Pose.Orientation));
                    writer.WriteAttributeString("Scale", PointFormatter.Format(key.Pose.Scale));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a clip written by WriteXml; null when the reader is not on an animation element.
        /// </summary>
        public static AnimationClip Read(System.Xml.XmlReader reader, XmlReadContext context)
        {
            if (reader.Name != AnimationElementName)
            {
                return null;
            }
            AnimationClip clip = new AnimationClip();
            double storedLength = 0.0;
            XmlFormatter.ReadSimpleElement(reader, AnimationElementName, (System.Xml.XmlReader attributes) =>
            {
                XmlFormatter.ReadBoolAttribute(attributes, "Name", (string value) => clip.name = value);
                XmlFormatter.ReadBoolAttribute(attributes, "Length", (double value) => storedLength = value);
                XmlFormatter.ReadBoolAttribute(attributes, "OneShot", (bool value) => clip.oneShot = value);
                XmlFormatter.ReadBoolAttribute(attributes, "MovementSpeed", (double value) => clip.movementSpeed = value);
                XmlFormatter.ReadBoolAttribute(attributes, "Keyframe", (bool value) => clip.keyframed = value);
                XmlFormatter.ReadBoolAttribute(attributes, "TimeInHours", (double value) => clip.timeInHours = value);
            }, (System.Xml.XmlReader body) =>
            {
                int bone = -1;
                return XmlFormatter.ReadSimpleElement(body, "Bone", (System.Xml.XmlReader boneReader) =>
                {
                    XmlFormatter.ReadBoolAttribute(boneReader, "Id", (int value) => bone = value);
                    if (bone < 0 || bone >= NoParent)
                    {
                        throw new System.Xml.XmlException("Bone id out of range: " + bone);
                    }
                }, (System.Xml.XmlReader keyReader) =>
                    XmlFormatter.ReadSimpleElement(keyReader, "Key", (System.Xml.XmlReader keyAttributes) =>
                    {
                        double time = 0.0;
                        SkeletonBonePosition pose = new SkeletonBonePosition
                        {
                            Position = Vector3.ZERO,
                            Orientation = Quaternion.IDENTITY,
                            Scale = Vector3.UNIT_SCALE
                        };
                        XmlFormatter.ReadBoolAttribute(keyAttributes, "Time", (double value) => time = value);
                        XmlFormatter.ReadBoolAttribute(keyAttributes, "Position", (string value) => pose.Position = PointFormatter.Parse(value));
                        XmlFormatter.ReadBoolAttribute(keyAttributes, "Orientation", (string value) => pose.Orientation = PointFormatter.ParseQuaternion(value));
                        XmlFormatter.ReadBoolAttribute(keyAttributes, "Scale", (string value) => pose.Scale = PointFormatter.Parse(value));
                        clip.AddKey(bone, time, pose);
                    }, null));
            });
            // The stored length wins over the last key, so a clip may hold still at its end.
            clip.lengthInSeconds = Math.Max(clip.lengthInSeconds, storedLength);
            return clip;
        }

        public override string ToString()
        {
            return this.name;
        }

        private List<BoneKey> KeysOf(int bone)
        {
            return bone < this.bones.Length && this.bones[bone] != null ? this.bones[bone] : new List<BoneKey>();
        }

        private double WrapTime(double time)
        {
            if (this.lengthInSeconds <= 0.0 || time <= 0.0)
            {
                return Math.Max(time, 0.0);
            }
            if (this.oneShot)
            {
                return Math.Min(time, this.lengthInSeconds);
            }
            return time % this.lengthInSeconds;
        }

        /// <summary>
        /// Pose between the two keys around time: positions and scales are interpolated linearly,
        /// orientations along the shorter arc. Before the first and after the last key the end
        /// key holds.
        /// </summary>
        private static SkeletonBonePosition Evaluate(List<BoneKey> keys, double time)
        {
            if (time <= keys[0].Time)
            {
                return keys[0].Pose;
            }
            for (int i = 1; i < keys.Count; i++)
            {
                if (time <= keys[i].Time)
                {
                    BoneKey before = keys[i - 1];
                    BoneKey after = keys[i];
                    double span = after.Time - before.Time;
                    double t = span > 0.0 ? (time - before.Time) / span : 1.0;
                    return new SkeletonBonePosition
                    {
                        Position = before.Pose.Position + (after.Pose.Position - before.Pose.Position) * t,
                        Orientation = AnimationClip.Interpolate(before.Pose.Orientation, after.Pose.Orientation, t),
                        Scale = before.Pose.Scale + (after.Pose.Scale - before.Pose.Scale) * t
                    };
                }
            }
            return keys[keys.Count - 1].Pose;
        }

        private static Quaternion Interpolate(Quaternion from, Quaternion to, double t)
        {
            double dot = from.w * to.w + from.x * to.x + from.y * to.y + from.z * to.z;
            // q and -q are the same rotation; flipping takes the shorter way round.
            double sign = dot < 0.0 ? -1.0 : 1.0;
            dot = Math.Abs(dot);
            double weightFrom = 1.0 - t;
            double weightTo = t;
            if (dot < 0.9995)
            {
                double angle = Math.Acos(dot);
                double sinAngle = Math.Sin(angle);
                weightFrom = Math.Sin((1.0 - t) * angle) / sinAngle;
                weightTo = Math.Sin(t * angle) / sinAngle;
            }
            Quaternion result = new Quaternion(
                weightFrom * from.w + weightTo * sign * to.w,
                weightFrom * from.x + weightTo * sign * to.x,
                weightFrom * from.y + weightTo * sign * to.y,
                weightFrom * from.z + weightTo * sign * to.z);
            result.Normalise();
            return result;
        }

        private struct BoneKey
        {
            public readonly double Time;
            public readonly SkeletonBonePosition Pose;

            public BoneKey(double time, SkeletonBonePosition pose)
            {
                this.Time = time;
                this.Pose = pose;
            }
        }
    }
}
