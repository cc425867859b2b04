namespace GalteZa
{
    public interface ITravelAccelerationUnit : IUnitBase
    {
        /// <summary>
        /// The acceleration unit is split into a length part and a time part.
        /// </summary>
        LengthUnit Length { get; set; }
        TimeUnit Time { get; set; }
    }
}
