namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Deficient, at 0, is the value an unset field of this type holds.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum SeizeQuantityType
    {
        Deficient = 0,
        CapacityUnits = 1,
    }
}
