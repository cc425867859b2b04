using Nodes;

namespace Routing
{
    /// <summary>
    /// The two ends of a path found by the shortest-path search: the first link taken from the
    /// source node and the last link, the one that arrives at the path's node. Both are null for
    /// the path of the source itself.
    /// </summary>
    internal readonly struct LinkCandidate
    {
        private readonly LinkElement2 firstLink;
        private readonly LinkElement2 lastLink;

        public LinkCandidate(LinkElement2 firstLink, LinkElement2 lastLink)
        {
            this.firstLink = firstLink;
            this.lastLink = lastLink;
        }

        public LinkElement2 FirstLink()
        {
            return firstLink;
        }

        public LinkElement2 LastLink()
        {
            return lastLink;
        }
    }
}
