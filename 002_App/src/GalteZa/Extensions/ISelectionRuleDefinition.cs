namespace GalteZa.Extensions
{
    public interface ISelectionRuleDefinition
    {
    }
}
