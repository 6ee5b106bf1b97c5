/*
 * Tenant identity built on IIdentity, with a role and the certificate thumbprints it trusts.
 */
using System.Collections.Generic;
using System.Security.Principal;

namespace Alsavex.Core.Tenant
{
    public interface ITenant : IIdentity
    {
        TenantRole TenantRole { get; set; }
        IEnumerable<string> GetTrustedCertificateThumbprints();
        
    }
}
