namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum EntityTravelMode
    {
        Oriented = 0,
    }
}
