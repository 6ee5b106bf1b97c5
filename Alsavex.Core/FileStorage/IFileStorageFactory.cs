/*
 * Creates an external files client for a storage provider, URI and credentials. The second
 * overload also takes a Base64 key and IV.
 */
using System;
using Alsavex.Messages;

namespace Alsavex.Core.FileStorage
{
    public interface IFileStorageFactory
    {
        IExternalFilesClient GetExternalFilesClient(StorageProvider provider, String credentialsName, String credentialsSecret, Uri uri);
        IExternalFilesClient GetExternalFilesClient(StorageProvider provider, String credentialsName, String credentialsSecret, Uri uri, String base64Key, String base64Iv);
    }
}
