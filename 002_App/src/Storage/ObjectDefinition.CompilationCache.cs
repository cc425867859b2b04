namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// The definition's cache of compiled comparison expressions (keyed by text, resolver,
        /// context and flags); the expression compiler reuses entries from it.
        /// </summary>
        public global::PeriodicStatistics.ComparisonWarningTable GetCompilationCache()
        {
            return graphicsSettings;
        }
    }
}
