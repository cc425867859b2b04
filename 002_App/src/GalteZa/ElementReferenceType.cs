namespace GalteZa
{
    /// <summary>
    /// No explicit values: Create is 0, ObjectClass 1 and ObjectInstance 2, by declaration order.
    /// </summary>
    public enum ElementReferenceType
    {
        Create,
        ObjectClass,
        ObjectInstance,
    }
}
