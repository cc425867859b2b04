/*
 * Pairs a token run space with an object run space, and defines a 1E-08 numeric tolerance.
 */
namespace Routing;

internal interface ITokenRunContext
{
    Definitions.TokenRunSpace2 TokenRunSpace { get; }
    Storage.ObjectRunSpace AssociatedObjectRunSpace { get; }
}

internal static class NumericTolerance
{
    public const double Epsilon = 1E-08;
}
