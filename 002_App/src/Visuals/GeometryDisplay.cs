/*
 * Places a mesh model in a chart as an object that can be moved, rotated, scaled uniformly and
 * given a material per surface. GeometryDisplay holds the shared state: position, rotation, scale,
 * model, material decorations and a cached bounding box. Each GeometryDisplayInstance draws it for
 * one display node. On every update the instance copies the owner's position, scale and rotation
 * to its link display, picks an animation clip and time, and reapplies the materials. Width,
 * height and length come from the model's bounds times the one scale factor, and the model
 * revision is rechecked lazily before each size read. The object saves to and loads from a
 * "Geometry" XML element.
 */
using Buffers;
using Localization;
using EvlaRex;
using DorvetecTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Visuals
{
    /// <summary>
    /// One object type backs the placement, sizing, rotation, material, property grid, ownership
    /// and deletion interfaces, so every size edit goes through the single scale field.
    /// </summary>
    internal class GeometryDisplay : App.Tools.IDisplayContainer, App.Geometry.IPositionable, Decorations.IRectangleShape, Behaviors.IBounded, PropertyGrid2.IGridObject, Behaviors.IDeletable, App.Geometry.IRotatable, Behaviors.IMaterialAssignable, PropertyGrid2.IOwnedByBag, Behaviors.IChartDisplayOwner
    {
        public const string XmlElementName = "Geometry";

        /// <summary>
        /// One instance exists per display node. It owns the link display and the animation clock
        /// for that node, and shares position, scale, model and decorations with its owner.
        /// </summary>
        private class GeometryDisplayInstance : App.Tools.IDisplayUpdater, Behaviors.DisplayInstance
        {
            public GeometryDisplayInstance(GeometryDisplay owner, App.Geometry.IDisplayNode node, App.Geometry.ChangeTracker tracker, Vector3 offset)
            {
                // DateTime.MaxValue means "clock not started". The next GetElapsedSeconds call
                // latches the tracker's current time as the start, so elapsed begins at 0.
                animationStartTime = DateTime.MaxValue;
                this.owner = owner;
                Offset = offset;
                display = node.GetMeshInfo();
                display.SetEndpoint(this.owner);
                // The first update passes no run space and no context stack, so GetSpeed returns
                // NaN and the binding is Unset. Only the owner's own clip can be chosen at that
                // point.
                UpdateGraphics(App.Geometry.UpdateReason.Immediate, node, tracker, Vector3.UNIT_SCALE, null, null, null);
            }

            public void UpdateGraphics(App.Geometry.UpdateReason reason, App.Geometry.IDisplayNode node, App.Geometry.ChangeTracker tracker, Vector3 scale, Expressions.DisplayGroup parentGroup, Storage.ObjectRunSpace runSpace, Behaviors.ContextStack contextStack)
            {
                UpdateGraphics(reason, node, tracker, scale, parentGroup, runSpace, contextStack, Behaviors.AnimationBinding.Unset);
            }
            public void UpdateGraphics(App.Geometry.UpdateReason reason, App.Geometry.IDisplayNode node, App.Geometry.ChangeTracker tracker, Vector3 scale, Expressions.DisplayGroup parentGroup, Storage.ObjectRunSpace runSpace, Behaviors.ContextStack contextStack, Behaviors.AnimationBinding binding)
            {
                // The flag is cleared before selection. Only the idle branch of SelectAnimation
                // sets it again, so one update without that branch resets the idle schedule on the
                // next update.
                bool continuingIdle = idleContinuing;
                idleContinuing = false;
                if (owner.model != null)
                {
                    display.SetLinkEndpoint(owner.model.AcquireHandle(node));
                }
                display.MoveTo(owner.position + Offset);
                display.SetLinkPoints(owner.scale, owner.rotation);
                AnimationSelection selection = AnimationSelection.None;
                Textures.PopulationAgent agent = runSpace as Textures.PopulationAgent;
                // Agents that are static population parents skip selection. The selection stays
                // None, which clears any playing clip below.
                if (!(agent?.IsAgentPopulationStaticParent ?? false))
                {
                    // The context stack's space is preferred. The passed run space is used when
                    // there is no stack or the stack returns no space.
                    Storage.ObjectRunSpace space = ((contextStack == null) ? runSpace : contextStack.GetSpace() ?? runSpace);
                    selection = SelectAnimation(space, binding, continuingIdle, tracker, scale, currentAnimation);
                }
                if (selection.Animation != null)
                {
                    // A change of clip while the owner has its own clip set restarts the clock and
                    // shows the new clip from time 0.
                    if (currentAnimation != selection.Animation && owner.GetAnimation() != null)
                    {
                        animationStartTime = DateTime.MaxValue;
                        selection = new AnimationSelection(selection.Animation, 0.0);
                    }
                    else if (selection.Animation.IsOneShot() && selection.Animation.LengthInSeconds < tracker.AnimationStepSeconds())
                    {
                        selection = new AnimationSelection(selection.Animation, 0.0);
                    }
                    currentAnimation = selection.Animation;
                    display.SetLinkLabel(selection.Animation.Name, selection.time, true);
                }
                else if (currentAnimation != null)
                {
                    display.SetLinkLabel(null, 0.0, false);
                    currentAnimation = null;
                    animationStartTime = DateTime.MaxValue;
                }
                // Materials are reapplied on every update. This also drops decorations whose
                // material was set to null.
                owner.RenderDecorations(display, node);
            }

            /// <summary>
            /// Sources are tried in priority order, and each later step runs only while nothing is
            /// chosen: the clip named by the binding, a clip matched to the agent's movement speed,
            /// a random idle clip, then the owner's own clip.
            /// </summary>
            private AnimationSelection SelectAnimation(Storage.ObjectRunSpace runSpace, Behaviors.AnimationBinding binding, bool continuingIdle, App.Geometry.ChangeTracker tracker, Vector3 scale, Decorations.AnimationClip previousAnimation)
            {
                double speed = GetSpeed(runSpace);
                AnimationSelection selection = AnimationSelection.None;
                AnimationRate rate = AnimationRate.None;
                double elapsed = 0.0;
                Decorations.AnimationClip requested = null;
                if (owner.model != null)
                {
                    int? index = binding.Index;
                    if (index.HasValue)
                    {
                        int n = index.GetValueOrDefault();
                        if (n >= 0 && n < owner.model.Data.Animations.Length)
                        {
                            requested = owner.model.Data.Animations[n];
                        }
                    }
                    // A key overrides an index when both are given. A key that names no clip but
                    // starts with a digit is read as an index, so "2" selects Animations[2] when
                    // it is in range.
                    if (binding.Key != null)
                    {
                        requested = owner.model.Data.FindAnimation(binding.Key);
                        if (requested == null && binding.Key.Length > 0 && char.IsDigit(binding.Key[0]))
                        {
                            int n2 = 0;
                            if (int.TryParse(binding.Key, out n2) && n2 >= 0 && n2 < owner.model.Data.Animations.Length)
                            {
                                requested = owner.model.Data.Animations[n2];
                            }
                        }
                    }
                }
                if (requested != null)
                {
                    // A requested clip that moves and an agent that moves make the playback rate
                    // follow the speed. Otherwise the clip plays against the time elapsed since
                    // the clock started.
                    if (speed > 0.0 && requested.MovementSpeed() > 0.0)
                    {
                        rate = new AnimationRate(new App.Geometry.MeshGeometrySource.BoneKeyframe(requested), speed);
                    }
                    else
                    {
                        GetElapsedSeconds(tracker, out elapsed);
                        selection = new AnimationSelection(requested, elapsed);
                    }
                }
                // A clip is picked by speed only when the binding asks for moving behaviour.
                if (selection.Animation == null && rate.animation == null && (binding.Action == DefaultAnimationAction.MovingAndIdle || binding.Action == DefaultAnimationAction.Moving))
                {
                    rate = FindMovingAnimation(speed);
                }
                if (selection.Animation == null && rate.animation != null)
                {
                    GetElapsedSeconds(tracker, out elapsed);
                    selection = AdvanceAnimation(rate, elapsed, scale, previousAnimation);
                }
                // This is the idle schedule. After a reset, idleEnd is 0, so the first pass
                // schedules the next idle clip 0 to 120 seconds ahead. When that time comes, a
                // random clip plays for its own length, and then another delay is drawn. For
                // example, a random draw of 0.25 at elapsed 0 starts a clip at 30; a 4-second clip
                // then plays until 34.
                if (selection.Animation == null && binding.Action == DefaultAnimationAction.MovingAndIdle)
                {
                    if (!continuingIdle)
                    {
                        animationStartTime = DateTime.MaxValue;
                        idleAnimation = PickIdleAnimation(speed);
                        idleEnd = 0.0;
                        nextIdleStart = double.MaxValue;
                        idlePlaying = false;
                    }
                    GetElapsedSeconds(tracker, out elapsed);
                    if (elapsed >= nextIdleStart)
                    {
                        idleAnimation = PickIdleAnimation(speed);
                        if (idleAnimation != null)
                        {
                            idleEnd = elapsed + idleAnimation.LengthInSeconds;
                            idlePlaying = true;
                            nextIdleStart = double.MaxValue;
                            idleStart = elapsed;
                        }
                    }
                    else if (elapsed >= idleEnd)
                    {
                        idlePlaying = false;
                        nextIdleStart = elapsed + idleRandom.NextDouble() * 120.0;
                        idleEnd = double.MaxValue;
                    }
                    // An idle clip is shown only when speed is exactly zero. A NaN speed from a
                    // missing agent fails this test, so idleContinuing stays false and the
                    // schedule resets every update. Between idle clips the picked clip is held at
                    // time 0.
                    if (speed == 0.0 && owner.GetModel() != null)
                    {
                        idleContinuing = true;
                        if (idleAnimation != null)
                        {
                            selection = new AnimationSelection(idleAnimation, (idlePlaying ? elapsed - idleStart : 0.0));
                        }
                    }
                }
                if (selection.Animation == null && owner.GetAnimation() != null)
                {
                    GetElapsedSeconds(tracker, out elapsed);
                    selection = new AnimationSelection(owner.GetAnimation(), elapsed);
                    // While highlighted, the model slides along X to preview movement. The loop
                    // subtracts the period (twice the clip length) until the time is no more than
                    // one period; for length 2 and elapsed 9, that gives 9, 5, then 1. The period
                    // > 0 guard stops the loop for a zero-length clip.
                    if (owner.IsHighlighted())
                    {
                        double num = elapsed;
                        for (double num2 = owner.GetAnimation().LengthInSeconds * 2.0; num2 > 0.0 && num > num2; num -= num2)
                        {
                        }
                        display.MoveTo(owner.position + Offset + Vector3.UNIT_X * (num * owner.GetAnimation().MovementSpeed()));
                    }
                }
                return selection;
            }

            /// <summary>
            /// The start time only moves backwards. It latches the first time it sees and moves
            /// earlier if the tracker time goes back, so elapsed is never negative.
            /// </summary>
            private void GetElapsedSeconds(App.Geometry.ChangeTracker tracker, out double elapsed)
            {
                elapsed = 0.0;
                DateTime animationCurrentTime = tracker.AnimationCurrentTime;
                if (animationCurrentTime < animationStartTime)
                {
                    animationStartTime = animationCurrentTime;
                }
                elapsed = (animationCurrentTime - animationStartTime).TotalSeconds;
            }

            /// <summary>
            /// Speed is NaN when the run space is not a population agent. NaN fails every &gt; 0
            /// and == 0 test, so such instances never take the speed-driven branches.
            /// </summary>
            private double GetSpeed(Storage.ObjectRunSpace runSpace)
            {
                if (runSpace != null && runSpace is Textures.PopulationAgent agent)
                {
                    return agent.ShouldReportStatistics().Speed();
                }
                return double.NaN;
            }

            /// <summary>
            /// Clip time is built up in steps of elapsed change divided by rate, so a change of
            /// speed alters the pace without a jump. Both accumulators reset when the clip changes.
            /// With rate 0.5, an elapsed step of 0.1 adds 0.2.
            /// </summary>
            private AnimationSelection AdvanceAnimation(AnimationRate rate, double elapsed, Vector3 scale, Decorations.AnimationClip previousAnimation)
            {
                if (previousAnimation != rate.animation)
                {
                    lastElapsed = 0.0;
                    animationTime = 0.0;
                }
                double num = animationTime + (elapsed - lastElapsed) / rate.rate;
                lastElapsed = elapsed;
                animationTime = num;
                // Only the returned time is divided by the x scale; the stored accumulator stays
                // unscaled. With x scale 2, an accumulated 0.2 is shown as 0.1.
                if (rate.isScaled)
                {
                    num /= scale.x;
                }
                return new AnimationSelection(rate.animation, num);
            }

            /// <summary>
            /// Picks the keyframe nearest the current speed. It needs a positive speed and a model,
            /// and otherwise returns AnimationRate.None.
            /// </summary>
            private AnimationRate FindMovingAnimation(double speed)
            {
                if (speed > 0.0 && owner.GetModel() != null)
                {
                    App.Geometry.MeshGeometrySource.BoneKeyframe keyframe = owner.GetModel().FindNearestKeyframe(speed);
                    if (keyframe.Animation != null)
                    {
                        return new AnimationRate(keyframe, speed);
                    }
                }
                return AnimationRate.None;
            }

            /// <summary>
            /// Returns a random clip from the model only for a stopped agent (speed 0) or no agent
            /// (NaN). It returns null otherwise.
            /// </summary>
            private Decorations.AnimationClip PickIdleAnimation(double speed)
            {
                if (speed == 0.0 || double.IsNaN(speed))
                {
                    if (owner.GetModel() != null)
                    {
                        return owner.GetModel().PickRandomAnimation(idleRandom);
                    }
                }
                return null;
            }

            /// <summary>
            /// With a group, the display is removed from that group; without one, it is handed to
            /// LinkEndpoint. Setting the display to null makes later calls do nothing.
            /// </summary>
            public void DestroyGraphics(Expressions.DisplayGroup group)
            {
                if (display != null)
                {
                    if (group != null)
                    {
                        group.RemoveChild(display);
                    }
                    else
                    {
                        display.LinkEndpoint();
                    }
                    display = null;
                }
            }

            public IEnumerable<App.Geometry.IVisualTransform> TopLevelDisplays
            {
                get
                {
                    yield return display;
                }
            }

            private GeometryDisplay owner;

            public Vector3 Offset { get; set; }

            public IEnumerable<Behaviors.DisplayInstance> ChildDisplays => null;

            public App.Tools.IDisplayContainer Source => owner;

            /// <summary>
            /// The query runs again on each enumeration. It resolves each decoration's material
            /// without a parent group and skips entries with no material.
            /// </summary>
            public IEnumerable<IMaterial> AppliedMaterials => owner.decorations.Select((Decorations.SurfacePathDecoration x) => x.nestedDecoration?.GetMaterial(null)).Where((IMaterial x) => x != null);

            private App.Tools.ILinkDisplay display;

            /// <summary>
            /// The clip shown by the last update. Selection compares it with the new choice to
            /// detect a clip change.
            /// </summary>
            private Decorations.AnimationClip currentAnimation;

            /// <summary>
            /// Set by SelectAnimation and consumed by the next UpdateGraphics call to decide
            /// whether the idle schedule carries on or restarts.
            /// </summary>
            private bool idleContinuing;

            private const double IdleDelaySeconds = 120.0;

            /// <summary>
            /// The elapsed time at which the next idle clip starts. MaxValue means one is playing
            /// or none is scheduled.
            /// </summary>
            private double nextIdleStart;

            /// <summary>
            /// The elapsed time at which the current idle clip ends. It is 0 after a reset so that
            /// the first pass schedules a delay.
            /// </summary>
            private double idleEnd;

            private double idleStart;

            private Decorations.AnimationClip idleAnimation;

            private bool idlePlaying;

            /// <summary>
            /// The elapsed value of the last AdvanceAnimation call. Each call adds only the change
            /// since then.
            /// </summary>
            private double lastElapsed;

            /// <summary>
            /// The clip time built up by AdvanceAnimation, before the x-scale division.
            /// </summary>
            private double animationTime;

            private DateTime animationStartTime;

            /// <summary>
            /// The chosen clip and the clip time in seconds to show. A null clip means no
            /// animation.
            /// </summary>
            private struct AnimationSelection
            {
                public readonly Decorations.AnimationClip Animation;

                public readonly double time;

                public AnimationSelection(Decorations.AnimationClip animation, double time)
                {
                    Animation = animation;
                    this.time = time;
                }

                public static readonly AnimationSelection None = new AnimationSelection(null, 0.0);
            }

            /// <summary>
            /// Playback pace: seconds of elapsed time per second of clip time. isScaled is true
            /// only for rates built from a keyframe.
            /// </summary>
            private struct AnimationRate
            {
                public readonly Decorations.AnimationClip animation;

                public readonly double rate;

                public readonly bool isScaled;

                public AnimationRate(Decorations.AnimationClip animation, double rate, bool isScaled)
                {
                    this.animation = animation;
                    this.rate = rate;
                    this.isScaled = isScaled;
                }

                public AnimationRate(App.Geometry.MeshGeometrySource.BoneKeyframe keyframe, double speed)
                {
                    animation = keyframe.Animation;
                    // The rate is the keyframe time divided by the speed; for keyframe time 2 at
                    // speed 4, the rate is 0.5.
                    rate = keyframe.Time / speed;
                    isScaled = true;
                }

                public static readonly AnimationRate None = new AnimationRate(null, 0.0, false);
            }
        }

        /// <summary>
        /// The object's centre. Instances draw at this position plus their own offset.
        /// </summary>
        private Vector3 position;

        private double rotation;

        /// <summary>
        /// The base sizes are the model's bounds size and are 1 when there is no model. The shown
        /// sizes are these times scale.
        /// </summary>
        private double baseWidth;

        private double baseLength;

        /// <summary>
        /// One uniform scale factor. Width, height and length setters all write it, so editing one
        /// size changes all three.
        /// </summary>
        private double scale = 1.0;

        private double baseHeight;

        private App.Tools.ChartContext context;

        private App.Geometry.MeshGeometrySource model;

        private Decorations.RectangleHandles handles;

        private Decorations.AnimationClip animation;

        private bool highlighted;

        /// <summary>
        /// The model revision the base sizes were read at. -1 means no model was read.
        /// </summary>
        private int modelRevision = -1;

        private const int RandomSeed = 34512934;

        /// <summary>
        /// Marks the cached bounds as out of date. Every change to position, rotation, scale or
        /// model clears it.
        /// </summary>
        private bool boundsValid;

        private AxisAlignedBox bounds;

        /// <summary>
        /// Holds at most one entry per surface id through SetMaterial. Entries with a null material
        /// are dropped by RenderDecorations.
        /// </summary>
        private List<Decorations.SurfacePathDecoration> decorations = new List<Decorations.SurfacePathDecoration>();

        public GeometryDisplay(Vector3 position, double scale, App.Geometry.MeshGeometrySource model, App.Tools.ChartContext context)
        {
            this.position = position;
            this.context = context;
            this.model = model;
            this.scale = scale;
            // Builds the per-surface materials from the model pieces and also reads the base size.
            RebuildDecorations();
        }

        public App.Geometry.MeshGeometrySource GetModel()
        {
            return model;
        }

        /// <summary>
        /// The change is reported through Context, which returns the same context field.
        /// </summary>
        public void SetModel(App.Geometry.MeshGeometrySource model)
        {
            this.model = model;
            RebuildDecorations();
            boundsValid = false;
            Context.NotifyChanged(this, App.Geometry.ChangeTracker.ChangeKind.Modified, true);
        }

        /// <summary>
        /// With a model that has pieces, the list is replaced by one decoration for each piece that
        /// has materials, with the surface id equal to the piece index. Without one, the existing
        /// list is kept and only the base size resets to 1.
        /// </summary>
        private void RebuildDecorations()
        {
            if (model != null && model.PieceList != null)
            {
                decorations = new List<Decorations.SurfacePathDecoration>();
                for (int i = 0; i < model.PieceList.Count; i++)
                {
                    if (model.PieceList[i].Materials != null)
                    {
                        decorations.Add(new Decorations.SurfacePathDecoration
                        {
                            surfaceId = i,
                            nestedDecoration = model.PieceList[i].Materials
                        });
                    }
                }
            }
            UpdateBaseSize();
        }

        /// <summary>
        /// A model whose revision changed since the last read gets its base sizes read again and
        /// its bounds invalidated. Every size read calls this first.
        /// </summary>
        private void RefreshBaseSize()
        {
            if (model != null && model.Revision() != modelRevision)
            {
                UpdateBaseSize();
                boundsValid = false;
            }
        }

        private void UpdateBaseSize()
        {
            if (model != null)
            {
                modelRevision = model.Revision();
                Vector3 vector = model.GetBoundsSize();
                baseWidth = vector.x;
                baseHeight = vector.y;
                baseLength = vector.z;
                return;
            }
            modelRevision = -1;
            baseWidth = 1.0;
            baseHeight = 1.0;
            baseLength = 1.0;
        }

        public void Delete(App.Geometry.ChangeTracker tracker)
        {
            context.NotifyDeleted(this, App.Geometry.ChangeTracker.DeleteKind.Removed);
        }

        /// <summary>
        /// Handles are created on first use, with proportional resize, and stay bound to this
        /// object.
        /// </summary>
        private Decorations.RectangleHandles GetRectangleHandles()
        {
            if (handles == null)
            {
                handles = new Decorations.RectangleHandles(this, Decorations.RectangleHandles.ResizeMode.Proportional, Decorations.RectangleHandles.AnchorMode.Moving);
            }
            return handles;
        }

        public List<IRenderableItem> Handles => GetRectangleHandles().Handles();

        public Decorations.AnimationClip GetAnimation()
        {
            return animation;
        }

        public void SetAnimation(Decorations.AnimationClip animation)
        {
            this.animation = animation;
            Context.NotifyChanged(this, App.Geometry.ChangeTracker.ChangeKind.Modified, true);
        }

        public bool IsHighlighted()
        {
            return highlighted;
        }

        public void SetHighlighted(bool highlighted)
        {
            this.highlighted = highlighted;
        }

        /// <summary>
        /// Reseeding with the fixed seed makes idle clip picks and delays repeat the same sequence.
        /// The generator is static, so all instances share it.
        /// </summary>
        public static void InitializeRandom()
        {
            idleRandom = new Random(34512934);
        }

        private static Random idleRandom = new Random(34512934);

        public Behaviors.DisplayInstance CreateDisplayInstance(App.Geometry.IDisplayNode node, App.Geometry.ChangeTracker tracker, App.Geometry.VisualAlignment alignment, Vector3 offset)
        {
            return new GeometryDisplayInstance(this, node, tracker, offset);
        }

        /// <summary>
        /// The box is rebuilt only when invalid. It merges the eight handle positions, then a point
        /// raised above handle 0 by the scaled height so the box includes the model's height.
        /// </summary>
        public AxisAlignedBox BoundingBox
        {
            get
            {
                RefreshBaseSize();
                if (!boundsValid)
                {
                    bounds = new AxisAlignedBox();
                    for (int i = 0; i < 8; i++)
                    {
                        bounds.Merge(GetRectangleHandles().HandlePosition(i));
                    }
                    bounds.Merge(GetRectangleHandles().HandlePosition(0) + new Vector3(0.0, baseHeight * scale, 0.0));
                    boundsValid = true;
                }
                return bounds;
            }
        }

        /// <summary>
        /// Unlike the Center setter, moving by a delta also reports the change to the context.
        /// </summary>
        public void Offset(Vector3 delta, App.Geometry.ModeKind mode)
        {
            position += delta;
            boundsValid = false;
            context.NotifyChanged(this, App.Geometry.ChangeTracker.ChangeKind.Modified, true);
        }

        public Vector3 Position => position;

        public double GetScaledHeight()
        {
            RefreshBaseSize();
            return baseHeight * scale;
        }

        /// <summary>
        /// A non-positive height is ignored. Otherwise scale becomes height / baseHeight; for base
        /// height 2 and height 6, scale is 3 and width and length also triple.
        /// </summary>
        public void SetScaledHeight(double height)
        {
            RefreshBaseSize();
            if (height > 0.0)
            {
                scale = height / baseHeight;
                boundsValid = false;
            }
        }

        public double GetScale()
        {
            return scale;
        }

        /// <summary>
        /// Sets the factor directly, with no size check and no change notice.
        /// </summary>
        public void SetScale(double scale)
        {
            this.scale = scale;
            boundsValid = false;
        }

        public double Width
        {
            get
            {
                RefreshBaseSize();
                return baseWidth * scale;
            }
            set
            {
                RefreshBaseSize();
                // Same rule as the height setter: the width is checked for being positive and then
                // divided by baseWidth to give the uniform scale.
                if (value > 0.0)
                {
                    scale = value / baseWidth;
                    boundsValid = false;
                }
            }
        }

        private double GetWidth()
        {
            return Width;
        }

        private void SetWidth(double width)
        {
            Width = width;
        }

        private double GetHeight()
        {
            return GetScaledHeight();
        }

        private void SetHeight(double height)
        {
            SetScaledHeight(height);
        }

        public double Length
        {
            get
            {
                RefreshBaseSize();
                return baseLength * scale;
            }
            set
            {
                RefreshBaseSize();
                if (value > 0.0)
                {
                    scale = value / baseLength;
                    boundsValid = false;
                }
            }
        }

        private double GetLength()
        {
            return Length;
        }

        private void SetLength(double length)
        {
            Length = length;
        }

        /// <summary>
        /// Setting the centre invalidates the bounds but does not notify the context. Offset and
        /// Rotation do notify it.
        /// </summary>
        public Vector3 Center
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
                boundsValid = false;
            }
        }

        public double RectangleRotation
        {
            get
            {
                return rotation;
            }
            set
            {
                rotation = value;
                boundsValid = false;
            }
        }

        public double Rotation
        {
            get
            {
                return RectangleRotation;
            }
            // Goes through RectangleRotation to invalidate the bounds, then notifies the context
            // only when one exists.
            set
            {
                RectangleRotation = value;
                if (context != null)
                {
                    context.NotifyChanged(this, App.Geometry.ChangeTracker.ChangeKind.Modified, true);
                }
            }
        }

        public App.Geometry.ChangeTracker Context => context;

        public App.Tools.IDisplayContainer InteractionObject => this;

        /// <summary>
        /// Replaces any entry for the surface and returns the material it held, or null. The new
        /// entry is appended, so entry order follows assignment order.
        /// </summary>
        public Behaviors.ResultWrapper? SetMaterial(IList<App.Tools.IDisplayContainer> subparts, int surfaceId, Behaviors.ResultWrapper material)
        {
            App.Tools.MaterialBase previous = null;
            int num = decorations.FindIndex((Decorations.SurfacePathDecoration x) => x.surfaceId == surfaceId);
            if (num != -1)
            {
                previous = decorations[num].nestedDecoration;
                decorations.RemoveAt(num);
            }
            decorations.Add(new Decorations.SurfacePathDecoration
            {
                surfaceId = surfaceId,
                nestedDecoration = (App.Tools.MaterialBase)material
            });
            context.NotifyChanged(this, App.Geometry.ChangeTracker.ChangeKind.Modified, true);
            return (Behaviors.ResultWrapper?)previous;
        }

        /// <summary>
        /// Each material is resolved against the node's parent group. A null material is applied as
        /// null to clear that surface, and the entry is then removed so the clearing happens once.
        /// </summary>
        protected void RenderDecorations(App.Geometry.IVisualTransform target, App.Geometry.IDisplayNode node)
        {
            if (target is App.Geometry.ISubpartMaterialApplier applier)
            {
                foreach (Decorations.SurfacePathDecoration item in decorations)
                {
                    applier.ApplyMaterial(null, item.surfaceId, ((item.nestedDecoration != null) ? item.nestedDecoration.GetMaterial(node.ParentGroup) : null));
                }
            }
            decorations.RemoveAll((Decorations.SurfacePathDecoration x) => x.nestedDecoration == null);
        }

        /// <summary>
        /// Returns the material of the first entry for the surface, or null if none exists.
        /// </summary>
        internal App.Tools.MaterialBase FindDecoration(int surfaceId)
        {
            int num = decorations.FindIndex((Decorations.SurfacePathDecoration x) => x.surfaceId == surfaceId);
            if (num != -1)
            {
                return decorations[num].nestedDecoration;
            }
            return null;
        }

        public string GetGridObjectClassName()
        {
            return ResourceStrings.GeometryClassName();
        }

        public string GetGridObjectDescription()
        {
            return ResourceStrings.GeometryDescription();
        }

        public string GetGridObjectInstanceName()
        {
            return null;
        }

        /// <summary>
        /// The three entries use the getter and setter delegates. An edit to any one rescales the
        /// whole model uniformly.
        /// </summary>
        public PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList items, Bindings.ObjectDefinition definition)
        {
            PropertyGrid.TreeItem gridPropertyItemCategory = items.FindOrAdd(ResourceStrings.CategoryName_PhysicalCharacteristics);
            items.Add(new PropertyGrid.TreeItem(ResourceStrings.GeometryWidthDisplayName(), gridPropertyItemCategory, Width, Width, Dorvetec.PropertyGridFeel.none, ResourceStrings.GeometryWidthDescription(), new Properties2.DelegatedProperty<double>(GetWidth, SetWidth)));
            items.Add(new PropertyGrid.TreeItem(ResourceStrings.GeometryHeightDisplayName(), gridPropertyItemCategory, GetScaledHeight(), GetScaledHeight(), Dorvetec.PropertyGridFeel.none, ResourceStrings.GeometryHeightDescription(), new Properties2.DelegatedProperty<double>(GetHeight, SetHeight)));
            items.Add(new PropertyGrid.TreeItem(ResourceStrings.GeometryLengthDisplayName(), gridPropertyItemCategory, Length, Length, Dorvetec.PropertyGridFeel.none, ResourceStrings.GeometryLengthDescription(), new Properties2.DelegatedProperty<double>(GetLength, SetLength)));
            return items;
        }

        /// <summary>
        /// Writes the centre, rotation and scale as attributes, then the model geometry, then a
        /// Decorations child only when at least one decoration exists.
        /// </summary>
        public void WriteToXml(XmlWriter writer, App.Tools.SymbolExportWriter exportWriter)
        {
            writer.WriteStartElement("Geometry");
            Xml.XmlFormatter.WriteAttribute(writer, "Center", App.Geometry.PointFormatter.Format(Center));
            Xml.XmlFormatter.WriteDoubleAttribute(writer, "Rotation", Rotation, 0.0);
            Xml.XmlFormatter.WriteDoubleAttribute(writer, "Scale", GetScale(), 0.0);
            string symbolName = null;
            // The symbol name is sent to the model writer only when the context is a
            // SymbolSelectionHost that has a symbol. Otherwise null is passed.
            if (context != null && (object)context is SymbolSelectionHost)
            {
                SymbolSelectionHost host = (SymbolSelectionHost)(object)context;
                if (host.Symbol() != null)
                {
                    symbolName = host.Symbol().Name;
                }
            }
            if (model != null)
            {
                model.WriteGeometryXml(writer, exportWriter, symbolName);
            }
            if (decorations != null && decorations.Count > 0)
            {
                writer.WriteStartElement("Decorations");
                foreach (Decorations.SurfacePathDecoration item in decorations)
                {
                    item.WriteXml(writer, exportWriter, context);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public void ReadFromXml(XmlReader reader, Xml.XmlReadContext readContext)
        {
            Xml.XmlFormatter.ReadSimpleElement(reader, "Geometry", delegate (XmlReader element)
            {
                string attribute = element.GetAttribute("Center");
                if (!string.IsNullOrEmpty(attribute))
                {
                    Center = App.Geometry.PointFormatter.Parse(attribute);
                }
                Xml.XmlFormatter.ReadBoolAttribute(element, "Rotation", delegate (double value)
                {
                    RectangleRotation = value;
                });
                Xml.XmlFormatter.ReadBoolAttribute(element, "Scale", delegate (double value)
                {
                    // Scale is written straight to the field here; the bounds are invalidated at
                    // the end of the read.
                    scale = value;
                });
            }, delegate (XmlReader element)
            {
                // Mesh data is tried first. It replaces the model and rebuilds decorations from
                // its pieces, so a Decorations element read before it would be discarded by that
                // rebuild.
                App.Tools.MeshXmlReader meshReader = App.Tools.MeshXmlReader.TryCreateFromXml(element, readContext);
                if (meshReader != null)
                {
                    model = meshReader;
                    RebuildDecorations();
                    return true;
                }
                if (Xml.XmlFormatter.ReadSimpleElement(element, "Decorations", (Xml.XmlFormatter.ReadAttributesHandler)null, delegate (XmlReader decorationsElement)
                {
                    return Decorations.SurfacePathDecoration.ReadXml(decorationsElement, readContext, () => context, delegate (Decorations.SurfacePathDecoration decoration)
                    {
                        // A loaded decoration replaces the entry that matches its subparts and
                        // surface id, or is appended when no entry matches.
                        int num = decorations.FindIndex((Decorations.SurfacePathDecoration x) => x.Matches(decoration.subparts, decoration.surfaceId));
                        if (num != -1)
                        {
                            decorations[num] = decoration;
                        }
                        else
                        {
                            decorations.Add(decoration);
                        }
                    });
                }))
                {
                    return true;
                }
                return false;
            });
            // The read may have changed the centre, rotation, scale or model, so the cached bounds
            // are invalidated once here.
            boundsValid = false;
        }

        /// <summary>
        /// The total adds the byte counts of all model pieces and of all decoration materials.
        /// </summary>
        public int ByteCount
        {
            get
            {
                int total = 0;
                if (model != null && model.PieceList != null)
                {
                    model.PieceList.ForEach(delegate (App.Geometry.GeometryPieceSource piece)
                    {
                        total += piece.ByteCount;
                    });
                }
                if (decorations != null)
                {
                    foreach (Decorations.SurfacePathDecoration item in decorations)
                    {
                        total += item.nestedDecoration.ByteCount;
                    }
                }
                return total;
            }
        }

        public bool IsOwnedBy(Bindings.ObjectDefinition definition)
        {
            return context.IsAssociatedWith(definition);
        }

        /// <summary>
        /// True only when there is a model and it reports bones; a null model gives false.
        /// </summary>
        public bool IsAnimated
        {
            get
            {
                bool? obj = model?.HasBones();
                if (!obj.HasValue)
                {
                    return false;
                }
                return obj.GetValueOrDefault();
            }
        }
    }
}
