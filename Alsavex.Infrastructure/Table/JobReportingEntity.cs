/*
 * Holds one job's reporting row in Azure table storage. JobReportingMapper fills PartitionKey with
 * the tenant id and RowKey with the job GUID, and stores the enums as names; the nullable fields
 * allow rows without times or outcome.
 */
using System;
using Microsoft.WindowsAzure.Storage.Table;

namespace Alsavex.Infrastructure.Table
{
    public class JobReportingEntity : TableEntity
    {
        public string ExternalId { get; set; }
        public string ExternalType { get; set; }
        public string ExternalProvider { get; set; }
        public long AcquiredFilesSizeInBytes { get; set; }
        public long PublishedFilesSizeInBytes { get; set; }
        public DateTimeOffset? JobStartTime { get; set; }
        public DateTimeOffset? JobFinishedTime { get; set; }
        public string VideoFormat { get; set; }
        public string OutputFormat { get; set; }
        public string EncodingOptimizedFor { get; set; }
        public bool? Success { get; set; }
    }
}
