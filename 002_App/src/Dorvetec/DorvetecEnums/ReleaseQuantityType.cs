namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ReleaseQuantityType
    {
        /// <summary>
        /// All is 0, the default; CapacityUnits is 2.
        /// </summary>
        All = 0,
        ResourceCount,
        CapacityUnits,
    }
}
