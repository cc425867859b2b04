/*
 * Exposes the parent-change listeners an object holds, as an enumerable.
 */
namespace PropertyGrid;

internal interface IListenerSource
{
    System.Collections.Generic.IEnumerable<IParentChangeListener> Listeners { get; }
}
