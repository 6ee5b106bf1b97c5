/*
 * Loads an X.509 certificate, either without its private key or with it.
 */
using System.Security.Cryptography.X509Certificates;

namespace Alsavex.Core.Encryption
{
    public interface IX509CertificateLocator
    {
        X509Certificate2 LoadCertificateWithoutPrivateKey();
        X509Certificate2 LoadCertificateWithPrivateKey();
    }
}
