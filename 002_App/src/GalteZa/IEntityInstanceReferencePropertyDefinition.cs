namespace GalteZa
{
    public interface IEntityInstanceReferencePropertyDefinition : IPropertyDefinition
    {
    }
}
