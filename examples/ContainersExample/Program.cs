/*
 * Creates a self-signed RSA certificate, then round-trips two containers through it: a CPIX
 * holding one random 16-byte content key and a PSKC holding one random 30-byte key seed. Each
 * container is written with the same certificate for both arguments of ToCpix or ToPskc and read
 * back with FromCpix or FromPskc. The Base64 key data is printed before and after, so the two can
 * be compared.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Calsato.Security.Containers;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace ContainersExample
{
    /// <summary>
    /// Writes a CPIX with one content key and a PSKC with one key seed, signed, and reads both back.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var certificate = CreateCertificate("CN=ContainersExample");

            var contentKeys = new ContentKeyContainer();
            contentKeys.ContentKeys.Add(new ContentKey { Id = Guid.NewGuid(), Data = RandomBytes(16) });
            Console.WriteLine("Content key written: " + Convert.ToBase64String(contentKeys.ContentKeys[0].Data));
            var cpix = contentKeys.ToCpix(certificate, certificate);
            Console.WriteLine("CPIX: " + cpix.Length + " characters");

            // The keys read back are printed with their IDs, so each can be matched to the one
            // written.
            foreach (var contentKey in ContentKeyContainer.FromCpix(cpix, certificate).ContentKeys)
            {
                Console.WriteLine($"Content key read back ({contentKey.Id}): {Convert.ToBase64String(contentKey.Data)}");
            }

            var keySeeds = new KeySeedContainer();
            keySeeds.KeySeeds.Add(new KeySeed { Id = Guid.NewGuid(), Data = RandomBytes(30) });
            Console.WriteLine("Key seed written: " + Convert.ToBase64String(keySeeds.KeySeeds[0].Data));
            var pskc = keySeeds.ToPskc(certificate, certificate);
            Console.WriteLine("PSKC: " + pskc.Length + " characters");

            foreach (var keySeed in KeySeedContainer.FromPskc(pskc, certificate).KeySeeds)
            {
                Console.WriteLine($"Key seed read back ({keySeed.Id}): {Convert.ToBase64String(keySeed.Data)}");
            }
        }

        private static X509Certificate2 CreateCertificate(string subject)
        {
            // BouncyCastle builds the certificate, so the .NET RSA key is first turned into a
            // BouncyCastle key pair.
            var keys = DotNetUtilities.GetRsaKeyPair(new RSACryptoServiceProvider(2048));
            var name = new X509Name(subject);
            var generator = new X509V3CertificateGenerator();
            // Issuer and subject are the same name and the key signs its own certificate, so it is
            // self-signed; validity runs from a day before now to a year after.
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(keys.Public);
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private));
            // The key and certificate go through an in-memory PKCS#12 so that the loaded
            // X509Certificate2 carries the private key; the empty password is used on both sides.
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });

            using (var pfx = new MemoryStream())
            {
                store.Save(pfx, new char[0], new SecureRandom());
                return new X509Certificate2(pfx.ToArray(), string.Empty, X509KeyStorageFlags.Exportable);
            }
        }

        private static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            // RandomNumberGenerator fills the buffer with cryptographically strong bytes.
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }
    }
}
