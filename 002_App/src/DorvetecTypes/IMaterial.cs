using System;

namespace DorvetecTypes
{
    /// <summary>
    /// A material made by a display's material factory. Disposing it releases what the factory
    /// allocated for it.
    /// </summary>
    internal interface IMaterial : IDisposable
    {
        string Name { get; }
    }
}
