namespace GalteZa
{
    /// <summary>
    /// Adds no members; only the type sets this property definition apart.
    /// </summary>
    public interface IDateTimePropertyDefinition : IPropertyDefinition
    {
    }
}
