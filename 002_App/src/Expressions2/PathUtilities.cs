using System.Collections.Generic;
using System.Linq;

namespace Expressions2
{
    /// <summary>
    /// Helpers for dotted reference paths ("Object.Element.Property").
    /// </summary>
    internal static class PathUtilities
    {
        /// <summary>
        /// Joins the parts that are not empty with the separator: {"a", "", "b"} gives "a.b".
        /// </summary>
        public static string Join(IEnumerable<string> parts, string separator)
        {
            if (parts == null)
            {
                return string.Empty;
            }
            return string.Join(separator, parts.Where(part => !string.IsNullOrEmpty(part)));
        }
    }
}
