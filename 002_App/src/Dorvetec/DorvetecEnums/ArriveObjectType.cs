namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Which entity an Arrive step completes the visit requests of. The values line up with
    /// ElementResolver.ObjectType, which resolves them: the parent object of the process (0, the
    /// default of files older than format 39), the associated entity (1, the default) or a
    /// specific entity (2, the switch value of the EntityObject property).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ArriveObjectType
    {
        ToEntity = 0,
        Entity = 1,
        SpecificObject = 2,
    }
}
