/*
 * A read-only name and integer index for one item.
 */
namespace PropertyGrid;

internal interface INamedIndexed
{
    string Name { get; }
    int Index { get; }
}
