/*
 * Contract for encrypting or decrypting one stream into another asynchronously, taking a
 * processing token and returning the crypto settings involved.
 */
using System.IO;
using System.Threading.Tasks;
using Alsavex.Core.Processing;

namespace Alsavex.Core.Encryption
{
    public interface ICryptoService
    {
        Task<CryptoSettings> EncryptStream(Stream inputStream, Stream outputStream, ProcessingToken token);
        Task<CryptoSettings> DecryptStream(Stream inputStream, Stream outputStream, ProcessingToken token);
    }
}
