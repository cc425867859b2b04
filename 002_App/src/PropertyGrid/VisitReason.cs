/*
 * Two numbered visit reasons; Reason0 is the default value.
 */
namespace PropertyGrid;

internal enum VisitReason : int
{
    Reason0 = 0,
    Reason1 = 1
}
