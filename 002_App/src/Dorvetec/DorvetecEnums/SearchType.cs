namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Members after Forward count up from 1, ending with Condition at 11.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum SearchType
    {
        Forward = 0,
        Backward,
        MinimizeReturnValue,
        MaximizeReturnValue,
        ForwardSumReturnValue,
        BackwardSumReturnValue,
        AscendingSort,
        DescendingSort,
        AttributeSum,
        MaximumValue,
        SearchForFirstMatchingIndex,
        Condition,
    }
}
