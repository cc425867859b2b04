namespace GalteZa
{
    /// <summary>
    /// Time units, numbered like the engine unit table.
    /// </summary>
    public enum TimeUnit
    {
        Hours = 0,
        Minutes = 1,
        Seconds = 2,
        Days = 3,
        Weeks = 4,
    }
}
