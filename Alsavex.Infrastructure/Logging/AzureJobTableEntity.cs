using System;
using Microsoft.WindowsAzure.Storage.Table;
using Alsavex.Messages.Core;

namespace Alsavex.Infrastructure.Logging
{
    /// <summary>
    /// Class that represents a run-time entity stored in Windows Azure Tables.
    /// </summary>
    class AzureJobTableEntity : TableEntity
    {
        /// <summary>
        /// The table entity for one log entry about a job.
        /// </summary>
        public AzureJobTableEntity(IHaveBasicJobProperties job)
        {
            // All messages for the same job get the same partition key - so only that partition will have to be queted for the logs belonging to a single job
            PartitionKey = job.JobId.ToString();
            // Counts ticks down from DateTime.MaxValue, padded to 19 digits, so the newest rows
            // sort first. The GUID keeps two rows written in the same tick distinct. For example,
            // if a later write has 5 fewer ticks remaining, its key sorts 5 ticks earlier.
            RowKey = $"{((DateTime.MaxValue.Ticks - DateTime.UtcNow.Ticks).ToString("d19"))}__{Guid.NewGuid()}";
            PreciseTimeStamp = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Gets or sets the message for the entry.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the exception message for the entry.
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// Gets or sets the inner exception for the entry.
        /// </summary>
        public string InnerException { get; set; }

        /// <summary>
        /// Gets or sets the logging level.
        /// </summary>
        public string Level { get; set; }

        /// <summary>
        /// Gets or sets the exception data.
        /// </summary>
        public string ExceptionData { get; set; }

        /// <summary>
        /// Gets or sets the machine name.
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// The component (app/worker/whatever) that generated the log.
        /// </summary>
        public string Component { get; set; }

        /// <summary>
        /// Sort-able UTC time stamp.
        /// </summary>
        public DateTimeOffset PreciseTimeStamp { get; set; }
    }
}
