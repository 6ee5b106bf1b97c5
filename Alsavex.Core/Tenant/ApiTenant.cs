using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Alsavex.Core.Tenant
{
    public class ApiTenant : ITenant, IIdentity
    {
        public string Name { get; set; }
        public Guid TenantId { get; set; }
        public string AuthenticationType => string.Empty;
        /// <summary>
        /// Any non-null name counts as authenticated, an empty one included.
        /// </summary>
        public bool IsAuthenticated => Name != null;
        public TenantRole TenantRole { get; set; }

        /// <summary>
        /// certificate thumbprints are seperated when they are splitted by ",", ";" or "|".
        /// Blanks are removed from the string => whitespaces are cut away
        /// </summary>
        public string TrustedCertificateThumbprints { get; set; }

        public IEnumerable<string> GetTrustedCertificateThumbprints()
        {
            if (TrustedCertificateThumbprints == null) yield break;
            foreach (var thumbprint in TrustedCertificateThumbprints.Split(new[]
            {
                ',',
                ';',
                '|'
            }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Spaces are removed and letters upper-cased so that thumbprints compare exactly.
                // For example, "ab cd;EF01" yields "ABCD" and "EF01". An entry of only spaces
                // yields an empty string.
                yield return thumbprint.Replace(" ", string.Empty).Trim().ToUpperInvariant();
            }
        }
    }
}
