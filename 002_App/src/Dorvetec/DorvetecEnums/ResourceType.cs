namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// The kind of object a resource-related step property names: a resource, a specific object,
    /// a location, the parent object, a tool or a worker. Steps store the choice by name.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ResourceType
    {
        Resource,
        Specific,
        Location,
        ParentObject,
        Tool,
        Worker,
    }
}
