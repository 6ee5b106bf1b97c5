/*
 * Chooses how blob contents are encrypted or decrypted. Each instance is built by one of three
 * static factories that fix a mode, and GetCryptoService turns that mode into a crypto service for
 * a given blob. External mode uses a key and IV supplied up front, Internal builds a service from
 * the blob itself, and None yields null.
 */
using Microsoft.WindowsAzure.Storage.Blob;
using Alsavex.Core.Encryption;
using Alsavex.Infrastructure.Encryption;

namespace Alsavex.Infrastructure.Blob
{
    public class AzureBlobEncryptionFactory
    {
        private readonly EncryptionType _encryptionType;
        /// <summary>
        /// Set only by External(); in the other modes both arrays stay null.
        /// </summary>
        private byte[] _iv;
        private byte[] _key;

        private AzureBlobEncryptionFactory(EncryptionType encryptionType)
        {
            _encryptionType = encryptionType;
        }

        public ICryptoService GetCryptoService(CloudBlockBlob cloudBlockBlob)
        {
            switch (_encryptionType)
            {
                case EncryptionType.External:
                    return new KeyIvCryptoService(_key, _iv);
                case EncryptionType.Internal:
                    return new InternalBlobStorageCryptoService(cloudBlockBlob);
                default:
                    // None falls through to here, so callers get null rather than a service.
                    return null;
            }
        }

        public static AzureBlobEncryptionFactory None()
        {
            return new AzureBlobEncryptionFactory(EncryptionType.None);
        }

        public static AzureBlobEncryptionFactory External(byte[] key, byte[] iv)
        {
            // The private fields are reachable from this initializer because the factory is a
            // member of the class.
            return new AzureBlobEncryptionFactory(EncryptionType.External) {_key = key, _iv = iv};
        }

        public static AzureBlobEncryptionFactory Internal() => new AzureBlobEncryptionFactory(EncryptionType.Internal);

        private enum EncryptionType
        {
            None,
            Internal,
            External
        }
    }
}
