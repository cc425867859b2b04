namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// The values other than Token are cast to ElementResolver.ObjectType (AssociatedObject 1).
    /// The UnSetRow step's default is the text of SetTableObjectType.ThisObject, an alias of its
    /// AssociatedObject (the text Mono gives): both names are the associated object.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum UnSetRowObjectType
    {
        Token = 0,
        AssociatedObject = 1,
        ThisObject = AssociatedObject,
    }
}
