namespace GalteZa
{
    /// <summary>
    /// Definition of a property of an add-in step or element, as its schema defines it.
    /// </summary>
    public interface IPropertyDefinition
    {
        string Name { get; set; }
        bool Required { get; set; }
        string SwitchValues { get; set; }
        string DisplayName { get; set; }
        string Description { get; set; }
        string CategoryName { get; set; }
        string SwitchPropertyName { get; set; }
        void SetDefaultString(IPropertyDefinitions propertyDefinitions, string value);
    }
}
