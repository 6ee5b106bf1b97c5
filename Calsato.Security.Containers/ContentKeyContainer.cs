/*
 * Holds a list of content keys and converts it to and from a signed, encrypted CPIX XML string.
 * ToCpix generates a random 32-byte document key and a random 64-byte MAC key and wraps both with
 * the recipient certificate's RSA public key using OAEP. It then encrypts each content key with
 * AES-256-CBC under its own random IV, attaches an HMAC-SHA512 over IV plus ciphertext, serializes
 * the CpixDocument and appends an enveloped RSA-SHA512 XML signature. FromCpix runs the reverse
 * path: it verifies the single signature first, then deserializes, unwraps both keys for the
 * matching delivery certificate, checks each MAC and only then decrypts. The static constructor
 * registers the SHA-512 signature description that both signing and verification need.
 */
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
using Calsato.Security.Containers.Common;
using Calsato.Security.Containers.Cpix;

namespace Calsato.Security.Containers
{
    /// <summary>
    /// Represents a CPIX container of content keys.
    /// </summary>
    public sealed class ContentKeyContainer
    {
        /// <summary>
        /// Initializes a container of content keys.
        /// </summary>
        static ContentKeyContainer()
        {
            // Enables SHA-512 RSA signatures which are not supported by default by .NET Framework 4.5
            // Without this statement signature creation and validation raise cryptographic exceptions
            // because the RSACryptoServiceProvider class can't find the SHA-512 RSA signature implementation
            CryptoConfig.AddAlgorithm(typeof(RsaPkcs1Sha512SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512");
        }

        /// <summary>
        /// Serializes <see cref="ContentKeys"/> and returns a signed and encrypted string in CPIX format.
        /// </summary>
        /// <param name="encryptionCertificate">The certificate used to encrypt secret data in CPIX.</param>
        /// <param name="signingCertificate">The certificate used to sign the XML-representation of CPIX.</param>
        public string ToCpix(X509Certificate2 encryptionCertificate, X509Certificate2 signingCertificate)
        {
            // All argument checks run before any random keys are generated or XML is built; their
            // order decides which exception a caller sees when several conditions fail at once.
            if (encryptionCertificate == null)
            {
                throw new ArgumentNullException(nameof(encryptionCertificate));
            }

            if (signingCertificate == null)
            {
                throw new ArgumentNullException(nameof(signingCertificate));
            }

            // The cast uses "as", so a key object that is not an RSACryptoServiceProvider becomes
            // null and is rejected just below instead of failing later during encryption.
            var encryptionCertPublicKey = encryptionCertificate.PublicKey.Key as RSACryptoServiceProvider;

            if (encryptionCertPublicKey == null)
            {
                throw new InvalidEncryptionCertificateException("The public key must be an RSA key.");
            }

            // HasPrivateKey is tested before PrivateKey is read so that a public-only certificate
            // gets the specific signing-certificate exception.
            if (!signingCertificate.HasPrivateKey)
            {
                throw new InvalidSigningCertificateException("The certificate must have a private RSA key.");
            }

            var signingCertPrivateKey = signingCertificate.PrivateKey as RSACryptoServiceProvider;

            if (signingCertPrivateKey == null)
            {
                throw new InvalidSigningCertificateException("The private key must be an RSA key.");
            }

            // Exportability is required because the signing step copies the private parameters
            // with ExportParameters(true) into a separate provider, and that export fails for a
            // non-exportable key.
            if (!signingCertPrivateKey.CspKeyContainerInfo.Exportable)
            {
                throw new InvalidSigningCertificateException("The private key must be exportable.");
            }

            // With OAEP padding a 2048-bit key can wrap at most 2048/8 - 42 = 214 bytes, so the
            // 32-byte document key and the 64-byte MAC key each fit in a single Encrypt call.
            if (encryptionCertPublicKey.KeySize < 2048)
            {
                throw new InvalidEncryptionCertificateException("The size of the public key must be at least 2048 bits long.");
            }

            if (signingCertPrivateKey.KeySize < 2048)
            {
                throw new InvalidSigningCertificateException("The size of the private key must be at least 2048 bits long.");
            }

            // An empty container is refused here, while FromCpix accepts a CPIX with no content
            // keys and returns an empty container.
            if (ContentKeys.Count == 0)
            {
                throw new InvalidOperationException("The content key container must contain at least 1 content key.");
            }

            // Both keys are fresh on each call, so two calls over the same content keys produce
            // different ciphertexts, MACs and signatures.
            var documentKey = new byte[32]; // AES-256 encryption of content keys
            var macKey = new byte[64]; // HMAC-SHA512

            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(documentKey);
                rng.GetBytes(macKey);
            }

            // Exactly one DeliveryData entry is built, carrying the encryption certificate's raw
            // DER bytes; FromCpix finds it again by comparing that certificate's thumbprint with
            // the thumbprint of its decryption certificate.
            var cpixDocument = new CpixDocument
            {
                DeliveryData =
                {
                    // Encryption of document and MAC keys
                    new DeliveryData
                    {
                        DeliveryKey = new DeliveryKey
                        {
                            X509Data = new X509Data
                            {
                                X509Certificate = encryptionCertificate.GetRawCertData()
                            }
                        },
                        DocumentKey = new DocumentKey
                        {
                            Algorithm = "http://www.w3.org/2001/04/xmlenc#aes256-cbc",
                            Data = new Calsato.Security.Containers.Common.Data
                            {
                                Secret = new Secret
                                {
                                    EncryptedValue = new EncryptedValue
                                    {
                                        EncryptionMethod = new Calsato.Security.Containers.Common.EncryptionMethod
                                        {
                                            Algorithm = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p"
                                        },
                                        CipherData = new Calsato.Security.Containers.Common.CipherData
                                        {
                                            CipherValue = encryptionCertPublicKey.Encrypt(documentKey, fOAEP: true)
                                        }
                                    }
                                }
                            }
                        },
                        MacKey = new MacKey
                        {
                            Algorithm = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha512",
                            Key = new EncryptedValue
                            {
                                EncryptionMethod = new Calsato.Security.Containers.Common.EncryptionMethod
                                {
                                    Algorithm = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p"
                                },
                                CipherData = new Calsato.Security.Containers.Common.CipherData
                                {
                                    CipherValue = encryptionCertPublicKey.Encrypt(macKey, fOAEP: true)
                                }
                            }
                        }
                    }
                }
            };

            // Encryption of content keys
            foreach (var contentKey in ContentKeys)
            {
                byte[] contentKeyEncryptionResult;
                // A new random IV per content key means two identical content keys still encrypt
                // to different values.
                var contentKeyEncryptionIv = new byte[16]; // AES block size

                using (var rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(contentKeyEncryptionIv);
                }

                // PaddingMode.None adds no padding block, so contentKey.Data must be a whole
                // number of 16-byte blocks. A 16-byte key yields 16 bytes of ciphertext and a
                // 32-byte stored value, the only size FromCpix accepts; a 20-byte key makes
                // TransformFinalBlock fail.
                using (var aes = new AesManaged
                {
                    BlockSize = 128, // Size of CBC-blocks
                    KeySize = 256, // Document key size
                    Key = documentKey,
                    IV = contentKeyEncryptionIv,
                    Mode = CipherMode.CBC, // Cipher block chaining - identical plaintext blocks are encrypted to different ciphertext blocks
                    Padding = PaddingMode.None
                })
                using (var encryptor = aes.CreateEncryptor())
                {
                    contentKeyEncryptionResult = encryptor.TransformFinalBlock(contentKey.Data, 0, contentKey.Data.Length);
                    // Clear wipes the key and IV held by the AES object before the using block
                    // disposes it.
                    aes.Clear();
                }

                // Prepend Initialization Vector to encryption result
                var secretValue = contentKeyEncryptionIv.Concat(contentKeyEncryptionResult).ToArray();

                // Computation of MAC
                byte[] computedContentKeyMac;

                // The MAC is computed over secretValue, which covers the IV as well as the
                // ciphertext, so a changed IV is detected too; the 64-byte result is stored beside
                // the ciphertext as ValueMac.
                using (var hmac = new HMACSHA512(macKey))
                {
                    computedContentKeyMac = hmac.ComputeHash(secretValue);
                }

                // Only Data is protected; the Algorithm and the content key Id are written to the
                // XML in the clear.
                var encryptedContentKey = new Cpix.ContentKey
                {
                    Algorithm = "urn:calsato:contentkey",
                    Id = contentKey.Id,
                    Data = new Calsato.Security.Containers.Common.Data
                    {
                        Secret = new Secret
                        {
                            EncryptedValue = new EncryptedValue
                            {
                                EncryptionMethod = new Calsato.Security.Containers.Common.EncryptionMethod
                                {
                                    Algorithm = "http://www.w3.org/2001/04/xmlenc#aes256-cbc"
                                },
                                CipherData = new Calsato.Security.Containers.Common.CipherData
                                {
                                    CipherValue = secretValue
                                }
                            },
                            ValueMac = computedContentKeyMac
                        }
                    }
                };

                cpixDocument.ContentKeys.Add(encryptedContentKey);
            }

            string result;

            // Serialization of content keys in CPIX format
            using (var memStream = new MemoryStream())
            {
                using (var strWriter = new StreamWriter(memStream, Encoding.UTF8))
                {
                    // The explicit prefixes make the serializer emit ds, cpix and xenc rather than
                    // generated prefixes.
                    var namespaces = new XmlSerializerNamespaces();
                    namespaces.Add("ds", "http://www.w3.org/2000/09/xmldsig#");
                    namespaces.Add("cpix", "urn:dashif:org:cpix");
                    namespaces.Add("xenc", "http://www.w3.org/2001/04/xmlenc#");

                    var xmlSerializer = new XmlSerializer(typeof(CpixDocument));
                    xmlSerializer.Serialize(strWriter, cpixDocument, namespaces);

                    // Rewinding lets the reader start at the first serialized byte, and the UTF-8
                    // reader consumes the byte-order mark that Encoding.UTF8 writes, so the mark
                    // does not end up in the string passed to LoadXml.
                    memStream.Seek(0, SeekOrigin.Begin);

                    using (var strReader = new StreamReader(memStream, Encoding.UTF8))
                    {
                        result = strReader.ReadToEnd();
                    }
                }
            }

            // Computation of signature
            using (var signingCertPrivateKeyExported = new RSACryptoServiceProvider())
            {
                // A fresh provider holding a copy of the private parameters does the signing.
                // SignedXml resolves the rsa-sha512 URI through the description registered in the
                // static constructor.
                signingCertPrivateKeyExported.ImportParameters(signingCertPrivateKey.ExportParameters(true));

                var doc = new XmlDocument();
                doc.LoadXml(result);

                var reference = new Reference
                {
                    Uri = string.Empty, // URI to the entire document
                    DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha512"
                };
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform()); // Don't compute signature of the <Signature> element

                var signedXml = new SignedXml(doc)
                {
                    SigningKey = signingCertPrivateKeyExported
                };
                signedXml.AddReference(reference);
                // These URIs are written into SignedInfo and read back by SignedXml in FromCpix,
                // so changing them changes what a verifier must support.
                signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";
                signedXml.SignedInfo.CanonicalizationMethod = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
                // The certificate is embedded because FromCpix takes its verification key only
                // from ds:KeyInfo/ds:X509Data/ds:X509Certificate and requires exactly one such
                // element.
                signedXml.KeyInfo.AddClause(new KeyInfoX509Data(signingCertificate)); // Public key and issuer data

                signedXml.ComputeSignature();

                // Inserting signature element at the end of <CPIX> element
                var xmlDigitalSignature = signedXml.GetXml();
                // The signature is computed before the element is inserted; the enveloped
                // transform removes the Signature element from the digest, so appending it
                // afterwards does not invalidate the digest.
                doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));

                return doc.OuterXml;
            }
        }

        /// <summary>
        /// Deserializes a string from CPIX format to <see cref="ContentKeys"/>.
        /// </summary>
        /// <param name="cpix">Signed and encrypted string in CPIX format.</param>
        /// <param name="decryptionCertificate">The certificate used to decrypt secret data in CPIX.</param>
        public static ContentKeyContainer FromCpix(string cpix, X509Certificate2 decryptionCertificate)
        {
            // Whitespace-only input counts as missing and also gets ArgumentNullException.
            if (string.IsNullOrWhiteSpace(cpix))
            {
                throw new ArgumentNullException(nameof(cpix));
            }

            if (decryptionCertificate == null)
            {
                throw new ArgumentNullException(nameof(decryptionCertificate));
            }

            // Unlike the signing key in ToCpix, this key need not be exportable, because it is
            // used directly for OAEP decryption.
            if (!decryptionCertificate.HasPrivateKey)
            {
                throw new InvalidDecryptionCertificateException("The certificate must have a private RSA key.");
            }

            var decryptionCertPrivateKey = decryptionCertificate.PrivateKey as RSACryptoServiceProvider;

            if (decryptionCertPrivateKey == null)
            {
                throw new InvalidDecryptionCertificateException("The private key must be an RSA key.");
            }

            if (decryptionCertPrivateKey.KeySize < 2048)
            {
                throw new InvalidDecryptionCertificateException("The size of the private key must be at least 2048 bits long.");
            }

            // With XmlResolver set to null, loading the document does not fetch external DTDs or
            // entities.
            var xmlDocument = new XmlDocument
            {
                XmlResolver = null
            };

            // XML nodes have names of form "prefix:name" and full names of form "{namespace-uri}:name"
            var namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
            namespaceManager.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            namespaceManager.AddNamespace("cpix", "urn:dashif:org:cpix");
            namespaceManager.AddNamespace("xenc", "http://www.w3.org/2001/04/xmlenc#");

            // Checking digital signature of CPIX
            XmlNodeList xmlSignatureList;

            try
            {
                // Parse errors from LoadXml and from the XPath query below are both wrapped as
                // InvalidCpixException.
                xmlDocument.LoadXml(cpix);

                // The query finds only a Signature that is a direct child of the root CPIX
                // element, which is where ToCpix appends it.
                xmlSignatureList = xmlDocument.SelectNodes("/cpix:CPIX/ds:Signature", namespaceManager);
            }
            catch (Exception ex)
            {
                throw new InvalidCpixException("Invalid CPIX provided.", ex);
            }

            // Exactly one root-level signature is required; zero or several are rejected before
            // any cryptography runs.
            if (xmlSignatureList.Count < 1)
            {
                throw new InvalidCpixException("The signature XML-element is missing.");
            }

            if (xmlSignatureList.Count > 1)
            {
                throw new InvalidCpixException("Only 1 signature XML-element must be present.");
            }

            var xmlSignature = xmlSignatureList[0];

            // The path is relative to the signature element, so only a certificate inside its
            // KeyInfo counts.
            var xmlSignatureCertList = xmlSignature.SelectNodes("ds:KeyInfo/ds:X509Data/ds:X509Certificate", namespaceManager);

            if (xmlSignatureCertList.Count < 1)
            {
                throw new InvalidCpixException("The signature XML-element does not contain the certificate of the signer.");
            }

            if (xmlSignatureCertList.Count > 1)
            {
                throw new InvalidCpixException("Only 1 certificate of the signer must be present in the signature XML-element.");
            }

            X509Certificate2 xmlSignatureCert;

            try
            {
                // The element text is Base64 of the DER certificate; bad Base64 and bad
                // certificate bytes both surface as InvalidCpixException with the cause attached.
                xmlSignatureCert = new X509Certificate2(Convert.FromBase64String(xmlSignatureCertList[0].InnerText));
            }
            catch (Exception ex)
            {
                throw new InvalidCpixException("The certificate of the signer is invalid.", ex);
            }

            var signedXml = new SignedXml(xmlDocument);
            signedXml.LoadXml((XmlElement)xmlSignature);

            // With verifySignatureOnly: true, the check covers the signature value and reference
            // digests against the embedded certificate's public key and builds no certificate
            // chain. The decryption certificate plays no part in this step.
            if (!signedXml.CheckSignature(xmlSignatureCert, verifySignatureOnly: true))
            {
                throw new InvalidSignatureException("The provided CPIX has an invalid signature. The CPIX data is tampered and cannot be trusted.");
            }

            // Extracting content keys from CPIX if its signature is valid
            CpixDocument cpixDocument;

            // The string is deserialized into CpixDocument only after the signature has passed.
            using (var strReader = new StringReader(cpix))
            {
                var xmlSerializer = new XmlSerializer(typeof(CpixDocument));

                try
                {
                    cpixDocument = (CpixDocument)xmlSerializer.Deserialize(strReader);
                }
                catch (Exception ex)
                {
                    throw new InvalidCpixException("Invalid CPIX provided.", ex);
                }
            }

            // Without any DeliveryData there is nothing from which to unwrap the document and MAC
            // keys.
            if (cpixDocument.DeliveryData.Count == 0)
            {
                throw new InvalidCpixException("The delivery data is missing.");
            }

            byte[] documentKey = null;
            byte[] macKey = null;

            // The loop takes the first entry whose embedded certificate has the decryption
            // certificate's thumbprint and that carries both wrapped keys. Entries for other
            // recipients or with missing parts are skipped, while unparseable certificate bytes
            // abort the whole call. Example: for the entries [other certificate, matching
            // certificate], the first is skipped and the keys come from the second.
            foreach (var deliveryData in cpixDocument.DeliveryData)
            {
                var deliveryCertData = deliveryData?.DeliveryKey?.X509Data?.X509Certificate;

                if (deliveryCertData == null)
                {
                    continue;
                }

                X509Certificate2 deliveryCert;

                try
                {
                    deliveryCert = new X509Certificate2(deliveryCertData);
                }
                catch (CryptographicException ex)
                {
                    throw new InvalidCpixException("Invalid delivery certificate.", ex);
                }

                // Matching is by thumbprint, a hash of the whole certificate, so a different
                // certificate for the same key pair does not match.
                if (deliveryCert.Thumbprint != decryptionCertificate.Thumbprint)
                {
                    continue;
                }

                var encryptedDocumentKey = deliveryData.DocumentKey?.Data?.Secret?.EncryptedValue?.CipherData?.CipherValue;

                if (encryptedDocumentKey == null)
                {
                    continue;
                }

                var encryptedMacKey = deliveryData.MacKey?.Key?.CipherData?.CipherValue;

                if (encryptedMacKey == null)
                {
                    continue;
                }

                // Decryption of document and MAC keys
                documentKey = decryptionCertPrivateKey.Decrypt(encryptedDocumentKey, fOAEP: true);
                // A wrong key or corrupted ciphertext makes Decrypt throw a
                // CryptographicException, which is not wrapped and reaches the caller unchanged.
                macKey = decryptionCertPrivateKey.Decrypt(encryptedMacKey, fOAEP: true);

                // The break means later entries, even matching ones, are never read.
                break;
            }

            // A null document key means no DeliveryData entry both matched the certificate and
            // held both wrapped keys. Both keys are assigned in the same step, so the MAC-key
            // check mirrors this one.
            if (documentKey == null)
            {
                throw new InvalidCpixException("The document key is missing.");
            }

            if (macKey == null)
            {
                throw new InvalidCpixException("The MAC key is missing.");
            }

            var result = new ContentKeyContainer();

            foreach (var cpixContentKey in cpixDocument.ContentKeys)
            {
                var contentKeyEncryptionResult = cpixContentKey.Data?.Secret?.EncryptedValue?.CipherData?.CipherValue;

                if (contentKeyEncryptionResult == null)
                {
                    throw new InvalidCpixException("The data with the encrypted content key is missing.");
                }

                // The stored value must be exactly 32 bytes: 16 IV bytes followed by one 16-byte
                // AES block, which is what ToCpix emits for a 16-byte content key.
                if (contentKeyEncryptionResult.Length != 32)
                {
                    throw new InvalidCpixException("The data with the encrypted content key must be 32 bytes long.");
                }

                var cpixContentKeyMac = cpixContentKey.Data?.Secret?.ValueMac;

                if (cpixContentKeyMac == null)
                {
                    throw new InvalidCpixException("The MAC of the encrypted content key is missing.");
                }

                // Verifying MAC of content key
                using (var hmac = new HMACSHA512(macKey))
                {
                    // The MAC is checked before any decryption, over all 32 bytes including the
                    // IV, so altered data is rejected without being decrypted. SequenceEqual also
                    // fails for a stored MAC of the wrong length.
                    var computedContentKeyMac = hmac.ComputeHash(contentKeyEncryptionResult);

                    if (!computedContentKeyMac.SequenceEqual(cpixContentKeyMac))
                    {
                        throw new InvalidCpixException($"The MAC of the encrypted content key (ID: {cpixContentKey.Id}) is invalid. " +
                                                       "The content key is tampered and cannot be trusted.");
                    }
                }

                // The split mirrors the layout built by ToCpix: bytes 0 to 15 are the IV and bytes
                // 16 to 31 are the ciphertext.
                var contentKeyEncryptionIv = contentKeyEncryptionResult.Take(16).ToArray();
                var encryptedContentKeyData = contentKeyEncryptionResult.Skip(16).ToArray();

                // Decryption of content key
                byte[] contentKeyData;

                // These parameters must match ToCpix exactly. With PaddingMode.None nothing is
                // stripped from the output, so the 16 ciphertext bytes decrypt to a 16-byte
                // content key.
                using (var aes = new AesManaged
                {
                    BlockSize = 128, // Size of CBC-blocks
                    KeySize = 256, // Document key size
                    Key = documentKey,
                    IV = contentKeyEncryptionIv,
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.None
                })
                using (var decryptor = aes.CreateDecryptor())
                {
                    contentKeyData = decryptor.TransformFinalBlock(encryptedContentKeyData, 0, encryptedContentKeyData.Length);
                    aes.Clear();
                }

                // The Id is taken from the CPIX element as written; duplicate Ids are not checked,
                // and each element yields its own entry.
                var contentKey = new ContentKey
                {
                    Id = cpixContentKey.Id,
                    Data = contentKeyData
                };

                result.ContentKeys.Add(contentKey);
            }

            // The content keys keep the order of the CPIX ContentKey elements, and a CPIX with
            // none yields an empty container.
            return result;
        }

        /// <summary>
        /// The list of content keys.
        /// </summary>
        public List<ContentKey> ContentKeys { get; } = new List<ContentKey>();
    }
}
