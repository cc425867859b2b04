namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ReserveUnReserveReservationType
    {
        /// <summary>
        /// Material is 0, the default; SimulationResourceCapacityUnits is last at 6.
        /// </summary>
        Material = 0,
        Lot,
        ResourceCapacity,
        InventoryOfSpecifiedSiteObject,
        Generic,
        SimulationMaterial,
        SimulationResourceCapacityUnits,
    }
}
