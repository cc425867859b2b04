using System;

namespace ModelHelpers
{
	/// <summary>
	/// The element definitions loaded from add-ins, found by position, type id or name. An
	/// unknown id or name gives a result with a null definition.
	/// </summary>
	internal interface DefinitionLookup
	{
		int Count { get; }

		DefinitionResult this[int index] { get; }

		DefinitionResult GetDefinitionFor(Guid typeId);

		DefinitionResult GetDefinitionFor(string name);
	}
}
