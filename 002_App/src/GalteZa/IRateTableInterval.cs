namespace GalteZa
{
    public interface IRateTableInterval
    {
        /// <summary>
        /// Only Rate is settable; the offsets are read-only strings.
        /// </summary>
        double Rate { get; set; }
        string EndingOffset { get; }
        string StartingOffset { get; }
    }
}
