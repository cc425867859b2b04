namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum LoopbackBranchType
    {
        /// <summary>
        /// Probabilistic is 0, the default; Backtrack is 2.
        /// </summary>
        Probabilistic = 0,
        Conditional,
        Backtrack,
    }
}
