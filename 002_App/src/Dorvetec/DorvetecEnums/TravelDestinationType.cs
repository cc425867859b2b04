namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Location is 0, the default; SpecificNode is 3.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TravelDestinationType
    {
        Location = 0,
        Offset,
        Facility,
        SpecificNode,
    }
}
