namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum NodeInputLogicType
    {
        /// <summary>
        /// Values are fixed explicitly at 0 to 3; Block is the default.
        /// </summary>
        Block = 0,
        FacilityNode = 1,
        ProcessStation = 2,
        Container = 3,
    }
}
