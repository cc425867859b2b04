namespace GalteZa
{
    /// <summary>
    /// How a reference property's default object is created or linked when an object is placed.
    /// </summary>
    public enum DefaultValueInstantiation
    {
        None = 0,
        IndependentLocal = 1,
        WithLinkedStructuralComponent = 2,
        LinkToCritical = 3,
    }
}
