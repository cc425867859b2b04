/*
 * Event data carrying two RouteGraph values, kept in constructor order as First and Second.
 */
using System;

namespace Decorations;

internal class PairEventArgs : EventArgs
{
    public readonly RouteGraph First;
    public readonly RouteGraph Second;

    public PairEventArgs(RouteGraph y, RouteGraph z)
    {
        this.First = y;
        this.Second = z;
    }
}
