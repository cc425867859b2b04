namespace Properties2
{
    /// <summary>
    /// Marks a column descriptor whose values are the results of a log expression, so grids can
    /// tell expression columns from plain ones.
    /// </summary>
    internal interface IExpressionPropertyDescriptor
    {
    }
}
