namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// The values are cast to ElementResolver.ObjectType (the Object property shows at 2, the
    /// specific object), so they follow it. The Resume step's default (FlowRegulator) names the
    /// object the Suspend step's default (AssociatedObject) suspends.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum SuspendResumeObjectType
    {
        ParentObject = 0,
        AssociatedObject = 1,
        FlowRegulator = AssociatedObject,
        SpecificObject = 2,
    }
}
