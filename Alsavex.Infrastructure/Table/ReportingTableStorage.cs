/*
 * Keeps job reports in the "JobReporting" table, one partition per tenant and one row per job
 * GUID, converting rows through JobReportingMapper. Reads cover all of a tenant's jobs, a tenant
 * within a finish-time window, every tenant within a window, or one job by direct key lookup. Add
 * fails if the row already exists, while Update creates or fully replaces it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using Alsavex.Core.Reporting;
using Alsavex.Messages.Core;

namespace Alsavex.Infrastructure.Table
{
    public class ReportingTableStorage : IReportingStorage
    {
        private readonly CloudTable _table;

        public ReportingTableStorage(string connection)
        {
            var storageAccount = CloudStorageAccount.Parse(connection);
            // Parse sits outside the try, so a malformed connection string throws its own
            // exception; only client and table creation get wrapped.
            try
            {
                var tableClient = storageAccount.CreateCloudTableClient();
                _table = tableClient.GetTableReference("JobReporting");
                _table.CreateIfNotExists();
            }
            catch (Exception exception)
            {
                // The new exception carries only the inner message text, not the inner exception
                // itself.
                throw new Exception(string.Format("Could not connect to storage location {0} with user name {1}. Exception: {2} ", 
                    storageAccount.TableStorageUri, storageAccount.Credentials?.AccountName, exception.Message));
            }
        }

        public IEnumerable<JobReporting> Get(string tenantId)
        {
            var tenantFilter = GetTenantFilter(tenantId);
            var query = new TableQuery<JobReportingEntity>().Where(tenantFilter);

            // The Select is deferred, so rows are fetched and mapped only as the caller iterates,
            // and storage errors surface then.
            return _table.ExecuteQuery(query).Select(JobReportingMapper.Convert);
        }

        public IEnumerable<JobReporting> Get(string tenantId, DateTimeOffset startPeriod, DateTimeOffset endPeriod)
        {
            var tenantFilter = TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, tenantId);
            // The window is half-open, so periods [a,b) and [b,c) never share a row. Rows with no
            // JobFinishedTime stored don't match either comparison.
            var startDate = TableQuery.GenerateFilterConditionForDate("JobFinishedTime", QueryComparisons.GreaterThanOrEqual, startPeriod);
            var endDate = TableQuery.GenerateFilterConditionForDate("JobFinishedTime", QueryComparisons.LessThan, endPeriod);
            var filter = TableQuery.CombineFilters(TableQuery.CombineFilters(tenantFilter, TableOperators.And, startDate), TableOperators.And, endDate);

            var query = new TableQuery<JobReportingEntity>().Where(filter);

            return _table.ExecuteQuery(query).Select(JobReportingMapper.Convert);
        }

        public IEnumerable<JobReporting> Get(DateTimeOffset startPeriod, DateTimeOffset endPeriod)
        {
            var startDate = TableQuery.GenerateFilterConditionForDate("JobFinishedTime", QueryComparisons.GreaterThanOrEqual, startPeriod);
            var endDate = TableQuery.GenerateFilterConditionForDate("JobFinishedTime", QueryComparisons.LessThan, endPeriod);
            // Without a partition condition, this query reads across every tenant's partition.
            var query = new TableQuery<JobReportingEntity>().Where(TableQuery.CombineFilters(startDate, TableOperators.And, endDate));

            return _table.ExecuteQuery(query).Select(JobReportingMapper.Convert);
        }

        public JobReporting Get(string tenantId, Guid jobId)
        {
            var retrieveOperation = TableOperation.Retrieve<JobReportingEntity>(tenantId, jobId.ToString());
            var retrievedResult = _table.Execute(retrieveOperation);
            // A missing row comes back with a null Result, so null is returned instead of an
            // exception.
            return retrievedResult.Result is JobReportingEntity entity ? JobReportingMapper.Convert(entity) : null;
        }

        public void Add(JobReporting jobReporting)
        {
            var jobReportingEntity = JobReportingMapper.Convert(jobReporting);
            // Insert throws a StorageException if a row with the same tenant and job already
            // exists.
            var insertOperation = TableOperation.Insert(jobReportingEntity);
            _table.Execute(insertOperation);
        }

        public void Update(JobReporting jobReporting)
        {
            var jobReportingEntity = JobReportingMapper.Convert(jobReporting);
            // With a wildcard ETag and InsertOrReplace, the write is unconditional, and fields
            // left null in jobReporting remove the stored values.
            jobReportingEntity.ETag = "*";

            var insertOperation = TableOperation.InsertOrReplace(jobReportingEntity);
            _table.Execute(insertOperation);
        }

        public void RemoveAllItems()
        {
            foreach (var entity in _table.ExecuteQuery(new TableQuery<JobReportingEntity>()))
            {
                // Each row is deleted with its own request, using the ETag returned by the query.
                _table.Execute(TableOperation.Delete(entity));
            }
        }

        private static string GetTenantFilter(string tenantId)
        {
            // The tenant id is matched exactly as given, with no case or format normalization.
            return TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, tenantId);
        }
    }
}
