namespace GalteZa
{
    /// <summary>
    /// A mutable collection of log expressions, derived from the plain rather than the named base.
    /// </summary>
    public interface ILogExpressions : IMutableDorvetecCollection<ILogExpression>
    {
    }
}
