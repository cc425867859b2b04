namespace Scheduling
{
    /// <summary>
    /// An object that gives a caption for a property, shown in place of its name.
    /// </summary>
    interface IPropertyCaptionProvider
    {
        string GetCaptionFor(string propName);
    }
}
