namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// ModelValue is 0 and therefore the default; Current is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum RunStartType
    {
        ModelValue = 0,
        Current,
    }
}
