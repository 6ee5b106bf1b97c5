/*
 * Builds self-signed RSA certificates with BouncyCastle and loads them into X509Certificate2
 * through an in-memory PKCS#12 store, so each one carries its private key. Recipient, Signer and
 * Other each get their own key pair when the class is first used.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Alsavex.Tests.Containers
{
    /// <summary>
    /// Self-signed RSA-2048 certificates with exportable private keys, made once per test run.
    /// </summary>
    public static class TestCertificates
    {
        public static readonly X509Certificate2 Recipient = Create("CN=Recipient");
        public static readonly X509Certificate2 Signer = Create("CN=Signer");
        public static readonly X509Certificate2 Other = Create("CN=Other");

        public static X509Certificate2 Create(string subject)
        {
            // The key pair comes from a .NET provider and is converted to BouncyCastle types for
            // the generator.
            var keys = DotNetUtilities.GetRsaKeyPair(new RSACryptoServiceProvider(2048));
            var name = new X509Name(subject);
            var generator = new X509V3CertificateGenerator();
            // Issuer and subject use the same name, which makes the certificate self-signed; all
            // three certificates share serial number 1.
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(keys.Public);
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private));
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });

            using (var pfx = new MemoryStream())
            {
                // The store is saved with an empty password, which string.Empty matches on
                // loading; Exportable lets the private key be exported again.
                store.Save(pfx, new char[0], new SecureRandom());
                return new X509Certificate2(pfx.ToArray(), string.Empty, X509KeyStorageFlags.Exportable);
            }
        }
    }
}
