/*
 * Fans autocomplete requests out to a sequence of child providers in enumeration order. Gathering
 * choices lets every child append to the same list, while resolving a token stops at the first
 * child that returns a non-null provider.
 */
using Expressions2;
using Storage;
using System.Collections.Generic;

namespace Support
{
	/// <summary>
	/// Delegates autocomplete responsibility to its children
	/// </summary>
	internal class CompositeAutoCompleteProvider : IAutoCompleteProvider
	{
		/// <summary>
		/// Enumerated again on each call, so a lazy sequence is re-evaluated every time.
		/// </summary>
		private readonly IEnumerable<IAutoCompleteProvider> _autocomplete;

        public CompositeAutoCompleteProvider(IEnumerable<IAutoCompleteProvider> autocomplete)
		{
			_autocomplete = autocomplete;
		}

		public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, ObjectDefinition objectDefinition)
		{
			foreach (IAutoCompleteProvider autocomplete in _autocomplete)
			{
				autocomplete.GetAutoCompleteChoices(choices, options, objectDefinition);
			}
		}

		public IAutoCompleteProvider GetAutoCompleteObject(string tokenToMatch, AutoCompleteOptions options, ObjectDefinition objectDefinition)
		{
			foreach (IAutoCompleteProvider autoCompleteObject in _autocomplete)
			{
				var result = autoCompleteObject.GetAutoCompleteObject(tokenToMatch, options, objectDefinition);

				//Return the first item that returns a result
				if (result != null)
				{
					return result;
				}
			}

            // Reached when no child matches or the sequence is empty.
            return null;
		}
	}
}
