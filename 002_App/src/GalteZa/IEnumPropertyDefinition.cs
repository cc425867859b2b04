namespace GalteZa
{
    /// <summary>
    /// Definition of a property whose values are the members of an enumeration.
    /// </summary>
    public interface IEnumPropertyDefinition : IPropertyDefinition
    {
    }
}
