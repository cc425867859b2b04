namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// The values other than ByRankIndex are cast to ElementResolver.ObjectType (AssociatedObject
    /// 1, SpecificObject 2; the Object property shows at 2), so they follow it; the RankIndex
    /// property shows at 3, ByRankIndex.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum RemoveObjectType
    {
        ByForeignObject = 1,
        SpecificObject = 2,
        ByRankIndex = 3,
    }
}
