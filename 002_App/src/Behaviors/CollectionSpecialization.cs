namespace Behaviors
{
    internal enum CollectionSpecialization
    {
        /// <summary>
        /// Ordinary point picking.
        /// </summary>
        None = 0,
        /// <summary>
        /// Picks start from a link's source node.
        /// </summary>
        LinkSource = 1,
    }
}
