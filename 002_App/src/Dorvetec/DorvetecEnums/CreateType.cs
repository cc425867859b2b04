namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum CreateType
    {
        /// <summary>
        /// NewObject is 0, the default; ContextStockRequirements is last at 4.
        /// </summary>
        NewObject = 0,
        ToParentObject,
        ToAssociatedObject,
        UsingFragment,
        ContextStockRequirements,
    }
}
