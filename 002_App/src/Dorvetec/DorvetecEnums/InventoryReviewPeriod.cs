namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum InventoryReviewPeriod
    {
        /// <summary>
        /// Continuous is 0, the default; Never is last at 4.
        /// </summary>
        Continuous = 0,
        Periodic,
        Dynamic,
        Random,
        Never,
    }
}
