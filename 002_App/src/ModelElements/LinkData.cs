/*
 * Adapts a link element to ILinkRuntimeData. Each member reads the wrapped link when it is called,
 * so nothing is cached: the begin and end nodes' runtime data, a width taken from the link's size
 * height, and the route's interior vertices.
 */
using System.Collections.Generic;
using GalteZa;
using GalteZa.Extensions;

namespace ModelElements
{
    class LinkData :
        Properties2.ElementRuntimeData,
        ILinkRuntimeData
    {
        public LinkData(Nodes.LinkElement2 link)
            : base(link)
        {
            _link = link;
        }


        /// <summary>
        /// Yields each stored vertex, cast to FacilityLocation, in stored order. A null vertex
        /// collection gives an empty sequence.
        /// </summary>
        public IEnumerable<FacilityLocation> InteriorVertices
        {
            get
            {
                Nodes.RouteLink def = this._link.MyElementInstance as Nodes.RouteLink;
                if (def.vertices != null)
                    foreach (Schedules.LocationData loc in def.vertices)
                        yield return (FacilityLocation)loc;
            }
        }

        public INodeRuntimeData Begin
        {
            get { return _link.StartNode().GetNodeRuntimeData(); }
        }


        public INodeRuntimeData End
        {
            get { return _link.EndNode().GetNodeRuntimeData(); }
        }

        public double Width { get { return ((Storage.ObjectRunSpace)_link).SizeHeight(); } }


        readonly Nodes.LinkElement2 _link;
    }
}
