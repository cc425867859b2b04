namespace App.Geometry
{
    /// <summary>
    /// An item's index paired with the index of its parent (bones of a skeleton, for example).
    /// </summary>
    internal readonly struct IndexedParent<TIndex, TParent>
    {
        public readonly TIndex Index;
        public readonly TParent Parent;

        public IndexedParent(TIndex index, TParent parent)
        {
            this.Index = index;
            this.Parent = parent;
        }
    }
}
