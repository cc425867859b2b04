namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum NodeOutboundTravelMode
    {
        PreserveCurrent = 0,
    }
}
