namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum RemoveRowsObjectType
    {
        AssociatedObject = 0,
        ThisObject = 1,
    }
}
