namespace GalteZa
{
    /// <summary>
    /// Both the name and the value are plain strings, so any typed default is stored as text.
    /// </summary>
    public interface IUserRuleDynamicPropertyDefaultValue
    {
        string Name { get; set; }
        string Value { get; set; }
    }
}
