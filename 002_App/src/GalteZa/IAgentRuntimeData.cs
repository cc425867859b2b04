namespace GalteZa
{
    /// <summary>
    /// Extends the intelligent-object runtime data with three read-only motion values.
    /// </summary>
    public interface IAgentRuntimeData : IIntelligentObjectRuntimeData
    {
        double Acceleration { get; }
        double DesiredVelocity { get; }
        double Velocity { get; }
    }
}
