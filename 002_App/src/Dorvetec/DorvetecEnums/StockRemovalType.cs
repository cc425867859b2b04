namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// DirectedRemoval is the only named value and also the default.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum StockRemovalType
    {
        DirectedRemoval = 0,
    }
}
