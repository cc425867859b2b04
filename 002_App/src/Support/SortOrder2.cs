/*
 * Sort direction choices; Ascending is 0 and so is the default value.
 */
namespace Support
{
    internal enum SortOrder2
    {
        Ascending,
        Descending,
        None
    }
}
