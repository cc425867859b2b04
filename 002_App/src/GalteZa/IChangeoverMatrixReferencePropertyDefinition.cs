namespace GalteZa
{
    /// <summary>
    /// Adds nothing to IPropertyDefinition; only the type tells this kind of property apart.
    /// </summary>
    public interface IChangeoverMatrixReferencePropertyDefinition : IPropertyDefinition
    {
    }
}
