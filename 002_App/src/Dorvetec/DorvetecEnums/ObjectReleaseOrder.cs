namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ObjectReleaseOrder
    {
        /// <summary>
        /// Values are fixed explicitly: FirstSeized is 0, the default, and MostRecentlyUsed is 1.
        /// </summary>
        FirstSeized = 0,
        MostRecentlyUsed = 1,
    }
}
