/*
 * Provides the priority type, the indexed heap and pooled scratch state for a search over pairs of
 * links. PathPriority orders entries by estimate, then by tiebreak, and never compares cost.
 * PathHeap adapts the generic priority queue to HeapNode objects, which store their own heap
 * position. HeapNodePool and SearchStatePool recycle nodes and per-search state through stacks,
 * and every Rent re-initializes what it hands out.
 */
using System;
using ComponentExtensions;
using Nodes;
using sys = System;

namespace Routing
{
    internal readonly struct PathPriority : IComparable<PathPriority>
    {
        public PathPriority(LinkElement2 linkFrom, LinkElement2 linkTo, double priority, double priority2, double priority3)
        {
            edge = new LinkCandidate(linkFrom, linkTo);
            cost = priority;
            estimate = priority2;
            tiebreak = priority3;
        }

        public readonly LinkCandidate edge;
        public readonly double cost;
        public readonly double estimate;
        public readonly double tiebreak;

        /// <summary>
        /// All three values are positive infinity and both links are null; as the heap's unknown
        /// priority, it compares equal to itself and greater than any finite estimate.
        /// </summary>
        public static PathPriority Infinite()
        {
            return InfiniteValue;
        }

        private static readonly PathPriority InfiniteValue = new PathPriority(null, null, sys::Double.PositiveInfinity, sys::Double.PositiveInfinity, sys::Double.PositiveInfinity);

        /// <summary>
        /// Example: estimates 5 and 5 with tiebreaks 2 and 3 give -1. Estimates 4 and 5 give -1
        /// whatever the tiebreaks. Two priorities that differ only in cost compare as 0.
        /// </summary>
        public int CompareTo(PathPriority other)
        {
            // Lexicographic Compare
            if (estimate == other.estimate)
            {
                return tiebreak.CompareTo(other.tiebreak);
            }

            return estimate.CompareTo(other.estimate);
        }
    }

    internal class PathHeap : PriorityQueueBase<HeapNode, PathPriority>
    {
        protected override void AssignHeapIndex(HeapNode stage, int index)
        {
            stage.SetHeapIndex(index);
        }

        protected override int GetHeapIndex(HeapNode stage)
        {
            return stage.GetHeapIndex();
        }

        protected override PathPriority GetPriorityOf(HeapNode stage)
        {
            return stage.priority;
        }

        protected override PathPriority UnknownPriority
        {
            get { return PathPriority.Infinite(); }
        }

        /// <summary>
        /// On equal priorities the left one is returned.
        /// </summary>
        protected override PathPriority MinimumOf(PathPriority left, PathPriority right)
        {
            if (left.CompareTo(right) <= 0)
            {
                return left;
            }

            return right;
        }

        protected override int Compare(HeapNode left, HeapNode right)
        {
            return left.priority.CompareTo(right.priority);
        }
    }

    internal class HeapNode
    {
        /// <summary>
        /// The heap index is reset to 0 so that a reused node does not carry its old position.
        /// </summary>
        internal void Initialize(int w, PathPriority x)
        {
            SetId(w);
            priority = x;
            SetHeapIndex(0);
        }

        internal int GetId()
        {
            return _id;
        }

        private void SetId(int value) { _id = value; }

        private int _id;

        internal int GetHeapIndex()
        {
            return _heapIndex;
        }

        internal void SetHeapIndex(int value) { _heapIndex = value; }

        private int _heapIndex;

        /// <summary>
        /// The heap reads this through GetPriorityOf and Compare.
        /// </summary>
        internal PathPriority priority;
    }

    internal class HeapNodePool
    {
        /// <summary>
        /// The pool reuses a node when it has one and allocates only when empty; either way, the
        /// node is re-initialized with the given id and priority.
        /// </summary>
        internal HeapNode Rent(int w, PathPriority x)
        {
            HeapNode node;

            // Pool
            if (_pool.Count == 0)
            {
                node = new HeapNode();
            }
            else
            {
                node = _pool.Pop();
            }

            node.Initialize(w, x);

            return node;
        }

        /// <summary>
        /// Nodes are not cleared on return, because Rent initializes them.
        /// </summary>
        internal void Return(HeapNode value)
        {
            _pool.Push(value);
        }

        private readonly System.Collections.Generic.Stack<HeapNode> _pool =
            new System.Collections.Generic.Stack<HeapNode>();
    }

    internal class SearchState
    {
        /// <summary>
        /// Both arrays are prepared for stageCount entries, and the heap is emptied, before each
        /// search that reuses this state.
        /// </summary>
        internal void Initialize(int stageCount)
        {
            ArrayReuse.ClearOrResize(ref _visited, stageCount);
            ArrayReuse.ClearOrResize(ref _nodes, stageCount);
            GetHeap().Clear();
        }

        internal bool[] GetVisited()
        {
            return _visited;
        }
        /// <summary>
        /// Starts as an empty array, so the first Initialize sets its size.
        /// </summary>
        private bool[] _visited = sys.Array.Empty<bool>();

        internal HeapNode[] GetNodes()
        {
            return _nodes;
        }
        private HeapNode[] _nodes = sys.Array.Empty<HeapNode>();

        internal PathHeap GetHeap()
        {
            return _heap;
        }
        private readonly PathHeap _heap = new PathHeap();
    }


    internal class SearchStatePool
    {
        /// <summary>
        /// Like HeapNodePool, this reuses the last returned state first and always calls Initialize
        /// with the new stage count.
        /// </summary>
        internal SearchState Rent(int stageCount)
        {
            SearchState state;

            // Pool
            if (_pool.Count == 0)
            {
                state = new SearchState();
            }
            else
            {
                state = _pool.Pop();
            }

            state.Initialize(stageCount);

            return state;
        }

        internal void Return(SearchState value)
        {
            _pool.Push(value);
        }

        private readonly System.Collections.Generic.Stack<SearchState> _pool =
            new System.Collections.Generic.Stack<SearchState>();
    }
}
