/*
 * Declares two add-in lookups, each with a Count, a positional indexer and a lookup by Guid, plus
 * IParameterCountable for tracking parameter counts.
 */
namespace ModelHelpers;

internal interface IModelHelperCollection
{
    int Count { get; }

    GalteZa.Extensions.IModelHelperAddIn this[int index] { get; }
    GalteZa.Extensions.IModelHelperAddIn GetModelHelperFor(System.Guid definitionIdentifier);
}

internal interface IStepDefinitionCollection
{
    int Count { get; }

    GalteZa.Extensions.IStepDefinition this[int index] { get; }
    GalteZa.Extensions.IStepDefinition GetDefinitionFor(System.Guid definitionIdentifier);
}

internal interface IParameterCountable
{
    /// <summary>
    /// Returns a string, not the new count; ParameterCount and NumberRequiredParameters are read
    /// separately.
    /// </summary>
    string IncrementParameterCount();
    int ParameterCount { get; }

    int NumberRequiredParameters { get; }
}
