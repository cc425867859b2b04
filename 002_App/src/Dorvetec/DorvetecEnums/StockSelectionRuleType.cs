namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// FirstInFirstOut is 0, the default; later members count up to SelectStockQuantRunSpace at 7.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum StockSelectionRuleType
    {
        FirstInFirstOut = 0,
        ExactMatch,
        Over,
        Under,
        AggregateAllOneReservation,
        SelectStorageArea,
        SelectParentStorageArea,
        SelectStockQuantRunSpace,
    }
}
