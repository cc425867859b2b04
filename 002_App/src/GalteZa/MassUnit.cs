namespace GalteZa
{
    /// <summary>
    /// Mass units, numbered like the engine unit table.
    /// </summary>
    public enum MassUnit
    {
        Kilograms = 0,
        Grams = 1,
        Pounds = 2,
        Tons = 3,
        MetricTons = 4,
        LongTons = 5,
    }
}
