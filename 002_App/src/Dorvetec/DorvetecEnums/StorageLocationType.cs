namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// StorageArea is 0, the default; StorageBin is 2.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum StorageLocationType
    {
        StorageArea = 0,
        Area,
        StorageBin,
    }
}
