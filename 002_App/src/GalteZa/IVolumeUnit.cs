namespace GalteZa
{
    /// <summary>
    /// A unit with a single settable volume part.
    /// </summary>
    public interface IVolumeUnit : IUnitBase
    {
        VolumeUnit Volume { get; set; }
    }
}
