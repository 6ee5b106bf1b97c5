/*
 * Turns a content key supplied in one of several DRM modes into a KeyMaterial pair of optional key
 * ID and raw key bytes. Plain keys are only base64-decoded, and certificate-encrypted keys are
 * also RSA-decrypted. A CPIX document yields its key only after its signer's thumbprint has been
 * checked against the caller's trusted list and its XML signature has been verified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Alsavex.Core.Encryption;
using Alsavex.Core.Validation;
using Alsavex.WebApi.Models;

namespace Alsavex.WebApi.Security
{
  internal class ContentKeyConverter
  {
    private readonly RsaCryptographicService _rsaCryptographicService;
    private readonly ICpixService _cpixService;

    internal ContentKeyConverter(RsaCryptographicService rsaCryptographicService, ICpixService cpixService)
    {
      _rsaCryptographicService = rsaCryptographicService;
      _cpixService = cpixService;
    }

    /// <summary>
    /// DrmMode.None returns null, so callers must handle a missing key. The two key modes pass the
    /// caller's keyId through. In CPIX mode the ID and key come from the document and keyId is
    /// ignored.
    /// </summary>
    internal KeyMaterial GetKeyMaterial(DrmMode drmMode, Guid? keyId, string base64ContentKey, IEnumerable<string> trustedThumbprints)
    {
      switch (drmMode)
      {
        case DrmMode.None:
          return null;
        case DrmMode.Base64Key:
          return new KeyMaterial
          {
            KeyId = keyId,
            ContentKey = Convert.FromBase64String(base64ContentKey)
          };
        case DrmMode.CertificateEncryptedBase64Key:
          return new KeyMaterial
          {
            KeyId = keyId,
            ContentKey = DecryptContentKey(base64ContentKey)
          };
        case DrmMode.Base64Cpix:
          return ExtractKeyMaterialFromCpix(base64ContentKey, trustedThumbprints);
        default:
          throw new UnreachableCodeException();
      }
    }

    private byte[] DecryptContentKey(string contentKey)
    {
      var encryptedContentKey = Convert.FromBase64String(contentKey);
      return _rsaCryptographicService.Decrypt(encryptedContentKey);
    }

    /// <summary>
    /// The input is base64 of UTF-8 XML. At least one key element is demanded before any signature
    /// work, and key material is built only after ValidateThumbprint has run.
    /// </summary>
    private KeyMaterial ExtractKeyMaterialFromCpix(string cpix, IEnumerable<string> trustedThumbprints)
    {
      var decodedCpix = Convert.FromBase64String(cpix);
      var plainCpixString = System.Text.Encoding.UTF8.GetString(decodedCpix);
      var cpixElements = _cpixService.ExtractCpixElements(plainCpixString);
      Validator.Contract.ValidateLength(cpixElements, "cpixKeyElements", null, 1, null, "No content key element could be found in the CPIX document.");

      ValidateThumbprint(plainCpixString, trustedThumbprints.ToList());

      // more than one key element should only occure when key rolling is used
      // see here: http://dashif.org/wp-content/uploads/2016/09/DASH-IF_CPIX-Spec-v1.1.pdf
      // check 2.2.2.8 Structure of ContentKey elements for details
      // in this scenario we use the last key element
      var cpixKeyElement = cpixElements.Last();
      return new KeyMaterial
      {
        KeyId = cpixKeyElement.KeyId,
        ContentKey = cpixKeyElement.ContentKey
      };
    }

    /// <summary>
    /// Trust has two parts: the certificate in the signature's KeyInfo must match a configured
    /// thumbprint, and IsSignatureValid must confirm the document was signed with it. Matching is
    /// exact string equality with X509Certificate2.Thumbprint (uppercase hex, no separators).
    /// </summary>
    private void ValidateThumbprint(string plainCpixString, IList<string> trustedThumbprints)
    {
      // With no trusted thumbprints the check is handed a constant false, since no signer could
      // match.
      if (!trustedThumbprints.Any())
      { 
        Validator.Contract.ValidateIsTrue(false, "Certificate", "There are no trusted certificates configured for this API user. Verifying the trust of the CPIX signature is not possible.");
      }

      var xDocument = XDocument.Parse(plainCpixString);
      var xmlNamespaceManager = new System.Xml.XmlNamespaceManager(new System.Xml.NameTable());
      xmlNamespaceManager.AddNamespace("cpix", "urn:dashif:org:cpix");
      xmlNamespaceManager.AddNamespace("empty", "http://www.w3.org/2000/09/xmldsig#");
      // The root must be cpix:CPIX with the XML-DSig Signature as its direct child; the prefixes
      // are only local aliases.
      var certificateElement = xDocument.XPathSelectElement("/cpix:CPIX/empty:Signature/empty:KeyInfo/empty:X509Data/empty:X509Certificate", xmlNamespaceManager);
      var certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(certificateElement.Value));

      Validator.Contract.ValidateIsTrue(trustedThumbprints.Any(thumbprint => thumbprint == certificate.Thumbprint), "Certificate", "The used certificate for signing the CPIX is not in the list of trusted certificates.");
      Validator.Contract.ValidateIsTrue(IsSignatureValid(plainCpixString, certificate), "Certificate", "The signature of the CPIX document could not be verified with the used certificate.");
    }

    /// <summary>
    /// PreserveWhitespace keeps the text exactly as it was digested, and a null XmlResolver stops
    /// external resources from being fetched. CheckSignature with verifySignatureOnly true skips
    /// chain and expiry checks, which is why trust rests on the thumbprint list.
    /// </summary>
    private static bool IsSignatureValid(string plainCpixString, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
    {
      var xmlDocument = new System.Xml.XmlDocument { PreserveWhitespace = true, XmlResolver = null };
      xmlDocument.LoadXml(plainCpixString);
      var signatureElement = xmlDocument.DocumentElement?.ChildNodes.OfType<System.Xml.XmlElement>()
        .FirstOrDefault(element => element.LocalName == "Signature" && element.NamespaceURI == SignedXml.XmlDsigNamespaceUrl);
      if (signatureElement == null)
      {
        return false;
      }

      var signedXml = new SignedXml(xmlDocument);
      signedXml.LoadXml(signatureElement);
      return signedXml.CheckSignature(certificate, true);
    }
  }
}
