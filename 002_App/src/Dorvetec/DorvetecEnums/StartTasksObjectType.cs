namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum StartTasksObjectType
    {
        Entity = 0,
    }
}
