/*
 * Named integer step codes 0 through 8, plus an array that lists all nine in ascending order.
 */
using System.Collections.Concurrent;

namespace ComponentExtensions
{
    internal struct ExtendedStates
    {
        public const int Step0 = 0;

        public const int Step1 = 1;
        public const int Step2 = 2;
        public const int Step3 = 3;
        public const int Step4 = 4;
        public const int Step5 = 5;
        public const int Step6 = 6;
        public const int Step7 = 7;
        public const int Step8 = 8;
        /// <summary>
        /// Each element sits at the index equal to its value, so Steps[4] is Step4, which is 4, and
        /// Steps.Length is 9.
        /// </summary>
        public static int[] Steps = new int[] { Step0, Step1, Step2, Step3, Step4, Step5, Step6, Step7, Step8 };
    }
}
