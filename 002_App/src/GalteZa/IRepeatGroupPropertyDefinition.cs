namespace GalteZa
{
    public interface IRepeatGroupPropertyDefinition : IPropertyDefinition
    {
        IPropertyDefinitions PropertyDefinitions { get; }
        /// <summary>
        /// Defaults depend on the definitions passed in, not only on this group's own definitions.
        /// </summary>
        IRepeatGroupDefaultTuples GetDefaultTuples(IPropertyDefinitions propDefs);
    }
}
