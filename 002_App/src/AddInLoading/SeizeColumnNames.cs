/*
 * Declares three add-in definition lookups that share one shape (a Count, an int indexer and a
 * lookup by Guid), the string column names used for seized-resource token data, and a three-value
 * ValueSource enum. The lookups expose only reads, so callers either loop from 0 to Count − 1 or
 * fetch one definition by its identifier.
 */
namespace AddInLoading;


internal interface ITravelSteeringDefinitions
{
    int Count { get; }

    GalteZa.Extensions.ITravelSteeringBehaviorDefinition this[int index] { get; }
    GalteZa.Extensions.ITravelSteeringBehaviorDefinition GetDefinitionFor(System.Guid definitionIdentifier);
}

internal static class SeizeColumnNames
{
    /// <summary>
    /// Column names are compile-time constants. For some members the identifier and the text
    /// differ: IdNumber is "IDNumber", EntityName is "Name" and CapacityOf is "CapacitySeizedOf".
    /// </summary>
    public static class TokenColumnNames
    {
        public const string PrimaryToken = "PrimaryToken";
        public const string AssociatedObject = "AssociatedObject";
        public const string SequenceNumber = "SequenceNumber";
        public const string IdNumber = "IDNumber";
        public const string EntityName = "Name";
        public const string ExecutionId = "ExecutionID";
        public const string TimeStarted = "TimeStarted";
        public const string TimeInProcess = "TimeInProcess";

        /// <summary>
        /// Each Seized* value is the matching unqualified name below, prefixed with the
        /// SeizedResourcesTable name and a dot. For example, SeizedCapacityOf is "SeizedResources."
        /// + "CapacitySeizedOf". Keep the two groups in step when adding a name.
        /// </summary>
        public const string SeizedNumberItems = "SeizedResources.NumberItems";
        public const string SeizedFirstItem = "SeizedResources.FirstItem";
        public const string SeizedLastItem = "SeizedResources.LastItem";
        public const string SeizedIndexOfItem = "SeizedResources.IndexOfItem";
        public const string SeizedItemAtIndex = "SeizedResources.ItemAtIndex";
        public const string SeizedContains = "SeizedResources.Contains";
        public const string SeizedCapacityOf = "SeizedResources.CapacitySeizedOf";
        public const string SeizedAggregateEfficiency = "SeizedResources.AggregateEfficiency";

        public const string NumberItems = "NumberItems";
        public const string FirstItem = "FirstItem";
        public const string LastItem = "LastItem";
        public const string IndexOfItem = "IndexOfItem";
        public const string ItemAtIndex = "ItemAtIndex";
        public const string Contains = "Contains";
        public const string CapacityOf = "CapacitySeizedOf";
        public const string AggregateEfficiency = "AggregateEfficiency";
    }

    public static class SeizedResourcesName
    {
        /// <summary>
        /// Same text as the prefix of every Seized* column name above.
        /// </summary>
        public const string SeizedResourcesTable = "SeizedResources";
    }
}

internal interface ISelectionRuleDefinitions
{
    int Count { get; }

    GalteZa.Extensions.ISelectionRuleDefinition this[int index] { get; }
    GalteZa.Extensions.ISelectionRuleDefinition GetDefinitionFor(System.Guid definitionIdentifier);
}

internal interface IReplenishmentPolicyDefinitions
{
    int Count { get; }

    GalteZa.Extensions.IReplenishmentPolicyDefinition this[int index] { get; }
    GalteZa.Extensions.IReplenishmentPolicyDefinition GetDefinitionFor(System.Guid definitionIdentifier);
}

internal enum ValueSource : int
{
    Source0 = 0,
    Source1 = 1,
    Source2 = 2
}
