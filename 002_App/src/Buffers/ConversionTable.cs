using System.Collections.Generic;

namespace Buffers;

/// <summary>
/// The currency conversion rates that unit conversions of currency values look up.
/// </summary>
internal interface ConversionTable
{
	/// <summary>The rates in the order they were added; the first one of a currency wins.</summary>
	List<ConversionRate> Conversions { get; }
}
