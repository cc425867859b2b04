namespace Textures
{
    /// <summary>
    /// Told by an agent when its movement stops, resumes or changes, and before it is destroyed.
    /// </summary>
    internal interface MovementListener
    {
        void OnMovementSuspended();
        void OnMovementResumed();
        void OnMovementStateChanged();
        void OnAgentDestroying();
    }
}
