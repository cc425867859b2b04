namespace GalteZa.Extensions
{
    /// <summary>
    /// Context in which a travel steering behavior is created for an entity.
    /// </summary>
    public interface ITravelSteeringBehaviorCreationContext : IExecutionContext
    {
        IEntityRuntimeData EntityData { get; }
    }
}
