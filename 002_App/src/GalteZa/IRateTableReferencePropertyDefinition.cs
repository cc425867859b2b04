namespace GalteZa
{
    /// <summary>
    /// A property whose value names a rate table of the model.
    /// </summary>
    public interface IRateTableReferencePropertyDefinition : IPropertyDefinition
    {
    }
}
