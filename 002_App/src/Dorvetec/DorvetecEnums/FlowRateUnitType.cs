namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// The numbers match UnitType.VolumeFlowRate and UnitType.WeightFlowRate.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum FlowRateUnitType
    {
        VolumeFlowRate = 8,
        WeightFlowRate = 9,
    }
}
