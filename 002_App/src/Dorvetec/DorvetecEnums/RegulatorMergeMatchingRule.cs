namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum RegulatorMergeMatchingRule
    {
        /// <summary>
        /// AnyEntityType is 0, the default; the rest are 1 and 2.
        /// </summary>
        AnyEntityType = 0,
        SameEntityType,
        MostMatchingLinkProperties,
    }
}
