namespace Behaviors
{
    /// <summary>
    /// An item placed on a parent object that can follow the parent's rotation: its location turns
    /// about the parent, its own orientation turns with it, or both.
    /// </summary>
    internal interface IRotationAware
    {
        bool SupportsRotationChangesLocation { get; }
        bool ParentRotationChangesLocation { get; set; }
        bool SupportsRotationChangesOrientation { get; }
        bool ParentRotationChangesOrientation { get; set; }
    }
}
