using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Alsavex.Core.Configuration;
using Alsavex.Core.Encryption;
using Alsavex.Core.Validation;

namespace Alsavex.Infrastructure.Encryption
{
    /// <summary>
    /// Loads the service certificate named by the WEBSITE_LOAD_CERTIFICATES setting from the
    /// personal store of the current user, else of the local machine.
    /// </summary>
    public class X509CertificateStoreLocator : IX509CertificateLocator
    {
        public X509Certificate2 LoadCertificateWithoutPrivateKey()
        {
            return new X509Certificate2(LoadFromStore().RawData);
        }

        public X509Certificate2 LoadCertificateWithPrivateKey()
        {
            var certificate = LoadFromStore();
            Validator.Contract.ValidateIsTrue(certificate.HasPrivateKey, "certificate", $"The certificate {certificate.Thumbprint} in the store has no private key.");
            return certificate;
        }

        private static X509Certificate2 LoadFromStore()
        {
            // Azure sets a comma separated list (or "*"); the first entry names the service certificate.
            var thumbprint = AlsavexConfigurationManager.CertificateThumbprint.Split(',').First().Trim();

            foreach (var location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                var store = new X509Store(StoreName.My, location);
                store.Open(OpenFlags.ReadOnly);
                try
                {
                    var found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                    if (found.Count > 0) return found[0];
                }
                finally
                {
                    store.Close();
                }
            }

            throw new ContractException($"The certificate with the thumbprint \"{thumbprint}\" is not in the certificate store.");
        }
    }
}
