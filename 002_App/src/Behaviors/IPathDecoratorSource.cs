using System;
using App.Tools;

namespace Behaviors
{
    /// <summary>
    /// An item that uses path decorators, so they can be found before one is changed or removed.
    /// </summary>
    internal interface IPathDecoratorSource
    {
        void ForEachReferencedPathDecorator(Action<PathDecorator> action);
    }
}
