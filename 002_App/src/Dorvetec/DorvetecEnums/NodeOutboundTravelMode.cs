namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum NodeOutboundTravelMode
    {
        /// <summary>
        /// PreserveCurrent takes 0, so the shared names sit one above EntityTravelMode's.
        /// </summary>
        PreserveCurrent = 0,
        FreeSpaceOnly = 1,
        NetworkOnly = 2,
        NetworkIfPossible = 3,
    }
}
