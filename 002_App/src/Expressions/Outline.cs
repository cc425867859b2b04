namespace Expressions
{
    /// <summary>
    /// A renderer's outline drawn around a node's shape. Supplied by IDisplayNode.GetOutline.
    /// </summary>
    internal interface Outline : IColorable
    {
    }
}
