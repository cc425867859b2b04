namespace PropertyGrid2
{
    /// <summary>
    /// An item together with its position in a list, for translating positions while items are
    /// inserted virtually.
    /// </summary>
    internal sealed class IndexedEntry<TIndex, THost>
    {
        public IndexedEntry(TIndex index, THost host)
        {
            Index = index;
            Host = host;
        }

        public TIndex Index { get; }

        public THost Host { get; }
    }
}
