namespace GalteZa
{
    /// <summary>
    /// Definition of a property that refers to an element, with the initial property values of the element it creates.
    /// </summary>
    public interface IElementReferencePropertyDefinition : IPropertyDefinition
    {
        IElementReferenceInitialValuesCollection InitialPropertyValues { get; }
    }
}
