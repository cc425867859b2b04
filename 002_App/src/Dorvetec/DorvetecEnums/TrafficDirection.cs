namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Forward is 1 and Reverse 2 as seen from the link start node; 3 means traffic may flow both ways.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TrafficDirection
    {
        Either = 0,
        Forward = 1,
        Reverse = 2,
        Backward = Reverse,
        Both = 3,
    }
}
