/*
 * Tenant roles with explicit values; Customer is 0 and therefore the default.
 */
using System.ComponentModel;

namespace Alsavex.Core.Tenant
{
    public enum TenantRole
    {
        [Description("Customer")] Customer = 0,
        [Description("Admin")] Admin = 1
    }
}
