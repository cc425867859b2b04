namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum NetworkShortestPathsUpdateType
    {
        /// <summary>
        /// Immediate is 0, the default; All is last at 3.
        /// </summary>
        Immediate = 0,
        Deferred,
        Incremental,
        All,
    }
}
