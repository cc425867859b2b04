namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum EntityAlignment
    {
        /// <summary>
        /// None is 0 and the default; CellLocation is fixed at 1.
        /// </summary>
        None = 0,
        CellLocation = 1,
    }
}
