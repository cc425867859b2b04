/*
 * Array helpers. ArrayShuffler reorders a whole array or a slice of it in place by Fisher-Yates,
 * and every overload ends in the four-argument form. ArrayReuse hands back a zeroed array of at
 * least a requested size.
 */
using System;

namespace ComponentExtensions
{
    internal static class ArrayShuffler
    {
        public static void Shuffle<T>(this T[] array)
        {
            Shuffle(array, new Random());
        }

        /// <summary>
        /// Randomize an array using the Fisher-Yates shuffle.
        /// </summary>
        public static void Shuffle<T>(this T[] array, Random random)
        {
            Shuffle(array, 0, array.Length, random);
        }

        /// <summary>
        /// Randomize part of an array using the Fisher-Yates shuffle.
        /// </summary>
        public static void Shuffle<T>(this T[] array,int startIndex, int length)
        {
            Shuffle(array, startIndex, length, new Random());
        }

        /// <summary>
        /// Randomize part of an array using the Fisher-Yates shuffle.
        /// </summary>
        public static void Shuffle<T>(this T[] array, int startIndex, int length, Random random)
        {
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex), "Start index is less than 0.");
            }
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length is less than 0.");
            }
            if (startIndex + length > array.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex), "Start index plus length indicates a position not within this array.");
            }
            // last is the final index of the slice. The loop stops one short of it because a
            // single remaining element has nowhere to move, so a length of 0 or 1 makes no swaps.
            for (int last = startIndex + length - 1, i = startIndex; i < last; i++)
            {
                // Picks an index from i through last inclusive. With startIndex 2 and length 4,
                // last is 5 and the first pass draws 2 + Next(0, 4), an index from 2 to 5.
                int swapIndex = i + random.Next(0, last + 1 - i);
                T temp = array[i];
                array[i] = array[swapIndex];
                array[swapIndex] = temp;
            }
        }
    }
    internal static class ArrayReuse
    {
        public static void ClearOrResize<T>(ref T[] array, int size)
        {
            // A big enough array is kept and cleared over its full length, so the caller may get
            // back more than size elements. A null or too-small array is replaced.
            if (array == null || size > array.Length) array = new T[size];
            else System.Array.Clear(array, 0, array.Length);
        }
    }
}
