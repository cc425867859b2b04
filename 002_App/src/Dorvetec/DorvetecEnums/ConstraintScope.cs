namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ConstraintScope
    {
        AtEvent = 0,
        AtRequest = 1,
        /// <summary>
        /// None follows AtRequest, so it is 2, not 0; later members continue from 3.
        /// </summary>
        None,
        Overall,
        ByType,
        ByBlock,
        PartConstraints,
        BomConstraints,
        ObjectControlFilteredLotID,
        StartOfProcessingState,
        DuringEntireProcessingState,
    }
}
