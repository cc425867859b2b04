namespace App.Geometry
{
    /// <summary>
    /// An adjustment paired with the index of what it applies to (a bone's rotation, for example).
    /// Index -1 marks a target that was not found.
    /// </summary>
    internal readonly struct IndexedAdjustment<TIndex, TAdjustment>
    {
        public readonly TIndex Index;
        public readonly TAdjustment Adjustment;

        public IndexedAdjustment(TIndex index, TAdjustment adjustment)
        {
            this.Index = index;
            this.Adjustment = adjustment;
        }
    }
}
