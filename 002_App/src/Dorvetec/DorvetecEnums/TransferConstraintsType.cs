namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// In the order of the display names FixedObjectDefinition gives the transfer constraints
    /// types ("Disable", "Default", "Custom Condition"); the Transfer In/Out Condition switches on
    /// CustomCondition (2).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TransferConstraintsType
    {
        Disable = 0,
        Default,
        CustomCondition,
    }
}
