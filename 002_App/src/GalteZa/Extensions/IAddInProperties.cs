namespace GalteZa.Extensions
{
    /// <summary>
    /// Each Add method takes the property's name and returns a typed handle for configuring that
    /// property further.
    /// </summary>
    public interface IAddInProperties
    {
        IBooleanAddInProperty AddBooleanProperty(string name);
        ICredentialAddInProperty AddCredentialProperty(string name);
        IFilesLocationAddInProperty AddFilesLocationProperty(string name);
        IListAddInProperty AddListProperty(string name, string[] values);
        IRealAddInProperty AddRealProperty(string name);
        IStringAddInProperty AddStringProperty(string name);
        IFileAddInProperty AddFileProperty(string name);
        INameValuePairsAddInProperty AddNameValuePairsProperty(string name, string[] columnNames);
        IXSLTAddInProperty AddXSLTProperty(string name);
    }
}
