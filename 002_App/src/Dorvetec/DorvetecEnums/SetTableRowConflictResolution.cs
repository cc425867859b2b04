namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// UseFirstMatch is 0, the default; Stop is 3.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum SetTableRowConflictResolution
    {
        UseFirstMatch = 0,
        Replace,
        IgnoreDuplicates,
        Stop,
    }
}
