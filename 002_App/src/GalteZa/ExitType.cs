namespace GalteZa
{
    /// <summary>
    /// How an add-in step hands its token on; scripts return these numbers.
    /// </summary>
    public enum ExitType
    {
        FirstExit = 0,
        AlternateExit = 1,
        Wait = 2,
    }
}
