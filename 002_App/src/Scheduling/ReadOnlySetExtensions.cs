/*
 * Wraps a HashSet in a ReadOnlySetView without copying its contents.
 */
using System.Collections.Generic;

namespace Scheduling {
    internal static class ReadOnlySetExtensions {
        public static ReadOnlySetView<T> AsReadOnly<T>(this HashSet<T> hashSet) => new ReadOnlySetView<T>(hashSet);
    }
}
