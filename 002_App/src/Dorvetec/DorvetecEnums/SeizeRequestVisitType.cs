namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum SeizeRequestVisitType
    {
        None = 0,
        /// <summary>
        /// NoMove has the same value as None, so ToString of 0 may give either name.
        /// </summary>
        NoMove = None,
        ToNode = 1,
        Yes,
    }
}
