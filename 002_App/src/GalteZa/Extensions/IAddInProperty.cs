namespace GalteZa.Extensions
{
    /// <summary>
    /// A property that an add-in defines in its schema.
    /// </summary>
    public interface IAddInProperty
    {
        string DisplayName { get; set; }
        string Description { get; set; }
        object DefaultValue { get; set; }
    }
}
