namespace GalteZa
{
    /// <summary>
    /// Travel rate units, numbered like the engine unit table.
    /// </summary>
    public enum TravelRateUnit
    {
        MetersPerHour = 0,
        MetersPerSecond = 1,
        KilometersPerHour = 2,
        FeetPerSecond = 3,
        FeetPerMinute = 4,
        MilesPerHour = 5,
        MetersPerMinute = 6,
        FeetPerHour = 7,
        NauticalMilesPerHour = 8,
    }
}
