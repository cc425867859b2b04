/*
 * Describes one column: its name, a Hash produced by CurrencyCatalog.EncodeCurrencyCode, the label
 * "Name (displayName)", and an Alias that is the first symbol the lookup holds for the name,
 * otherwise "¤".
 */
using System.Linq;

namespace Buffers;

internal struct ColumnDescriptor
{
	public ColumnDescriptor(string name, string displayName, ILookup<string, string> symbols)
	{
		Name = name;
		Hash = CurrencyCatalog.EncodeCurrencyCode(Name);
		Alias = "¤";
		if (symbols.Contains(Name))
		{
			Alias = symbols[Name].First();
		}
		Label = $"{Name} ({displayName})";
	}

	public string Name { get; }

	public int Hash { get; }

	public string Label { get; }

	public string Alias { get; }
}
