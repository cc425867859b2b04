namespace GalteZa
{
    public interface ITravelRateUnit : IUnitBase
    {
        /// <summary>
        /// One combined TravelRateUnit, unlike the separate length and time parts of acceleration.
        /// </summary>
        TravelRateUnit TravelRate { get; set; }
    }
}
