namespace GalteZa
{
    public interface IExpressionPropertyDefinition : IUnitizedPropertyDefinition
    {
        /// <summary>
        /// The default unit depends on the definitions passed in, so it can differ between calls.
        /// </summary>
        IUnitBase GetDefaultUnit(IPropertyDefinitions nodeDefinitions);
    }
}
