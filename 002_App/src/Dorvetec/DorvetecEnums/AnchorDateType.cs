namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum AnchorDateType
    {
        /// <summary>
        /// Default is 0; InitialSimulationStart follows as 1.
        /// </summary>
        Default = 0,
        InitialSimulationStart,
    }
}
