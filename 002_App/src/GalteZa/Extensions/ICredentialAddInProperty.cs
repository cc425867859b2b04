namespace GalteZa.Extensions
{
    public interface ICredentialAddInProperty : IAddInProperty
    {
        /// <summary>
        /// Read-only here, so an add-in cannot change it through this interface.
        /// </summary>
        bool ValueShouldBeEncrypted { get; }
    }
}
