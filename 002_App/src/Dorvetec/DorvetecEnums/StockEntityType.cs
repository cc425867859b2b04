namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Which entity a ReserveStock/ReserveBins step reserves for. The values line up with
    /// ElementResolver.ObjectType (parent object, associated object, specific object), which
    /// resolves them; the EntityObject property is shown for the specific choice (2).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum StockEntityType
    {
        EntityObjectContainer = 0,
        EntityObject,
        SpecificObject,
    }
}
