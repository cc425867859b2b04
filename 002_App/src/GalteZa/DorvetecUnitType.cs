namespace GalteZa
{
    /// <summary>
    /// Kind of unit of a value; numbered like the engine unit types it maps to.
    /// </summary>
    public enum DorvetecUnitType
    {
        Unspecified = 0,
        Time = 1,
        TravelRate = 2,
        Length = 3,
        Currency = 4,
        CurrencyPerTimeUnit = 5,
        Volume = 6,
        Weight = 7,
        VolumeFlowRate = 8,
        WeightFlowRate = 9,
        TravelAcceleration = 10,
        Area = 11,
        AreaRate = 12,
    }
}
