/*
 * Named integer state codes 0 through 7, with a test for the lowest three.
 */
using System.Collections.Concurrent;

namespace ComponentExtensions
{
    internal struct StateCodes
    {
        public const int Code0 = 0;
        public const int Code1 = 1;
        public const int Code2 = 2;

        public const int Code3 = 3;
        public const int Code4 = 4;
        public const int Code5 = 5;
        public const int Code6 = 6;
        public const int Code7 = 7;

        /// <summary>
        /// Returns true only for 0, 1 or 2; for example, 3, 7 and any negative value give false.
        /// </summary>
        public static bool IsLowCode(int value){
            return value == Code0 || value == Code1 || value == Code2;
        }
    }
}
