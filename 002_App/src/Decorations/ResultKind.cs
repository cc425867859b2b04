/*
 * Result states in which Unknown is 0, so an unassigned ResultKind reads as Unknown.
 */
namespace Decorations
{
    internal enum ResultKind
    {
        Ready = 1,
        Failed = 2,
        Unknown = 0
    }
}
