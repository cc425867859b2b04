namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum RegulatorInputFlowStrategy
    {
        /// <summary>
        /// SingleInputFlow is 0, the default; Compete is 2.
        /// </summary>
        SingleInputFlow = 0,
        MergeInputFlows,
        Compete,
    }
}
