/*
 * Event data that carries one RouteGraph, set once at construction.
 */
using System;

namespace Decorations;

internal class ItemEventArgs : EventArgs
{
    public readonly RouteGraph Item;

    public ItemEventArgs(RouteGraph y)
    {
        this.Item = y;
    }
}
