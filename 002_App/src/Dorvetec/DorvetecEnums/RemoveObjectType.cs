namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum RemoveObjectType
    {
        ByRankIndex = 0,
        ByForeignObject,
    }
}
