namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ReservationMethod
    {
        /// <summary>
        /// ReserveClosest is 0, the default; FirstAvailableAtLocation is 2.
        /// </summary>
        ReserveClosest = 0,
        ReserveBest,
        FirstAvailableAtLocation,
    }
}
