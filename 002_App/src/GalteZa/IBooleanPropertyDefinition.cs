namespace GalteZa
{
    public interface IBooleanPropertyDefinition : IPropertyDefinition
    {
        /// <summary>
        /// Settable, so the default this definition reports can change after it exists.
        /// </summary>
        bool DefaultBooleanValue { get; set; }
    }
}
