/*
 * Scale with a look index, float minimum and maximum values, and a tick count.
 */
namespace Decorations
{
    internal interface IScaleRange
    {
        string LookIndex { get; set; }
        float MinimumValue { get; set; }
        float MaximumValue { get; set; }
        int Ticks { get; set; }
    }
}
