using System;

namespace DorvetecTypes
{
    /// <summary>
    /// The four bone influences of one vertex: bone indexes with their weights, which sum to 1.
    /// </summary>
    internal struct SkeletalVert
    {
        public ushort Index0;
        public float Weight0;
        public ushort Index1;
        public float Weight1;
        public ushort Index2;
        public float Weight2;
        public ushort Index3;
        public float Weight3;

        /// <summary>
        /// Slots 0 to 3 map to the numbered fields; any other slot throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ushort GetIndex(int slot)
        {
            switch (slot)
            {
                case 0: return Index0;
                case 1: return Index1;
                case 2: return Index2;
                case 3: return Index3;
                default: throw new ArgumentOutOfRangeException(nameof(slot));
            }
        }

        public void SetIndex(int slot, ushort index)
        {
            switch (slot)
            {
                case 0: Index0 = index; break;
                case 1: Index1 = index; break;
                case 2: Index2 = index; break;
                case 3: Index3 = index; break;
                default: throw new ArgumentOutOfRangeException(nameof(slot));
            }
        }

        public float GetWeight(int slot)
        {
            switch (slot)
            {
                case 0: return Weight0;
                case 1: return Weight1;
                case 2: return Weight2;
                case 3: return Weight3;
                default: throw new ArgumentOutOfRangeException(nameof(slot));
            }
        }

        /// <summary>
        /// Narrows the weight to float, so any precision beyond float is lost. The setters do not
        /// keep the sum at 1.
        /// </summary>
        public void SetWeight(int slot, double weight)
        {
            switch (slot)
            {
                case 0: Weight0 = (float)weight; break;
                case 1: Weight1 = (float)weight; break;
                case 2: Weight2 = (float)weight; break;
                case 3: Weight3 = (float)weight; break;
                default: throw new ArgumentOutOfRangeException(nameof(slot));
            }
        }

        /// <summary>
        /// A copy whose weights are scaled to sum to 1. With no weight left the copy is unchanged.
        /// </summary>
        public SkeletalVert WithNormalizedWeights()
        {
            // A struct copy, so this value is never changed.
            SkeletalVert copy = this;
            float total = Weight0 + Weight1 + Weight2 + Weight3;
            // With a total of 0 or less, the weights are kept as they are. Weights 2, 1, 1, 0
            // become 0.5, 0.25, 0.25, 0.
            if (total > 0f)
            {
                copy.Weight0 = Weight0 / total;
                copy.Weight1 = Weight1 / total;
                copy.Weight2 = Weight2 / total;
                copy.Weight3 = Weight3 / total;
            }
            return copy;
        }
    }
}
