namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Explicit values: FirstInFirstOut is 0 and the default, up to SameDirectionBypass at 2.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TrafficDirectionRule
    {
        FirstInFirstOut = 0,
        SameDirection = 1,
        SameDirectionBypass = 2,
    }
}
