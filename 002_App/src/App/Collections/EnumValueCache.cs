using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace App.Collections
{
    /// <summary>
    /// EnumCache class
    /// </summary>
    internal class EnumValueCache
    {
        [SpecialName]
        public object GetSyncRoot() => syncRoot;
        [SpecialName]
        public Dictionary<Type, int[]> GetValueCache() => valueCache;

        /// <summary>
        /// Method to get the values of an enumeration type
        /// </summary>
        /// <param name="enumType">Enumeration type</param>
        /// <returns>Array of enumeration values</returns>
        public int[] GetCachedValues(Type enumType)
        {
            // One lock guards both the lookup and the insert, so two threads can't race to fill
            // the same type.
            lock (GetSyncRoot())
            {
                int[] result;

                if (!GetValueCache().TryGetValue(enumType, out result))
                {
                    // The cast works only for enums whose underlying type is int; other underlying
                    // types throw here.
                    result = (int[])Enum.GetValues(enumType);
                    GetValueCache()[enumType] = result;
                }

                // Callers share the cached array, so changing it would change what every later
                // caller sees.
                return result;
            }
        }

        private readonly object syncRoot = new object();
        private readonly Dictionary<Type, int[]> valueCache = new Dictionary<Type, int[]>();
    }
}
