/*
 * Picks one flow segment from a set by scoring the path that runs from each segment back through
 * its source's incoming exits. ScoreSegment walks that path recursively, carrying a running
 * PathScore and its own copy of the visited objects for each branch, so a repeat visit ends that
 * branch. PickBestExit scores each segment from a zeroed score and keeps the one that IsBetterThan
 * the best so far, starting from WorstScore.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Expressions2
{
    internal class ExitSelector
    {
        public static IFlowSegment PickBestExit(IEnumerable<IFlowSegment> segments)
        {
            IFlowSegment best = null;
            PathScore bestScore = PathScore.WorstScore;
            // A single segment is returned without being scored.
            if (segments.Count() == 1)
            {
                return segments.First();
            }
            foreach (IFlowSegment segment in segments)
            {
                // Each candidate starts from all-zero counts, not terminal, with an empty visited
                // list.
                PathScore score = ScoreSegment(segment, default(PathScore), new List<object>());
                if (score.IsBetterThan(bestScore))
                {
                    bestScore = score;
                    best = segment;
                }
            }
            // Stays null when segments is empty.
            return best;
        }

        private static PathScore ScoreSegment(IFlowSegment segment, PathScore current, List<object> visited)
        {
            PathScore result = current;
            // The count rises even for an object already visited, but the walk stops there.
            result.NodeCount++;
            if (!visited.Contains(segment.ActualObject))
            {
                visited.Add(segment.ActualObject);
                if (segment.IsAlternateExit)
                {
                    result.AlternateExits++;
                }
                if (segment.HasSource)
                {
                    if (segment.LoopsToSource)
                    {
                        // A loop back to the source takes the worst counts but is non-terminal, so
                        // it still beats any terminal score.
                        result = PathScore.WorstScore;
                        result.IsTerminal = false;
                    }
                    else if (segment.SourceIncomingCount == 0 && !segment.SourceIsBegin)
                    {
                        // A source that nothing enters and that is not the begin is a dead end.
                        result.IsTerminal = true;
                    }
                    else
                    {
                        IList<IFlowSegment> exits = segment.ExitsIntoSource;
                        bool first = true;
                        // Alternate exits are followed only when every exit into the source is
                        // alternate.
                        bool allAlternate = exits.All(exit => exit.IsAlternateExit);
                        foreach (IFlowSegment exit in exits)
                        {
                            if (!exit.IsAlternateExit || allAlternate)
                            {
                                // Each branch gets its own copy of visited, so visits on one
                                // branch do not cut off its siblings.
                                PathScore exitScore = ScoreSegment(exit, result, new List<object>(visited));
                                // After the first exit is taken, a terminal exit is ignored while
                                // the current best is non-terminal.
                                if (exitScore.IsTerminal && !first && !result.IsTerminal)
                                {
                                    continue;
                                }
                                if (exitScore.IsBetterThan(result) || first)
                                {
                                    first = false;
                                    result = exitScore;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        private struct PathScore
        {
            public int AlternateExits;

            public int NodeCount;

            public bool IsTerminal;

            public bool IsBetterThan(PathScore y)
            {
                // Non-terminal beats terminal, then fewer alternate exits win, then more nodes.
                // For example, {1 alternate, 5 nodes} beats {2, 9}, and {1, 5} beats {1, 3}.
                return (!this.IsTerminal && y.IsTerminal) || (this.IsTerminal == y.IsTerminal && (this.AlternateExits < y.AlternateExits || (this.AlternateExits == y.AlternateExits && this.NodeCount > y.NodeCount)));
            }

            public bool IsWorseThan(PathScore y)
            {
                return this.AlternateExits > y.AlternateExits || (this.AlternateExits == y.AlternateExits && this.NodeCount > y.NodeCount);
            }

            /// <summary>
            /// Equality and the hash ignore IsTerminal.
            /// </summary>
            public static bool operator ==(PathScore y, PathScore z)
            {
                return y.NodeCount == z.NodeCount && y.AlternateExits == z.AlternateExits;
            }

            public static bool operator !=(PathScore y, PathScore z)
            {
                return !(y == z);
            }

            public override int GetHashCode()
            {
                return this.AlternateExits.GetHashCode() ^ this.NodeCount.GetHashCode();
            }

            public override bool Equals(object y)
            {
                return this == (PathScore)y;
            }

            /// <summary>
            /// Any terminal score with fewer than int.MaxValue alternate exits beats this.
            /// </summary>
            public static readonly PathScore WorstScore = new PathScore
            {
                AlternateExits = 2147483647,
                NodeCount = -2,
                IsTerminal = true
            };
        }
    }
}
