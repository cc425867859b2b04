namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum EntityTravelMode
    {
        /// <summary>
        /// Values are fixed at 0 to 2, one below NodeOutboundTravelMode's members of the same
        /// names.
        /// </summary>
        FreeSpaceOnly = 0,
        NetworkOnly = 1,
        NetworkIfPossible = 2,
    }
}
