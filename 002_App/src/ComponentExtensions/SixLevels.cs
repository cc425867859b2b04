/*
 * Named integer levels 0 through 5, plus an array that lists all six in ascending order.
 */
using System.Collections.Concurrent;

namespace ComponentExtensions
{
    internal struct SixLevels
    {
        public const int Level0 = 0;
        public const int Level1 = 1;

        public const int Level2 = 2;
        public const int Level3 = 3;
        public const int Level4 = 4;
        public const int Level5 = 5;

        /// <summary>
        /// Each element sits at the index equal to its value, so Levels[2] is Level2, which is 2,
        /// and Levels.Length is 6.
        /// </summary>
        public static int[] Levels = new
            int[]{
                Level0,
                Level1,
                Level2,
                Level3,
                Level4,
                Level5
        };
    }
}
