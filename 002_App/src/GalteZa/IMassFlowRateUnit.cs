namespace GalteZa
{
    public interface IMassFlowRateUnit : IUnitBase
    {
        /// <summary>
        /// The rate unit is split into a mass part and a time part.
        /// </summary>
        MassUnit Mass { get; set; }
        TimeUnit Time { get; set; }
    }
}
