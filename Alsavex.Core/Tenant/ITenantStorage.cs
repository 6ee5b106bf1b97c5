/*
 * Looks up API tenants by Guid, adds them, and removes all items.
 */
using System;

namespace Alsavex.Core.Tenant
{
    public interface ITenantStorage
    {
        ApiTenant GetTenant(Guid tenantGuid);
        void Add(ApiTenant tenant);
        void RemoveAllItems();
    }
}
