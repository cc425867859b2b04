namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// CurrentNode is 0, the default; FromEntity is 8.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TransferFromType
    {
        CurrentNode = 0,
        CurrentStation,
        CurrentContainer,
        CurrentLink,
        CurrentLocation,
        EndOfLink,
        NextLink,
        FreeSpace,
        FromEntity,
    }
}
