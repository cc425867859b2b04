namespace GalteZa
{
    public interface IDataExportBindings : INamedDorvetecCollection<IDataExportBinding>
    {
        /// <summary>
        /// Settable, so which binding is active can change without editing the collection.
        /// </summary>
        IDataExportBinding ActiveExportBinding { get; set; }
    }
}
