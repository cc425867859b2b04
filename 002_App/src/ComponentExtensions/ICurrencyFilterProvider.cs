/*
 * Exposes the currency settings that serve as a filter.
 */
namespace ComponentExtensions
{
    internal interface ICurrencyFilterProvider
    {
        Buffers.CurrencySettings CurrencyFilter { get; }
    }
}
