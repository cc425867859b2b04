namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// None is 0, the default; Station is 1 and Node is 2.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum StationRedirectLocationType
    {
        None = 0,
        Station,
        Node,
    }
}
