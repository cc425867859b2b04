/*
 * Named integer phase codes 0 through 5, plus an array that lists all six in ascending order.
 */
using System.Collections.Concurrent;

namespace ComponentExtensions
{
    internal struct SixCodes
    {
        public const int Phase0 = 0;
        public const int Phase1 = 1;

        public const int Phase2 = 2;
        public const int Phase3 = 3;
        public const int Phase4 = 4;
        public const int Phase5 = 5;


        /// <summary>
        /// Each element sits at the index equal to its value, so Phases[3] is Phase3, which is 3,
        /// and Phases.Length is 6.
        /// </summary>
        public static int[] Phases = new
            int[]{
                Phase0,
                Phase1,
                Phase2,
                Phase3,
                Phase4,
                Phase5
        };
    }
}
