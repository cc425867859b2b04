namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Which entity a Transfer or EndTransfer step acts on. The values line up with
    /// ElementResolver.ObjectType, which resolves them: the parent object (0, the Transfer step's
    /// default), the associated object (1) or a specific object (2, the switch value of the
    /// EntityObject property).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TransferObjectType
    {
        Untyped = 0,
        AssociatedObject = 1,
        SpecificObject = 2,
    }
}
