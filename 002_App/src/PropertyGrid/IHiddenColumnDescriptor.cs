namespace PropertyGrid;

/// <summary>
/// Marks a property descriptor whose column stays out of exported and listed log columns, like
/// a non-browsable or invisible descriptor.
/// </summary>
internal interface IHiddenColumnDescriptor
{
}
