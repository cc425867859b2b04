using System;

namespace Behaviors
{
    /// <summary>
    /// An item that uses symbols and path decorators, so they can be found before one is changed
    /// or removed.
    /// </summary>
    internal interface IReferenceProvider : IPathDecoratorSource
    {
        void ForEachReferencedSymbol(Action<Experimentation.Symbol> action);
    }
}
