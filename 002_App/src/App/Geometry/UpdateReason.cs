/*
 * Tells a graphics update whether it runs immediately or deferred; UpdateGraphics receives it as
 * its first argument.
 */
namespace App.Geometry
{
    internal enum UpdateReason
    {
        Immediate,
        Deferred
    }
}
