namespace GalteZa
{
    /// <summary>
    /// Length units, numbered like the engine unit table.
    /// </summary>
    public enum LengthUnit
    {
        Meters = 0,
        Kilometers = 1,
        Centimeters = 2,
        Inches = 3,
        Feet = 4,
        Yards = 5,
        Miles = 6,
        NauticalMiles = 7,
    }
}
