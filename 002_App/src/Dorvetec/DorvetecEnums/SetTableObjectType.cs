namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some members differently; those names are aliases of one value. The values
    /// other than Token are cast to ElementResolver.ObjectType (AssociatedObject 1), so they
    /// follow it: the SetRow (ObjectOrElement) and AddRow (ObjectReference) defaults, the
    /// builders' default (ThisObject, AssociatedObject in their interface) and the UnSetRow
    /// default (ThisObject) name the associated object; AddRow's ObjectElement is the token.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum SetTableObjectType
    {
        Token = 0,
        ObjectElement = Token,
        AssociatedObject = 1,
        ThisObject = AssociatedObject,
        ObjectReference = AssociatedObject,
        ObjectOrElement = AssociatedObject,
    }
}
