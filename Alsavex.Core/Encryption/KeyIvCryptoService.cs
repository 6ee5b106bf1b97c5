/*
 * Encrypts or decrypts a whole stream with AES in CBC mode and PKCS7 padding, using the key and IV
 * given at construction. Both public methods run Transform, which reads chunks, transforms only
 * the whole cipher blocks of each read and carries the leftover bytes into the next read.
 * TransformFinalBlock then handles the tail. While it loops it checks for cancellation after each
 * read and sends a heartbeat at most once per interval. The returned settings carry the cipher
 * name and this IV.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Alsavex.Core.Processing;

namespace Alsavex.Core.Encryption
{
    /// <summary>
    /// AES-CBC with PKCS7 padding and a given key and IV (no header), streamed in chunks. Sends
    /// heartbeats while it works and leaves the output stream open.
    /// </summary>
    public class KeyIvCryptoService : ICryptoService
    {
        /// <summary>
        /// Largest read per pass; whole blocks of it are transformed at once.
        /// </summary>
        private const int ChunkSize = 81920;
        private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(1);

        private readonly byte[] _key;
        private readonly byte[] _iv;

        public KeyIvCryptoService(byte[] key, byte[] iv)
        {
            _key = key;
            _iv = iv;
        }

        public Task<CryptoSettings> EncryptStream(Stream inputStream, Stream outputStream, ProcessingToken token)
        {
            return Transform(inputStream, outputStream, token, true);
        }

        public Task<CryptoSettings> DecryptStream(Stream inputStream, Stream outputStream, ProcessingToken token)
        {
            return Transform(inputStream, outputStream, token, false);
        }

        private async Task<CryptoSettings> Transform(Stream input, Stream output, ProcessingToken token, bool encrypt)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (var transform = encrypt ? aes.CreateEncryptor(_key, _iv) : aes.CreateDecryptor(_key, _iv))
                {
                    var blockSize = transform.InputBlockSize;
                    var buffer = new byte[ChunkSize];
                    // One block larger than a chunk, so there is room for a block the transform
                    // held back from an earlier call and releases with this one.
                    var transformed = new byte[ChunkSize + blockSize];
                    var filled = 0;
                    var sinceHeartbeat = Stopwatch.StartNew();
                    int read;
                    // Each read appends after the leftover bytes, which number less than one
                    // block. For example, with 16-byte blocks a 100-byte read transforms 96 bytes,
                    // moves 4 to the front, and the next read starts at offset 4.
                    while ((read = await input.ReadAsync(buffer, filled, buffer.Length - filled, token.CancellationToken)) > 0)
                    {
                        filled += read;
                        // Whole blocks are transformed now, the rest waits for the next read.
                        var whole = filled - filled % blockSize;
                        if (whole > 0)
                        {
                            var count = transform.TransformBlock(buffer, 0, whole, transformed, 0);
                            await output.WriteAsync(transformed, 0, count, token.CancellationToken);
                            Buffer.BlockCopy(buffer, whole, buffer, 0, filled - whole);
                            filled -= whole;
                        }

                        // Cancellation is checked between chunks as well as inside the async reads
                        // and writes.
                        token.ThrowIfCancellationRequested();
                        if (sinceHeartbeat.Elapsed >= HeartbeatInterval)
                        {
                            await token.SendHeartbeatAsync();
                            sinceHeartbeat.Restart();
                        }
                    }

                    // Encrypting pads the 0 to 15 leftover bytes into a final block, so an empty
                    // input still gives one 16-byte block. Decrypting checks and strips the
                    // padding and throws CryptographicException when it is invalid, as a wrong key
                    // gives.
                    var last = transform.TransformFinalBlock(buffer, 0, filled);
                    await output.WriteAsync(last, 0, last.Length, token.CancellationToken);
                    await output.FlushAsync(token.CancellationToken);
                }
            }

            return new CryptoSettings { Cipher = "AES-CBC-PKCS7", InitializationVector = _iv };
        }
    }
}
