namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum LinkAutoAlignCellsOption
    {
        /// <summary>
        /// DoNotAutoAlign is 0, so the default value does not align.
        /// </summary>
        DoNotAutoAlign = 0,
        AutoAlign = 1,
    }
}
