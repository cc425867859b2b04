/*
 * Alignment modes with explicit values; the assigned numbers, not the order of declaration, fix
 * each value, from Left at 0 to Justify at 3.
 */
namespace Decorations
{
    internal enum AlignmentMode
    {
        Center = 1,
        Justify = 3,
        Left = 0,
        Right = 2
    }
}
