/*
 * Converts a list of key seeds to and from a signed PSKC XML document. ToPskc checks both RSA
 * certificates, creates a random HMAC key, encrypts that key and each seed with RSA-OAEP under the
 * encryption certificate's public key, MACs each encrypted seed, serializes a PskcDocument and
 * appends an enveloped XML-DSIG RSA-SHA512 signature. FromPskc reverses this in a fixed order:
 * verify the single signature against the embedded signer certificate, deserialize, match the
 * encryption certificate to the caller's certificate by thumbprint, decrypt the MAC key, then
 * check each seed's MAC before decrypting it.
 */
using Calsato.Security.Containers.Common;
using Calsato.Security.Containers.Pskc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Calsato.Security.Containers
{
    /// <summary>
    /// Contains a collection of key seeds.
    /// </summary>
    /// <remarks>
    /// A key seed is a secret that is used to derive multiple sessions keys in Calsato Store.<br />
    /// An Calsato Store can only derive a session key from a key seed, if the ID of the key seed is known.<br />
    /// The initialization vector of the session key is required to derive the session key.<br />
    /// Both the key seed and the initialization vector are secrets. These secrets must never be transmitted in plain format.<br />
    /// <br />
    /// Note that key seeds must be transmitted together with their respective content key ID in a content key container.
    /// </remarks>
    public sealed class KeySeedContainer
    {
        /// <summary>
        /// Runs once before the type is first used and registers the signature description under
        /// the rsa-sha512 URI, so that SignedXml in both ToPskc and FromPskc can resolve
        /// SignatureMethod; without this mapping, computing or checking the signature cannot find
        /// an implementation for that URI.
        /// </summary>
        static KeySeedContainer()
        {
            CryptoConfig.AddAlgorithm(typeof(RsaPkcs1Sha512SignatureDescription), Identifier.XmlDsigRsaSha512);
        }

        /// <summary>
        /// Collection of key seeds in this container that will be encrypted to be transmitted safely.
        /// </summary>
        /// <seealso cref="FromPskc"/>
        /// <seealso cref="ToPskc"/>
        public List<KeySeed> KeySeeds { get; } = new List<KeySeed>();

        /// <summary>
        /// Encrypts the key seeds contained in this container and returns a PSKC document in an UTF-8 formatted XML string.
        /// </summary>
        /// <param name="encryptionCertificate">Certificate containing the public RSA key that should be used to encrypt the key seed container.</param>
        /// <param name="signingCertificate">Certificate containing the private RSA key that should be used to sign the key seed container.</param>
        /// <exception cref="ArgumentNullException">Certificate must not be null.</exception>
        /// <exception cref="InvalidEncryptionCertificateException">Encryption certificate is invalid.</exception>
        /// <exception cref="InvalidSigningCertificateException">Signing certificate is invalid.</exception>
        /// <exception cref="InvalidOperationException">KeySeeds must contain at least 1 key seed.</exception>
        public string ToPskc(X509Certificate2 encryptionCertificate, X509Certificate2 signingCertificate)
        {
            if (encryptionCertificate == null)
            {
                throw new ArgumentNullException(nameof(encryptionCertificate));
            }
            if (signingCertificate == null)
            {
                throw new ArgumentNullException(nameof(signingCertificate));
            }

            // The `as` cast yields null instead of throwing when the key is not an
            // RSACryptoServiceProvider, and the next check turns that into
            // InvalidEncryptionCertificateException.
            var encryptionKey = encryptionCertificate.PublicKey.Key as RSACryptoServiceProvider;

            if (encryptionKey == null)
            {
                throw new InvalidEncryptionCertificateException("The public key must be an RSA key.");
            }
            if (!signingCertificate.HasPrivateKey)
            {
                throw new InvalidSigningCertificateException("The certificate must have a private RSA key.");
            }

            var signingKey = signingCertificate.PrivateKey as RSACryptoServiceProvider;

            if (signingKey == null)
            {
                throw new InvalidSigningCertificateException("The private key must be an RSA key.");
            }
            // The signing key is exported further down into a fresh provider, so exportability is
            // checked here to fail early with a specific exception rather than deep inside the
            // signing step.
            if (!signingKey.CspKeyContainerInfo.Exportable)
            {
                throw new InvalidSigningCertificateException("The private key must be exportable.");
            }

            // All certificate checks run before the content check and before any random bytes or
            // ciphertext are produced, so invalid input never leaves partial work behind.
            if (encryptionKey.KeySize < 2048)
            {
                throw new InvalidEncryptionCertificateException("The size of the public key must be at least 2048 bits long.");
            }
            if (signingKey.KeySize < 2048)
            {
                throw new InvalidSigningCertificateException("The size of the private key must be at least 2048 bits long.");
            }

            // An empty container is rejected even though an empty document could still be
            // serialized and signed.
            if (KeySeeds.Count == 0)
            {
                throw new InvalidOperationException("The key seed container must contain at least 1 key seed.");
            }

            // 64 bytes is 512 bits, the output size of SHA-512. A new key is drawn on every call,
            // so each document has its own MAC key, and it leaves this method only in RSA-OAEP
            // encrypted form.
            var macKey = new byte[64];

            using (var gen = new RNGCryptoServiceProvider())
            {
                gen.GetBytes(macKey);
            }

            // Encrypt(..., true) selects OAEP padding, matching the RsaOaep identifier written
            // beside the ciphertext. OAEP with SHA-1 on a 2048-bit key takes at most 256 - 2*20 -
            // 2 = 214 bytes, so the 64-byte MAC key fits; the same limit applies to each key
            // seed's Data below.
            var pskcDocument = new PskcDocument()
            {
                Version = "1.0",
                MacMethod = new MacMethod()
                {
                    Algorithm = Identifier.XmlDsigHmacSha512,
                    MacKey = new EncryptedValue()
                    {
                        CipherData = new Calsato.Security.Containers.Common.CipherData()
                        {
                            CipherValue = encryptionKey.Encrypt(macKey, true)
                        },
                        EncryptionMethod = new Calsato.Security.Containers.Common.EncryptionMethod()
                        {
                            Algorithm = Identifier.RsaOaep
                        }
                    }
                },
                EncryptionKey = new EncryptionKey()
                {
                    X509Data = new X509Data()
                    {
                        X509Certificate = encryptionCertificate.GetRawCertData()
                    }
                }
            };

            // Each seed is encrypted on its own, and the MAC is computed over the ciphertext
            // rather than the plain seed, which lets FromPskc reject a tampered package before
            // decrypting it.
            foreach (var keySeed in KeySeeds)
            {
                var encryptedKeySeed = encryptionKey.Encrypt(keySeed.Data, true);

                var mac = default(byte[]);

                using (var hmac = new HMACSHA512(macKey))
                {
                    mac = hmac.ComputeHash(encryptedKeySeed);
                }

                pskcDocument.KeyPackages.Add(new KeyPackage()
                {
                    Key = new Calsato.Security.Containers.Pskc.Key()
                    {
                        Algorithm = Identifier.CalsatoKeySeed,
                        Id = keySeed.Id,
                        Data = new Calsato.Security.Containers.Common.Data()
                        {
                            Secret = new Calsato.Security.Containers.Common.Secret()
                            {
                                EncryptedValue = new EncryptedValue()
                                {
                                    CipherData = new Calsato.Security.Containers.Common.CipherData()
                                    {
                                        CipherValue = encryptedKeySeed
                                    },
                                    EncryptionMethod = new Calsato.Security.Containers.Common.EncryptionMethod()
                                    {
                                        Algorithm = Identifier.RsaOaep
                                    }
                                },
                                ValueMac = mac
                            }
                        }
                    }
                });
            }

            // The document is written through a UTF-8 StreamWriter into memory and then read back
            // into a string. The StreamReader detects and drops the byte order mark, so the string
            // starts with the XML declaration.
            var xml = default(string);

            using (var stream = new MemoryStream())
            {
                using (var sw = new StreamWriter(stream, Encoding.UTF8))
                {
                    // These prefixes make the output use ds, pskc and xenc instead of generated
                    // prefixes. FromPskc binds the same prefixes in its namespace manager, though
                    // its XPath matches by namespace URI, not by prefix.
                    var namespaces = new XmlSerializerNamespaces();
                    namespaces.Add(XmlPrefix.DigitalSignature, XmlNamespace.DigitalSignature);
                    namespaces.Add(XmlPrefix.Pskc, XmlNamespace.Pskc);
                    namespaces.Add(XmlPrefix.Encryption, XmlNamespace.Encryption);
                    var serializer = new XmlSerializer(typeof(PskcDocument));
                    serializer.Serialize(sw, pskcDocument, namespaces);
                    stream.Seek(0, SeekOrigin.Begin);
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        xml = reader.ReadToEnd();
                    }
                }
            }

            // The private parameters are copied into a provider owned by this block, which
            // disposes it after signing; this copy is the step that needs the exportable key
            // checked earlier.
            using (var exportedSigningKey = new RSACryptoServiceProvider())
            {
                exportedSigningKey.ImportParameters(signingKey.ExportParameters(true));
                var xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(xml);
                // An empty Uri references the whole document. The enveloped transform removes the
                // Signature element from the digest input, so appending the signature to the same
                // root afterwards does not change the digest.
                var reference = new Reference()
                {
                    Uri = string.Empty,
                    DigestMethod = Identifier.XmlEncSha512
                };
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                var signedXml = new SignedXml(xmlDocument)
                {
                    SigningKey = exportedSigningKey
                };
                signedXml.AddReference(reference);
                signedXml.SignedInfo.SignatureMethod = Identifier.XmlDsigRsaSha512;
                // Inclusive canonical XML without comments is used both when signing here and when
                // SignedXml reloads this SignedInfo during verification.
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigCanonicalizationUrl;
                // The signer certificate goes into ds:KeyInfo/ds:X509Data, the exact path FromPskc
                // reads to get the key it verifies with.
                signedXml.KeyInfo.AddClause(new KeyInfoX509Data(signingCertificate));
                signedXml.ComputeSignature();
                var xmlSignature = signedXml.GetXml();
                // The Signature becomes the last direct child of the KeyContainer root, where
                // FromPskc's XPath expects it. ImportNode is needed because GetXml returns an
                // element owned by a different document.
                xmlDocument.DocumentElement.AppendChild(xmlDocument.ImportNode(xmlSignature, true));
                return xmlDocument.OuterXml;
            }
        }

        /// <summary>
        /// Returns a Key Seed Container by decrypting the PSKC document.
        /// </summary>
        /// <param name="pskc">PSKC document in an UTF-8 formatted XML string.</param>
        /// <param name="decryptionCertificate">Certificate containing the private RSA key that should be used to decrypt the key seed container.</param>
        /// <exception cref="ArgumentNullException">PSKC or certificate must not be null.</exception>
        /// <exception cref="InvalidDecryptionCertificateException">Decryption certificate is invalid.</exception>
        /// <exception cref="InvalidPskcException">PSKC is invalid.</exception>
        public static KeySeedContainer FromPskc(string pskc, X509Certificate2 decryptionCertificate)
        {
            // A blank or whitespace-only string is reported as ArgumentNullException, the same as
            // null.
            if (string.IsNullOrWhiteSpace(pskc))
            {
                throw new ArgumentNullException(nameof(pskc));
            }
            if (decryptionCertificate == null)
            {
                throw new ArgumentNullException(nameof(decryptionCertificate));
            }
            if (!decryptionCertificate.HasPrivateKey)
            {
                throw new InvalidDecryptionCertificateException("The certificate must have a private RSA key.");
            }

            // Only decryption happens with this key, so unlike ToPskc no exportability is
            // required.
            var decryptionKey = decryptionCertificate.PrivateKey as RSACryptoServiceProvider;

            if (decryptionKey == null)
            {
                throw new InvalidDecryptionCertificateException("The private key must be an RSA key.");
            }

            if (decryptionKey.KeySize < 2048)
            {
                throw new InvalidDecryptionCertificateException("The size of the private key must be at least 2048 bits long.");
            }

            var xmlDocument = new XmlDocument();
            // With no resolver, LoadXml resolves no external DTDs or entities while parsing the
            // input.
            xmlDocument.XmlResolver = null;
            var xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
            xmlNamespaceManager.AddNamespace(XmlPrefix.DigitalSignature, XmlNamespace.DigitalSignature);
            xmlNamespaceManager.AddNamespace(XmlPrefix.Pskc, XmlNamespace.Pskc);
            xmlNamespaceManager.AddNamespace(XmlPrefix.Encryption, XmlNamespace.Encryption);
            var signatureXmlNodes = default(XmlNodeList);

            try
            {
                xmlDocument.LoadXml(pskc);
                // The path is anchored at the root, so only a Signature that is a direct child of
                // KeyContainer counts; one nested elsewhere gives a count of zero. Parse errors
                // are wrapped in InvalidPskcException.
                signatureXmlNodes = xmlDocument.SelectNodes($"/{XmlPrefix.Pskc}:KeyContainer/{XmlPrefix.DigitalSignature}:Signature", xmlNamespaceManager);
            }
            catch (Exception e)
            {
                throw new InvalidPskcException("Invalid PSKC provided.", e);
            }

            // Exactly one signature must be present, which keeps the element passed to LoadXml
            // below unambiguous.
            if (signatureXmlNodes.Count < 1)
            {
                throw new InvalidPskcException("The signature XML-element is missing.");
            }
            if (signatureXmlNodes.Count > 1)
            {
                throw new InvalidPskcException("Only 1 signature XML-element must be present.");
            }

            var certificateXmlNodes = signatureXmlNodes[0].SelectNodes($"{XmlPrefix.DigitalSignature}:KeyInfo/{XmlPrefix.DigitalSignature}:X509Data/{XmlPrefix.DigitalSignature}:X509Certificate", xmlNamespaceManager);

            if (certificateXmlNodes.Count < 1)
            {
                throw new InvalidPskcException("The signature XML-element does not contain the certificate of the signer.");
            }
            if (certificateXmlNodes.Count > 1)
            {
                throw new InvalidPskcException("Only 1 certificate of the signer must be present in the signature XML-element.");
            }

            var signingCertificate = default(X509Certificate2);

            try
            {
                // The element text is base64-decoded and parsed. Bad base64 and bad certificate
                // bytes both surface as InvalidPskcException.
                signingCertificate = new X509Certificate2(Convert.FromBase64String(certificateXmlNodes[0].InnerText));
            }
            catch (Exception e)
            {
                throw new InvalidPskcException("The certificate of the signer is invalid.", e);
            }

            var signedXml = new SignedXml(xmlDocument);
            signedXml.LoadXml((XmlElement)signatureXmlNodes[0]);

            // Passing true means only the signature value and references are verified against the
            // certificate's public key; the certificate chain is not built or checked here.
            if (!signedXml.CheckSignature(signingCertificate, true))
            {
                throw new InvalidSignatureException("The provided PSKC has an invalid signature. The PSKC data is tampered and cannot be trusted.");
            }

            var pskcDocument = default(PskcDocument);

            // The object model is deserialized from the original string, separately from
            // xmlDocument; XmlSerializer ignores the unmapped Signature element.
            using (var sr = new StringReader(pskc))
            {
                var serializer = new XmlSerializer(typeof(PskcDocument));

                try
                {
                    pskcDocument = (PskcDocument)serializer.Deserialize(sr);
                }
                catch (Exception e)
                {
                    throw new InvalidPskcException("Invalid PSKC provided.", e);
                }
            }

            var x509Certificate = pskcDocument.EncryptionKey?.X509Data?.X509Certificate;
            var encryptionCertificate = default(X509Certificate2);

            try
            {
                encryptionCertificate = new X509Certificate2(x509Certificate);
            }
            catch (CryptographicException e)
            {
                throw new InvalidPskcException("Invalid certificate provided in the encryption key XML-element.", e);
            }
            // A thumbprint mismatch is detected before any RSA decryption, so a caller holding the
            // wrong certificate gets InvalidDecryptionCertificateException instead of a padding
            // error.
            if (encryptionCertificate.Thumbprint != decryptionCertificate.Thumbprint)
            {
                throw new InvalidDecryptionCertificateException("The provided decryption certificate cannot be used. The PSKC was encrypted using another certificate.");
            }

            var encryptedMacKeyBytes = pskcDocument.MacMethod?.MacKey?.CipherData?.CipherValue;

            if (encryptedMacKeyBytes == null)
            {
                throw new InvalidPskcException("The MAC key is missing.");
            }

            // OAEP decryption with the private key; if the ciphertext does not decrypt under this
            // key, a CryptographicException propagates unwrapped.
            var macKeyBytes = decryptionKey.Decrypt(encryptedMacKeyBytes, true);

            var keySeedContainer = new KeySeedContainer();

            // Any missing part or bad MAC in any package aborts the whole call, so no partially
            // filled container is ever returned.
            foreach (var keyPackage in pskcDocument.KeyPackages)
            {
                var cipherBytes = keyPackage?.Key?.Data?.Secret?.EncryptedValue?.CipherData?.CipherValue;
                if (cipherBytes == null)
                {
                    throw new InvalidPskcException("The encrypted key seed is missing.");
                }

                var encryptedKeySeedMac = keyPackage.Key?.Data?.Secret?.ValueMac;
                if (encryptedKeySeedMac == null)
                {
                    throw new InvalidPskcException("The MAC of the encrypted key seed is missing.");
                }

                using (var hmac = new HMACSHA512(macKeyBytes))
                {
                    // SequenceEqual compares length and every byte, so a truncated MAC, or a full
                    // 64-byte MAC that differs in one byte, fails the same way.
                    if (!hmac.ComputeHash(cipherBytes).SequenceEqual(encryptedKeySeedMac))
                    {
                        throw new InvalidPskcException($"The MAC of the encrypted key seed (ID: {keyPackage.Key.Id}) is invalid. " +
                            $"The key seed is tampered and cannot be trusted.");
                    }
                }

                // Decryption happens only after the MAC check has passed, and the seed keeps the
                // Id read from the Key element's attribute.
                var decryptedKeySeedBytes = decryptionKey.Decrypt(keyPackage.Key.Data.Secret.EncryptedValue.CipherData.CipherValue, true);

                keySeedContainer.KeySeeds.Add(new KeySeed()
                {
                    Id = keyPackage.Key.Id,
                    Data = decryptedKeySeedBytes
                });
            }

            return keySeedContainer;
        }
    }
}
