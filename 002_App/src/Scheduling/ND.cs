namespace Scheduling
{
    /// <summary>
    /// An object that says which of its properties are edited as several lines of text.
    /// </summary>
    interface ND
    {
        bool IsAMultilineProperty(string propertyName);
    }
}
