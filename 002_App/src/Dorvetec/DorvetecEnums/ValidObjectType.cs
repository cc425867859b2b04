namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Any is 0 and the default. Fixed is 1, and the rest count up to Custom at 12.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ValidObjectType
    {
        Any = 0,
        Fixed = 1,
        Entity,
        Transporter,
        Agent,
        Node,
        Link,
        Resource,
        Facility,
        DynamicObject,
        TransportResource,
        Pallet,
        Custom,
    }
}
