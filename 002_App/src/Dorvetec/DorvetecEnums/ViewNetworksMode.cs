namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// None is the only named value and also the default.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ViewNetworksMode
    {
        None = 0,
    }
}
