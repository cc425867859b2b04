/*
 * Pairs a name with a string value in an immutable value type.
 */
using System.Diagnostics.CodeAnalysis;

namespace Properties
{
	internal struct NameValue
	{
		public readonly string name;

		public readonly string value;

		public NameValue(string name, string value)
		{
			this.name = name;
			this.value = value;
		}
	}
}
