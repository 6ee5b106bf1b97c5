using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage.Blob;
using Alsavex.Core.Configuration;
using Alsavex.Core.Encryption;
using Alsavex.Core.Processing;

namespace Alsavex.Infrastructure.Encryption
{
    /// <summary>
    /// Encrypts the service's own blobs at rest with the configured Rijndael key. A random IV and
    /// the key version are kept in the blob's metadata; blobs written under an older version are
    /// read with the old key.
    /// </summary>
    public class InternalBlobStorageCryptoService : ICryptoService
    {
        private const string IvMetadataName = "EncryptionIv";
        private const string KeyVersionMetadataName = "EncryptionKeyVersion";

        private readonly CloudBlockBlob _blob;

        public InternalBlobStorageCryptoService(CloudBlockBlob blob)
        {
            _blob = blob;
        }

        public Task<CryptoSettings> EncryptStream(Stream inputStream, Stream outputStream, ProcessingToken token)
        {
            byte[] iv;
            using (var aes = Aes.Create())
            {
                iv = aes.IV;
            }

            // Set before the write stream commits, which sends the metadata with the block list.
            _blob.Metadata[IvMetadataName] = Convert.ToBase64String(iv);
            _blob.Metadata[KeyVersionMetadataName] = AlsavexConfigurationManager.RijndaelEncryptionKeyCurrentVersion.ToString();

            var key = Convert.FromBase64String(AlsavexConfigurationManager.RijndaelEncryptionKey);
            return new KeyIvCryptoService(key, iv).EncryptStream(inputStream, outputStream, token);
        }

        public async Task<CryptoSettings> DecryptStream(Stream inputStream, Stream outputStream, ProcessingToken token)
        {
            if (!_blob.Metadata.ContainsKey(IvMetadataName))
            {
                await _blob.FetchAttributesAsync();
            }

            if (!_blob.Metadata.TryGetValue(IvMetadataName, out var base64Iv))
            {
                // Written without encryption: copied as it is.
                await inputStream.CopyToAsync(outputStream);
                return new CryptoSettings();
            }

            var keyIsCurrent = _blob.Metadata[KeyVersionMetadataName] == AlsavexConfigurationManager.RijndaelEncryptionKeyCurrentVersion.ToString();
            var key = Convert.FromBase64String(keyIsCurrent
                ? AlsavexConfigurationManager.RijndaelEncryptionKey
                : AlsavexConfigurationManager.OldRijndaelEncryptionKey);

            return await new KeyIvCryptoService(key, Convert.FromBase64String(base64Iv)).DecryptStream(inputStream, outputStream, token);
        }
    }
}
