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

            if (_table.Exists() == false)
            {
                _table.CreateIfNotExists();

                // add default user
                var newUserEntity = new ApiTenant
                {
                    PartitionKey = "2e545e0b-31cd-4b4c-a702-2d583f0b59f0",
                    RowKey = "tenant1"
                };
                _table.Execute(TableOperation.Insert(newUserEntity));
            }
        }

        public ITenant GetTenant(Guid tenantGuid)
        {
            var query = new TableQuery<ApiTenant>()
                .Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, tenantGuid.ToString()));
            return _table.ExecuteQuery(query).Select(entity => entity).FirstOrDefault();
        }
    }
}
