namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// OneAtATime is 0, the default; SortValueExpression is 3.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum StockSelectionSubRuleType
    {
        OneAtATime = 0,
        Both,
        RankProperty,
        SortValueExpression,
    }
}
