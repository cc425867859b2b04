namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum BalkEnteringDecisionType
    {
        /// <summary>
        /// None is 0, the default; Never through Probabilistic are 1 to 4.
        /// </summary>
        None = 0,
        Never,
        Blocked,
        Conditional,
        Probabilistic,
    }
}
