namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum MonitorType
    {
        /// <summary>
        /// DiscreteStateChange is 0, the default; CrossingStateChange is 1.
        /// </summary>
        DiscreteStateChange = 0,
        CrossingStateChange,
    }
}
