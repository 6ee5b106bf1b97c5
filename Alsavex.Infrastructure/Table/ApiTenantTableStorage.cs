/*
 * Stores tenants in the "Tenants" table, partitioned by the tenant GUID string with the tenant
 * name as row key, and maps rows to the core ApiTenant. The constructor creates the table and
 * seeds one default tenant, but only when the table didn't already exist. GetTenant returns the
 * first row in the tenant's partition or null. Add upserts, and RemoveAllItems deletes rows one
 * request at a time.
 */
using System;
using System.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using Alsavex.Core.Tenant;

namespace Alsavex.Infrastructure.Table
{
    public class ApiTenantTableStorage : ITenantStorage
    {
        private readonly CloudTable _table;

        public ApiTenantTableStorage(string connection)
        {
            var storageAccount = CloudStorageAccount.Parse(connection);
            var tableClient = storageAccount.CreateCloudTableClient();
            _table = tableClient.GetTableReference("Tenants");

            // Seeding runs only on this branch, so a removed default row isn't recreated while the
            // table still exists.
            if (_table.Exists() == false)
            {
                _table.CreateIfNotExists();

                // add default user
                var newUserEntity = new ApiTenant
                {
                    PartitionKey = "2e545e0b-31cd-4b4c-a702-2d583f0b59f0",
                    RowKey = "tenant1",
                    // Files/tenant-trusted-signing.pfx, the development certificate that signs the test tenant's CPIX.
                    TrustedCertificateThumbprints = "01AEFE11A5AE641526B7C93708301A577876D125"
                };
                _table.Execute(TableOperation.Insert(newUserEntity));
            }
        }

        public Core.Tenant.ApiTenant GetTenant(Guid tenantGuid)
        {
            // The partition key is compared with Guid.ToString() output, the lowercase hyphenated
            // form that Add also writes.
            var query = new TableQuery<ApiTenant>()
                .Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, tenantGuid.ToString()));
            // If a partition holds several names, only the first row read is returned.
            return _table.ExecuteQuery(query).Select(entity => new Core.Tenant.ApiTenant
            {
                Name = entity.Name,
                TenantId = new Guid(entity.PartitionKey),
                TenantRole = entity.TenantRole,
                TrustedCertificateThumbprints = entity.TrustedCertificateThumbprints
            }).FirstOrDefault();
        }

        public void Add(Core.Tenant.ApiTenant tenant)
        {
            var entity = new ApiTenant
            {
                PartitionKey = tenant.TenantId.ToString(),
                RowKey = tenant.Name,
                TenantRole = tenant.TenantRole,
                TrustedCertificateThumbprints = tenant.TrustedCertificateThumbprints
            };
            // The same id and name overwrite the stored row, while a new name under the same id
            // adds a second row in that partition.
            _table.Execute(TableOperation.InsertOrReplace(entity));
        }

        public void RemoveAllItems()
        {
            foreach (var entity in _table.ExecuteQuery(new TableQuery<ApiTenant>()))
            {
                // Each delete carries the ETag read by the query, so a row changed in between
                // makes that delete throw.
                _table.Execute(TableOperation.Delete(entity));
            }
        }
    }
}
