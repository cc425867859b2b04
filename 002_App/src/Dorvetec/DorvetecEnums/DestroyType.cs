namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum DestroyType
    {
        This = 0,
        Parent,
        AssociatedObject,
        Expression,
    }
}
