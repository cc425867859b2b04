/*
 * Provides an area rectangle, a layout for a range of points, and the area offset by margin width
 * and height.
 */
namespace Decorations
{
    internal interface IBounds
    {
        Layout GetBoundsAt(int pointStart, int pointEnd);

        System.Drawing.Rectangle Area { get; }
        System.Drawing.Rectangle GetBoundsOffset(int marginWidth, int marginHeight);
    }
}
