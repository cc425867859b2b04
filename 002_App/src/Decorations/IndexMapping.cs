namespace Decorations
{
    /// <summary>
    /// Where an item moves when a list is renumbered: its old index and its new one.
    /// </summary>
    internal readonly struct IndexMapping<TOld, TNew>
    {
        public readonly TOld OldIndex;
        public readonly TNew NewIndex;

        public IndexMapping(TOld oldIndex, TNew newIndex)
        {
            this.OldIndex = oldIndex;
            this.NewIndex = newIndex;
        }
    }
}
