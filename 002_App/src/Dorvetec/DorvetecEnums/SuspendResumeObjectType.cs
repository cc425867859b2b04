namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum SuspendResumeObjectType
    {
        ParentObject = 0,
        AssociatedObject,
        FlowRegulator,
    }
}
