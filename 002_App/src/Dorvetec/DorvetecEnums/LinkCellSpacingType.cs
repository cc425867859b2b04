namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum LinkCellSpacingType
    {
        /// <summary>
        /// Values are fixed explicitly: NumberOfCells is 0, the default, and DirectUse is 1.
        /// </summary>
        NumberOfCells = 0,
        DirectUse = 1,
    }
}
