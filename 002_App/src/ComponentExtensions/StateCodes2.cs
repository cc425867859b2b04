/*
 * Integer state constants from zero to eight, grouped in a struct and declared out of numeric
 * order.
 */
namespace ComponentExtensions
{
    /// <summary>
    /// The struct has no instance fields and only groups the constants.
    /// </summary>
    internal struct StateCodes2
    {
        public const int StateOne = 1;
        public const int StateSix = 6;
        public const int StateTwo = 2;
        public const int StateFour = 4;
        public const int StateThree = 3;
        public const int StateZero = 0;
        public const int StateEight = 8;
        public const int StateFive = 5;
        public const int StateSeven = 7;
    }
}
