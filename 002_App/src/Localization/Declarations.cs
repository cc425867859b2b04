/*
 * Declares a read-only collection of add-in definitions indexed by position or by Guid, several
 * small numbered enums, two callback delegates and two one-property name interfaces. Each enum
 * starts at 0, so a zero-initialized field holds its first member.
 */
namespace Localization;

internal interface IDefinitionCollection
{
    int Count { get; }
    GalteZa.Extensions.IExperimentationAddInDefinition this[int index] { get; }
    /// <summary>
    /// The two indexers overload by argument type: an int selects by position, a Guid by
    /// identifier.
    /// </summary>
    GalteZa.Extensions.IExperimentationAddInDefinition this[System.Guid definitionIdentifier] { get; }
}

internal enum PropertyKind : int
{
    Level0 = 0,
    Level1 = 1,
    Level2 = 2,
    Level3 = 3,
    Level4 = 4,
    Level5 = 5
}

/// <summary>
/// The ScopeKind argument arrives in a parameter named severity, alongside the duration, the token
/// run space and the message.
/// </summary>
internal delegate void TokenValueHandler(
    double expectedDuration,
    Definitions.TokenRunSpace2 tokenRunSpace,
    ScopeKind severity,
    string message
    );

internal enum DisplayMode : int
{
    Mode0 = 0,
    Mode1 = 1,
    Mode2 = 2,
    Mode3 = 3
}

internal enum SortDirection : int
{
    Direction0 = 0,
    Direction1 = 1,
    Direction2 = 2
}

internal delegate void ItemVisitHandler(App.Experiments.ModelRun source, WarningEventArgs state);

internal enum ScopeKind : int
{
    Scope0 = 0,
    Scope1 = 1,
    Scope2 = 2
}

internal interface IResourceNamed
{
    string ResourceName { get; }
}

internal interface IEntityNamed
{
    string EntityName { get; }
}
