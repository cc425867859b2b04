namespace GalteZa
{
    /// <summary>
    /// Adds nothing to IPropertyDefinition; only the type distinguishes it.
    /// </summary>
    public interface ITransporterInstanceReferencePropertyDefinition : IPropertyDefinition
    {
    }
}
