namespace GalteZa
{
    public interface IDataConnectorConfigurationValues
    {
        /// <summary>
        /// Keyed by add-in name; both the key and the value are plain strings.
        /// </summary>
        string this[string addInName] { get; set; }
    }
}
