namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ComponentQuantityType
    {
        /// <summary>
        /// PerBillUnit is 0, the default; Percentage ends the sequence at 4.
        /// </summary>
        PerBillUnit = 0,
        FixedQuantityPerParent,
        ValuePerProduction,
        PerOwnerObjectRun,
        Percentage,
    }
}
