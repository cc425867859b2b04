namespace Dorvetec
{
    /// <summary>
    /// What a resolved reference names: Object is 0, so a reference that was never set reads as
    /// the object itself.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ElementType
    {
        Object = 0,
        AssociatedObject,
        ActiveToken,
        DataTable,
        RepeatGroup,
        MemberElement,
    }
}
