using Nodes;
using Storage;

namespace Textures
{
    /// <summary>
    /// The view of a link placed in a model view: like an object's view, plus what follows from
    /// being a path between two nodes (progress of entities along it, ends that move).
    /// </summary>
    internal class ConnectorView : DataSourceInfo
    {
        public ConnectorView(RouteLink link, NetworkModelView view)
            : base(link, view)
        {
        }

        public RouteLink GetLink()
        {
            return this.GetElement() as RouteLink;
        }

        /// <summary>
        /// Entities moved along the link: the distance travelled is kept for the drawing.
        /// </summary>
        public void ApplyProgress(ObjectDefinition.ProgressChangedEventArgs e)
        {
            this.SetTravelDistance(e.Distance());
            this.UpdateProgress();
        }

        /// <summary>
        /// A link at one of the ends changed or went away; the path is drawn again from the
        /// link's current vertices.
        /// </summary>
        public void RefreshEndpoints()
        {
            this.UpdateVertices();
        }
    }
}
