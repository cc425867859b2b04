namespace GalteZa.Extensions
{
    public interface ISelectionRule
    {
    }
}
