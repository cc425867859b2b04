namespace GalteZa
{
    public interface ITimeUnit : IUnitBase
    {
        /// <summary>
        /// A typed TimeUnit, the same type used by the rate and acceleration units.
        /// </summary>
        TimeUnit Time { get; set; }
    }
}
