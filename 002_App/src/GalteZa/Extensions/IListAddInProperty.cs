using System;

namespace GalteZa.Extensions
{
    public interface IListAddInProperty : IAddInProperty
    {
        /// <summary>
        /// Handlers supply the choices by setting Values on the event args.
        /// </summary>
        event EventHandler<ListAddInPropertyGetValuesEventArgs> GetValues;
    }
}
