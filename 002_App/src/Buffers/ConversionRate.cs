namespace Buffers;

/// <summary>
/// One currency of a conversion table and its factor against the base currency.
/// </summary>
internal interface ConversionRate
{
	ColumnDescriptor CurrencyInfo { get; }

	/// <summary>Units of this currency per unit of the base currency.</summary>
	double ConversionFactor { get; }
}
