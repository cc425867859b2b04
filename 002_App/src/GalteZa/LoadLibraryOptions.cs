namespace GalteZa
{
    /// <summary>
    /// Options for loading a library into a project.
    /// </summary>
    public class LoadLibraryOptions
    {
        /// <summary>
        /// Options used when the caller passes none: the user is notified of library updates.
        /// </summary>
        public static LoadLibraryOptions Default => new LoadLibraryOptions();

        /// <summary>
        /// When true, the user is not notified that the loaded library was updated.
        /// </summary>
        public bool SuppressUserUpdateNotification { get; set; }
    }
}
