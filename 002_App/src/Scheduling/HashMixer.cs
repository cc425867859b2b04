/*
 * Spreads a 32-bit value's bits with xor-shifts and wrapping multiplies before reducing it modulo
 * a bucket count; mod must be nonzero.
 */
using System.Diagnostics.CodeAnalysis;

namespace Scheduling {
    [SuppressMessage("ReSharper", "IntroduceOptionalParameters.Global")]
    internal static class HashMixer {
        public static uint HashModulo(uint valueToMod, uint mod) => Move(valueToMod) % mod;

        private static uint Move(uint valueToMix) {
            // unchecked keeps the multiplies wrapping modulo 2^32 under any project setting. Note
            // that zero still maps to zero: Move(0) is 0.
            unchecked {
                var mix0 = (valueToMix ^ (valueToMix >> 16)) * _preMix0;
                var mix1 = (mix0 ^ (mix0 >> 13)) * _preMix1;
                return mix1 ^ (mix1 >> 16);
            }
        }
        private const uint _preMix0 = 2246822507U;
        private const uint _preMix1 = 3266489909U;
    }
}
