/*
 * Holds one default code string as a compile-time constant.
 */
using GalteZa;

namespace ComponentExtensions
{
    internal static class CodeConstants
    {
        public const string DefaultCode = "G6";
    }
}
