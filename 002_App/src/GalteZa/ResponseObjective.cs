namespace GalteZa
{
    /// <summary>
    /// Whether an experiment response is to be maximized, minimized or only observed.
    /// </summary>
    public enum ResponseObjective
    {
        None,
        Maximize,
        Minimize,
    }
}
