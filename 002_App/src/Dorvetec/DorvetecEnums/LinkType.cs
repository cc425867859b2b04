namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum LinkType
    {
        /// <summary>
        /// Unidirectional is 0, the default; Bidirectional is 1.
        /// </summary>
        Unidirectional = 0,
        Bidirectional = 1,
    }
}
