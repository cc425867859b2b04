/*
 * Supplies a collection object for a named member given that member's current value.
 */
namespace ComponentExtensions
{
    internal interface ICollectionProvider
    {
        object GetCollectionOf(string name, object currentValue);
    }
}
