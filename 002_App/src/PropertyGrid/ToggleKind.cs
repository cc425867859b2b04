/*
 * Two-value switch; Off is 0, so it is the default.
 */
namespace PropertyGrid;

internal enum ToggleKind : int
{
    Off = 0,
    On = 1
}
