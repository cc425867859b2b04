namespace GalteZa
{
    /// <summary>
    /// Adds nothing to IPropertyDefinition; only the type sets it apart.
    /// </summary>
    public interface ITransporterInstanceListReferencePropertyDefinition : IPropertyDefinition
    {
    }
}
