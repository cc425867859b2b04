namespace Scheduling
{
    /// <summary>
    /// An object that says which of its properties are edited as several lines of text.
    /// </summary>
    interface IMultilinePropertyProvider
    {
        bool IsAMultilineProperty(string propertyName);
    }
}
