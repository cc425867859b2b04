namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum SetTableObjectType
    {
        Token = 0,
        ThisObject,
        AssociatedObject,
        ObjectElement,
        ObjectReference,
        ObjectOrElement,
    }
}
