/*
 * Named integer indexes 0 through 4, plus an array that lists all five in ascending order.
 */
using System.Collections.Concurrent;

namespace ComponentExtensions
{
    internal struct SmallIndexSet
    {
        public const int Zero = 0;
        public const int One = 1;
        public const int Two = 2;
        public const int Three = 3;
        public const int Four = 4;
        

        /// <summary>
        /// Each element equals its position, so Indexes[3] is Three, which is 3, and the length is
        /// 5.
        /// </summary>
        public static int[] Indexes = new
            int[]{
                Zero,
                One,
                Two,
                Three,
                Four
        };
    }
}
