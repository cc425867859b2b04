namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Always is 0, the default; Backtrack is 4.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TaskBranchType
    {
        Always = 0,
        Conditional,
        Probabilistic,
        IndependentProbabilistic,
        Backtrack,
    }
}
