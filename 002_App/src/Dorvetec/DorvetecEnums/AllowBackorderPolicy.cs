namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Inventory definitions refer to values 0 to 3 by number.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum AllowBackorderPolicy
    {
        AllowBackordersFIFO = 0,
        DisallowBackorders = 1,
        BufferStockPolicy = 2,
        BufferStockPolicyWithProbability = 3,
        BackorderAtStockout,
        BackorderBalkingAndReneging,
        BackorderAllRequests,
    }
}
