namespace Decorations
{
    /// <summary>
    /// All the supported types
    /// </summary>
    internal enum PropertyKind
    {
        /// <summary>
        /// None is 0, so it is the default value. Values are not in declaration order; keep each
        /// number.
        /// </summary>
        None = 0,
        Choice = 4,
        Number = 2,
        Boolean = 3,
        Text = 1,
        /// <summary>
        /// A time value (a numeric column with a time unit), such as a chart's time axis.
        /// </summary>
        Time = 5
    }
}
