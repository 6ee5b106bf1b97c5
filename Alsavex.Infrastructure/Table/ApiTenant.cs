/*
 * Holds a tenant row in Azure table storage that also serves as an IIdentity. Its name is the row
 * key and its role is stored as a number. Its thumbprints are kept as one delimited string, which
 * GetTrustedCertificateThumbprints splits and normalizes.
 */
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.WindowsAzure.Storage.Table;
using Alsavex.Core.Tenant;

namespace Alsavex.Infrastructure.Table
{
    public class ApiTenant : TableEntity, ITenant, IIdentity
    {
        [IgnoreProperty]
        public string Name => RowKey;

        public string AuthenticationType => string.Empty;

        /// <summary>
        /// A tenant counts as authenticated whenever its row key is set.
        /// </summary>
        public bool IsAuthenticated => Name != null;

        public string TrustedCertificateThumbprints { get; set; }

        [IgnoreProperty]
        public TenantRole TenantRole
        {
            get => (TenantRole)Role;
            set => Role = (int)value;
        }

        /// <summary>
        /// The table keeps the role as its number.
        /// </summary>
        public int Role { get; set; }

        public IEnumerable<string> GetTrustedCertificateThumbprints()
        {
            if (TrustedCertificateThumbprints == null)
            {
                yield break;
            }

            foreach (var thumbprint in TrustedCertificateThumbprints.Split(new [] { ',', ';', '|' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                // Example: " 01 ae fe;ab" splits into " 01 ae fe" and "ab", which come back as
                // "01AEFE" and "AB".
                yield return thumbprint.Replace(" ", string.Empty).Trim().ToUpperInvariant();
            }
        }
    }
}
