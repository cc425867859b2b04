namespace GalteZa
{
    /// <summary>
    /// Made of a volume unit and a time unit, each settable on its own.
    /// </summary>
    public interface IVolumeFlowRateUnit : IUnitBase
    {
        VolumeUnit Volume { get; set; }
        TimeUnit Time { get; set; }
    }
}
