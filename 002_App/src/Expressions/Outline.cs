namespace Expressions
{
    /// <summary>
    /// A renderer's outline drawn around a node's shape. Supplied by IDisplayNode.GetOutline;
    /// tools also use one as a coloured marker at the cursor.
    /// </summary>
    internal interface Outline : Behaviors.IMarkerVisual
    {
    }
}
