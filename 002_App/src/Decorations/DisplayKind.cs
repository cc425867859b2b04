/*
 * Three display roles, numbered 0, 1 and 2 implicitly in declaration order.
 */
namespace Decorations
{
    internal enum DisplayKind
    {
        Primary,
        Secondary,
        Auxiliary
    }
}
