namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum BlockedRoutingRule
    {
        /// <summary>
        /// SelectAvailableOnly is 0, the default; the rest follow in order.
        /// </summary>
        SelectAvailableOnly = 0,
        Wait,
        Follow,
        BestScore,
        SkipIfOtherPathAvailable,
    }
}
