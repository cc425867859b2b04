/*
 * Holds one settable publish URL as a plain property bag.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Scheduling {
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class PublishSettings {
        [Obfuscation(Exclude = true)]
        public string PublishUrl { get; set; }
    }
}
