namespace ComponentExtensions
{
    internal interface IFileDialogSettings
    {
        /// <remarks>returns null if we should just use the default directory (whatever that means given the GUIs
        /// that may be looking at it).</remarks>
        string GetPreferredDirectoryToBrowseFor(string name, object currentValue);
        /// <summary>
        /// The file filter depends on both the member name and its current value.
        /// </summary>
        string GetFileFilterFor(string name, object currentValue);
    }
}
