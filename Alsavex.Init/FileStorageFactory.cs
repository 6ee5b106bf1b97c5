/*
 * Creates the client for an external file store selected by StorageProvider: FTPS, Azure Blob or
 * Aspera FASP. Both public overloads lead into one protected virtual method, which a subclass can
 * override to change which client gets built. The second overload first turns a base64 key and IV
 * into CryptoSettings.
 */
namespace Alsavex.Init
{
    using System;
    using Core.Encryption;
    using Core.FileStorage;
    using Core.Validation;
    using Infrastructure.Aspera;
    using Infrastructure.Blob;
    using Infrastructure.Ftp;
    using Messages;

    internal class FileStorageFactory : IFileStorageFactory
    {
        public IExternalFilesClient GetExternalFilesClient(StorageProvider provider, string credentialsName, string credentialsSecret, Uri uri)
        {
            return GetExternalFilesClient(provider, credentialsName, credentialsSecret, uri, null);
        }

        public IExternalFilesClient GetExternalFilesClient(StorageProvider provider, string credentialsName, string credentialsSecret, Uri uri, string base64Key, string base64Iv)
        {
            CryptoSettings settings = null;

            // Settings are built only when both values are non-empty. If only one is supplied, the
            // client gets null settings, the same as when neither is. Invalid base64 makes
            // Convert.FromBase64String throw a FormatException.
            if (!string.IsNullOrEmpty(base64Key) && !string.IsNullOrEmpty(base64Iv))
            {
                var key = Convert.FromBase64String(base64Key);
                var iv = Convert.FromBase64String(base64Iv);

                settings = new CryptoSettings(key, iv);
            }

            return GetExternalFilesClient(provider, credentialsName, credentialsSecret, uri, settings);
        }

        protected virtual IExternalFilesClient GetExternalFilesClient(StorageProvider provider, string credentialsName, string credentialsSecret, Uri uri, CryptoSettings cryptoSettings)
        {
            switch (provider)
            {
                case StorageProvider.Ftps:
                    // Only the FTPS branch checks uri for null here; the other clients receive it
                    // exactly as given.
                    Validator.Argument.ValidateIsNotNull(uri, nameof(uri));
                    return new FtpsClient(uri, credentialsName, credentialsSecret, cryptoSettings);
                case StorageProvider.AzureBlob:
                    return new AzureBlobExternalFilesClient(uri, credentialsName, credentialsSecret, cryptoSettings);
                case StorageProvider.Fasp:
                    // The FASP client takes no crypto settings, so any key and IV supplied are not
                    // passed on.
                    return new AsperaFaspExternalFilesClient(uri, credentialsName, credentialsSecret);
                default:
                    throw new ContractException("External file clients are only available for Ftps and Azure Blob Storage.");
            }
        }
    }
}
