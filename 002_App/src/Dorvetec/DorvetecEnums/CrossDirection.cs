namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum CrossDirection
    {
        /// <summary>
        /// Values are fixed explicitly at 0 to 2; Positive is the default.
        /// </summary>
        Positive = 0,
        Negative = 1,
        IncreasingThorough = 2,
    }
}
