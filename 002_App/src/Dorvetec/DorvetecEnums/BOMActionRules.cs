namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some choices differently; those names are aliases of one value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum BOMActionRules
    {
        Material = 0,
        /// <summary>
        /// Aliases share one value, so ToString of such a value may give any of its names.
        /// </summary>
        SpecificMaterial = Material,
        ConsumeMaterial = Material,
        ConsumeSelectedMaterial = Material,
        FromProductionStep = Material,
        BOM = 1,
        MaterialFromBOM = BOM,
        ConsumeBOM = BOM,
        ConsumeSelectedBillOfMaterials = BOM,
        RefBOM = BOM,
        FromAssociatedBOM = BOM,
        BOMGroup = 2,
        MaterialsFromBOMGroup = BOMGroup,
        ConsumeBOMGroup = BOMGroup,
        ConsumeBillOfMaterialsGroup = BOMGroup,
        FromBOMGroup = BOMGroup,
        FromOperationActivity = 3,
        ConsumeOperationMaterials = FromOperationActivity,
        /// <summary>
        /// None and the members after it are distinct values 4 to 6.
        /// </summary>
        None = 4,
        ConsumeOnlyIfAvailable = 5,
        DoNotConsumeDoNotReturn = 6,
    }
}
