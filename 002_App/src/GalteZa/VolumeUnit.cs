namespace GalteZa
{
    /// <summary>
    /// Volume units, numbered like the engine unit table.
    /// </summary>
    public enum VolumeUnit
    {
        CubicMeters = 0,
        CubicCentimeters = 1,
        Liters = 2,
        Gallons = 3,
        CubicFeet = 4,
        OilBarrels = 5,
    }
}
