namespace GalteZa
{
    public interface IRandom
    {
        /// <summary>
        /// The stream id selects which stream a sample is drawn from.
        /// </summary>
        double GetRandomSample(int streamId);
    }
}
