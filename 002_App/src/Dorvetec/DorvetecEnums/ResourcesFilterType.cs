namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ResourcesFilterType
    {
        /// <summary>
        /// None is 0, the default; Folder is last at 4.
        /// </summary>
        None = 0,
        ResourceList,
        ResourcesOfType,
        Project,
        Folder,
    }
}
