/*
 * Registers a file-store connector for Azure Blob Storage. DefineSchema declares the settings a
 * user fills in, and CreateInstance reads them back to build an Azure Storage connection string
 * for AzureBlobFileStoreInstance. A non-blank Shared Access Signature selects signature mode,
 * which requires a blob endpoint. Otherwise the account name and key are required, and the
 * optional endpoint and extra options are appended.
 */
using System;
using PeriodicStatistics;
using GalteZa;
using GalteZa.Extensions;

namespace Recording;

class AzureBlobFileStore : IFileConnectorDefinition
{
    public string Name => "AzureStorageFileStore";
    public string Description => "Connect to Azure Blob Storage.\nThe first folder specified in locations on this File Store will be the container name. For example [MyFileStore]/A/B/C.txt is a reference to the file keyed to B/C.txt inside container A.";
    public Guid UniqueID => StoreId;
    public byte[] Icon => null;
    public static readonly Guid StoreId = new("4C8AF089-4400-462E-AEF8-E944327D63B7");

    /// <summary>
    /// The property names declared here are the keys CreateInstance reads, so renaming one means
    /// changing both places. The account key and the signature are added as credential properties,
    /// unlike the plain string ones.
    /// </summary>
    public void DefineSchema(ISchemaHolder schema)
    {
        var prop1 = schema.Schema.AddListProperty("DefaultEndpointsProtocol", ["https", "http"]);
        prop1.DisplayName = "Default Endpoints Protocol";
        prop1.DefaultValue = "https";

        var prop2 = schema.Schema.AddStringProperty("AccountName");
        prop2.DisplayName = "Account Name";
        prop2.Description = "The name of the account used to access the Azure Blob Store. If this is used, then Shared Access Signature should not be specified.";

        var prop3 = schema.Schema.AddCredentialProperty("AccountKey");
        prop3.DisplayName = "Account Key";
        prop3.Description = "The key for the given Account Name used to access the Azure Blob Store. If this is used, then Shared Access Signature should not be specified.";

        var prop4 = schema.Schema.AddCredentialProperty("SharedAccessSignature");
        prop4.DisplayName = "Shared Access Signature";
        prop4.Description = "The Shared Access Signature that grants access to a resource in a storage account. If this is used, then Account Name and Account Key should not be specified.";

        var prop5 = schema.Schema.AddStringProperty("BlobEndpoint");
        prop5.DisplayName = "Blob Endpoint";
        prop5.Description = "Endpoint of the blob store to use. Optional if using the Account Name and Account Key, required if using the Shared Access Signature.";
    
        var prop6 = schema.Schema.AddStringProperty("AdditionalOptions");
        prop6.DisplayName = "Additional Options";
        prop6.Description = "Any additional options that should be appended to the underlying Azure connection string.";
    }

    public IFileStore CreateInstance(IPropertyHolder context)
    {
        // A missing protocol falls back to https here, and a blank one falls back in the
        // account-key branch; the signature branch never uses the protocol.
        var protocol = context.Properties["DefaultEndpointsProtocol"]?.Value?.ToString();
        if (protocol == null)
            protocol = "https";

        var accountName = context.Properties["AccountName"]?.Value?.ToString();
        var accountKey = context.Properties["AccountKey"]?.Value?.ToString();

        var sharedAccessSignature = context.Properties["SharedAccessSignature"]?.Value?.ToString();

        var blobEndpoint = context.Properties["BlobEndpoint"]?.Value?.ToString();

        var additionalOptions = context.Properties["AdditionalOptions"]?.Value?.ToString();

        // A non-blank signature takes precedence, and the account name and key are then ignored
        // even if set.
        if (!string.IsNullOrWhiteSpace(sharedAccessSignature))
        {
            // Signature mode has no account name to derive an endpoint from, so an explicit one is
            // required here.
            if (string.IsNullOrWhiteSpace(blobEndpoint))
                throw new InvalidOperationException("Must provide a value for 'Blob Endpoint' if specifying 'Shared Access Signature'");

            if (string.IsNullOrWhiteSpace(additionalOptions))
                return new AzureBlobFileStoreInstance($"BlobEndpoint={blobEndpoint};SharedAccessSignature={sharedAccessSignature}");

            // A single trailing semicolon is dropped so the options join the signature with one
            // separator: endpoint E, options Foo=1; and signature S give
            // BlobEndpoint=E;Foo=1;SharedAccessSignature=S.
            if (additionalOptions.EndsWith(";"))
                additionalOptions = additionalOptions[..^1];

            return new AzureBlobFileStoreInstance($"BlobEndpoint={blobEndpoint};{additionalOptions};SharedAccessSignature={sharedAccessSignature}");
        }
        else
        {
            // Without a signature, both account fields are required, and a blank value counts as
            // missing.
            if (string.IsNullOrWhiteSpace(accountName) || string.IsNullOrWhiteSpace(accountKey))
                throw new InvalidOperationException("Must provide values for both 'Account Name' and 'Account Key'");

            if (string.IsNullOrWhiteSpace(protocol))
                protocol = "https";

            // With protocol https, name n and key k, this gives
            // DefaultEndpointsProtocol=https;AccountName=n;AccountKey=k. Then ;BlobEndpoint=...
            // and the extra options are appended in that order when present, with no trimming of a
            // trailing semicolon.
            var connectionString = $"DefaultEndpointsProtocol={protocol};AccountName={accountName};AccountKey={accountKey}";

            if (!string.IsNullOrWhiteSpace(blobEndpoint))
                connectionString += $";BlobEndpoint={blobEndpoint}";

            if (!string.IsNullOrWhiteSpace(additionalOptions))
                connectionString += $";{additionalOptions}";

            return new AzureBlobFileStoreInstance(connectionString);
        }
    }
}
