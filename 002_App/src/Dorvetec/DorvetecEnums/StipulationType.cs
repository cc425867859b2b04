namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// EntityHolds is 0, the default; ResourcePathsAdjust is 3.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum StipulationType
    {
        EntityHolds = 0,
        ResourceHolds,
        EntityPaths,
        ResourcePathsAdjust,
    }
}
