namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// The values other than ThisObject (the token itself) are cast to ElementResolver.ObjectType,
    /// so they follow it (AssociatedObject 1): the RemoveRows step's default (1) is the associated
    /// object, as its builders' interface default is.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum RemoveRowsObjectType
    {
        ThisObject = 0,
        AssociatedObject = 1,
    }
}
