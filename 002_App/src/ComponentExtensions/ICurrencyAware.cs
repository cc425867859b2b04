/*
 * Exposes a currency filter provider and a table of currency conversions.
 */
using GalteZa;

namespace ComponentExtensions
{
    internal interface ICurrencyAware
    {
        ICurrencyFilterProvider GetUnitFilter();
        Buffers.ConversionTable CurrencyConversions { get; }
    }
}
