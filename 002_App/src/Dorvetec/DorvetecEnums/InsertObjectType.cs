namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum InsertObjectType
    {
        Entity = 0,
    }
}
