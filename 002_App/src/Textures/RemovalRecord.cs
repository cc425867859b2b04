namespace Textures
{
    /// <summary>
    /// What a view keeps of an item it took out of the drawing, so the item can be put back.
    /// </summary>
    internal abstract class RemovalRecord
    {
        /// <summary>
        /// The item that was removed.
        /// </summary>
        public abstract object Object();
    }
}
