/*
 * Event data pairing a RouteGraph key with a ModelStep, both readonly and set at construction.
 */
using System;
using Tables;

namespace Decorations;

internal class TypedEventArgs : EventArgs
{
    public readonly RouteGraph Key;
    public readonly ModelStep Kind;

    public TypedEventArgs(RouteGraph y, ModelStep z)
    {
        this.Key = y;
        this.Kind = z;
    }
}
