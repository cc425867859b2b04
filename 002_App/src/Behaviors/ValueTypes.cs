/*
 * Small value types and a tool context shared by the point-collection and editing behaviors.
 * Several structs use private constructors and static instances, such as Unset, Missing, Failure,
 * Success and SkipResult, so callers build values only in the combinations the factories allow.
 * ContextStack carries a placement callback and a stack of active visuals, and hands out
 * disposable scopes that push a visual and pop it again. Its derived copies share that stack while
 * each holds its own run space. LocationExtensions computes an attached object's offset from the
 * run space that contains it.
 */
using System;
using System.Collections.Generic;
using EvlaRex;
using DorvetecTypes;

namespace Behaviors
{
    internal struct AnimationBinding
    {
        public readonly int? Index;
        public readonly string Key;
        public readonly DefaultAnimationAction Action;

        /// <summary>
        /// The public constructors set at most one of Index and Key. The other is left null.
        /// </summary>
        public AnimationBinding(int tokenId, DefaultAnimationAction action)
            : this((int?)tokenId, null /*tokenName*/, action)
        {
        }

        public AnimationBinding(string tokenName, DefaultAnimationAction action)
            : this(null /*tokenId*/, tokenName, action)
        {
        }

        public AnimationBinding(DefaultAnimationAction action)
            : this(null /*tokenId*/, null /*tokenName*/, action)
        {
        }

        private AnimationBinding(int? tokenId, string tokenName, DefaultAnimationAction action)
        {
            Index = tokenId;
            Key = tokenName;
            Action = action;
        }
        /// <summary>
        /// Neither Index nor Key is set, and Action is None.
        /// </summary>
        public static readonly AnimationBinding Unset = new AnimationBinding(null /*tokenId*/, null /*tokenName*/, EvlaRex.DefaultAnimationAction.None);
    }

    internal struct ResultWrapper
    {
        public readonly App.Tools.MaterialBase Result;
        public readonly object Tag;

        public ResultWrapper(App.Tools.MaterialBase point, object pollableObject)
        {
            Result = point;
            Tag = pollableObject;
        }

        /// <summary>
        /// Converting a bare MaterialBase gives a null Tag. Converting back to MaterialBase
        /// discards any Tag.
        /// </summary>
        public static implicit operator ResultWrapper(App.Tools.MaterialBase point)
        {
            return new ResultWrapper(point, null);
        }

        public static implicit operator App.Tools.MaterialBase(ResultWrapper pp)
        {
            return pp.Result;
        }
        public static readonly ResultWrapper Empty = new ResultWrapper(null, null);
    }

    internal struct Segment
    {
        public readonly Vector3 Start;
        public readonly Vector3 End;

        public Segment(Vector3 corner1, Vector3 corner2)
        {
            Start = corner1;
            End = corner2;
        }
    }

    internal struct IndexedPoint
    {
        public readonly int Index;
        public readonly Vector3 Position;

        /// <summary>
        /// False only for Missing, because the public constructor always sets it to true.
        /// </summary>
        public readonly bool HasPosition; // true if the value is populated

        public IndexedPoint(int index, Vector3 location)
        {
            Index = index;
            Position = location;
            HasPosition = true;
        }

        private IndexedPoint(bool f)
        {
            Index = -1;
            Position = Vector3.ZERO;
            HasPosition = f;
        }

        /// <summary>
        /// Uses Index -1 and Position ZERO, so callers must test HasPosition rather than the
        /// coordinates.
        /// </summary>
        public static readonly IndexedPoint Missing = new IndexedPoint(false);
    }

    /// <summary>
    /// The public constructor leaves the run space null. Only WithSpace produces an instance that
    /// has one.
    /// </summary>
    internal class ContextStack
    {
        public ContextStack(PlacementHandler addCallback)
        {
            this.callback = addCallback;
            this.tools = new Stack<Visuals.ActiveVisual>();
            this.space = null;
        }

        public Storage.ObjectRunSpace GetSpace()
        {
            return space;
        }

        /// <summary>
        /// Does nothing when the stack was built with a null callback.
        /// </summary>
        public void Notify(Textures.PopulationAgent tc, Schedules.LocationData newObject, Vector3 position, Quaternion rotation, Schedules.LocationData[] originals, Expressions.DisplayGroup group)
        {
            if (this.callback != null)
            {
                this.callback.Invoke(tc, newObject, position, rotation, originals, group);
            }
        }

        public bool Contains(Visuals.ActiveVisual tool)
        {
            return tools.Contains(tool);
        }

        /// <summary>
        /// Pushing happens when the scope is created, and Dispose pops whatever is on top. Scopes
        /// must therefore be disposed in reverse order of creation, for example by nesting using
        /// blocks. Each Dispose pops once, and popping an empty Stack throws
        /// InvalidOperationException.
        /// </summary>
        public System.IDisposable Push(Visuals.ActiveVisual displayTool)
        {
            return new ContextScope(tools, displayTool);
        }

        private class ContextScope : System.IDisposable
        {
            private readonly System.Collections.Generic.Stack<Visuals.ActiveVisual> toolStack;

            public ContextScope(System.Collections.Generic.Stack<Visuals.ActiveVisual> toolStack, Visuals.ActiveVisual tool)
            {
                this.toolStack = toolStack;
                this.toolStack.Push(tool);
            }

            public void Dispose()
            {
                toolStack.Pop();
            }
        }

        private readonly PlacementHandler callback;
        private readonly Storage.ObjectRunSpace space;
        private readonly Stack<Visuals.ActiveVisual> tools;

        /// <summary>
        /// The tool stack is shared, not copied, so scopes pushed through a derived instance are
        /// visible to Contains on the original, and the reverse also holds.
        /// </summary>
        private ContextStack(ContextStack other, Storage.ObjectRunSpace objectSpace)
        {
            this.callback = other.callback;
            this.tools = other.tools;
            this.space = objectSpace;
        }

        /// <summary>
        ///     Create a derived editor environment for the given object space.
        /// </summary>
        /// <param name="space">the workspace for the new editor environment</param>
        /// <returns>a new editor environment that shares the callback and tool stack and holds the object space</returns>
        internal ContextStack WithSpace(Storage.ObjectRunSpace space)
        {
            return new ContextStack(this, space);
        }
    }

    internal static class LocationExtensions
    {
        /// <summary>
        /// Returns ZERO unless the run space is non-null, the attachable has an attached object,
        /// and the run space is not a PopulationAgent. The run space is then replaced by the one
        /// containing the attached object.
        /// </summary>
        public static Vector3 RelativeLocation(this AttachableObject attachable, Storage.ObjectRunSpace runSpace)
        {
            if (runSpace != null && attachable.AttachedObject != null && (runSpace as Textures.PopulationAgent) == null)
            {
                // We need to find the workspace that contains the attached object.
                runSpace = ((LogExpressions.ModelElement)attachable.AttachedObject).FindRunSpace(runSpace) as Storage.ObjectRunSpace;
                // When the found space is not a PopulationAgent, the null-coalescing yields false,
                // so the subtraction still runs. Only a null result, or an agent whose
                // IsAgentPopulationStaticParent is true, falls through to ZERO.
                if (!((runSpace as Textures.PopulationAgent)?.IsAgentPopulationStaticParent ?? false) && runSpace != null)
                {
                    // The sign runs from the object to the space. A space at (10,0,5) with an
                    // object at (4,0,1) gives (6,0,4).
                    Expressions2.Direction3D loc = runSpace.Location - attachable.AttachedObject.Location;
                    return new Vector3(loc.X, loc.Y, loc.Z);
                }
            }
            return Vector3.ZERO;
        }
    }

    internal struct PointCollectionResult
    {
        private readonly bool succeeded;
        private readonly App.Tools.IDisplayContainer[] points;
        private readonly bool final;

        private PointCollectionResult(bool shouldFollow)
        {
            this.succeeded = shouldFollow;
            this.points = null;
            this.final = false;
        }

        private PointCollectionResult(bool shouldFollow, bool done)
        {
            this.succeeded = shouldFollow;
            this.points = null;
            this.final = done;
        }

        /// <summary>
        /// A single part is wrapped in a one-element array, so GetPoints has the same shape for
        /// single and multiple results.
        /// </summary>
        private PointCollectionResult(App.Tools.IDisplayContainer newPart)
        {
            this.points = new App.Tools.IDisplayContainer[] { newPart };
            this.succeeded = true;
            this.final = false;
        }

        /// <summary>
        /// The caller's array reference is stored as is.
        /// </summary>
        private PointCollectionResult(App.Tools.IDisplayContainer[] newParts)
        {
            this.points = newParts;
            this.succeeded = true;
            this.final = false;
        }

        public App.Tools.IDisplayContainer[] GetPoints() { return points; }

        public bool IsSucceeded() { return succeeded; }

        public bool IsFinal() { return final; }

        public static PointCollectionResult FromPoint(App.Tools.IDisplayContainer newPart)
        {
            return new PointCollectionResult(newPart);
        }

        public static PointCollectionResult FromPoints(App.Tools.IDisplayContainer[] newParts)
        {
            return new PointCollectionResult(newParts);
        }

        /// <summary>
        /// Failure and Success both have null points, so callers must check GetPoints for null
        /// before using it.
        /// </summary>
        public static PointCollectionResult Failure = new PointCollectionResult(false);

        public static PointCollectionResult Success = new PointCollectionResult(true);

        /// <summary>
        ///     Signal that collection of the path has been finished.
        /// </summary>
        public static PointCollectionResult FinalSuccess = new PointCollectionResult(true, true);
    }

    internal struct PointResult
    {
        private readonly bool skipped;
        private readonly App.Tools.IDisplayContainer point;

        private PointResult(bool success)
        {
            this.point = null;
            this.skipped = success;
        }

        private PointResult(App.Tools.IDisplayContainer newPart)
        {
            this.point = newPart;
            this.skipped = false;
        }

        /// <summary>
        /// FromPoint(null) gives HasPoint false and IsSkipped false, which is different from
        /// SkipResult.
        /// </summary>
        public bool HasPoint() { return !skipped && point != null; }

        public bool IsSkipped() { return skipped; }

        public App.Tools.IDisplayContainer GetPoint() { return point; }

        public static PointResult FromPoint(App.Tools.IDisplayContainer newPart)
        {
            return new PointResult(newPart);
        }

        /// <summary>
        ///     Signal that collection processing has completed.
        /// </summary>
        public static PointResult SkipResult = new PointResult(true);
    }

    /// <summary>
    /// Either end may be null independently.
    /// </summary>
    internal struct VectorRange
    {
        private readonly System.Nullable<Vector3> start;
        private readonly System.Nullable<Vector3> end;

        public VectorRange(System.Nullable<Vector3> corner1, System.Nullable<Vector3> corner2)
        {
            this.start = corner1;
            this.end = corner2;
        }

        public readonly System.Nullable<Vector3> GetStart() { return start; }

        public readonly System.Nullable<Vector3> GetEnd() { return end; }
    }

    internal struct LabelInfo
    {
        public string Text;

        public object Tag;

        public System.Drawing.Image Icon;

        /// <summary>
        /// Leaves Icon null.
        /// </summary>
        public LabelInfo(string text, object result)
           : this(text, result, null)
        {
        }

        public LabelInfo(string text, object result, System.Drawing.Image image)
        {
            Text = text;
            Tag = result;
            Icon = image;
        }
    }

    internal struct ScaledVector
    {
        public readonly double Scale;

        public readonly Vector3 Offset;

        public ScaledVector(double distance, Vector3 position)
        {
            this.Scale = distance;
            this.Offset = position;
        }
    }
}
