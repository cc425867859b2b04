using System.Collections.Generic;

namespace Buffers;

/// <summary>
/// The default currency of a model and the currencies offered for unit choices.
/// </summary>
internal interface CurrencySettings
{
	string DefaultCurrency { get; }

	/// <summary>The numeric code of DefaultCurrency, as CurrencyCatalog encodes it.</summary>
	int DefaultCurrencyCode { get; }

	/// <summary>The currencies that have a conversion rate, or null when none can be found.</summary>
	IEnumerable<string> ConversionCurrencies { get; }

	string CurrencySymbol();
}
