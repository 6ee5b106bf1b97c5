using System;

namespace Alsavex.Messages.Core
{
    public class JobReporting : IHaveBasicJobProperties
    {
        public Guid JobId { get; set; }
        public string TenantId { get; set; }
        public string ExternalId { get; set; }
        public string ExternalType { get; set; }
        public string ExternalProvider { get; set; }
        /// <summary>
        /// Both size totals are in bytes.
        /// </summary>
        public long AcquiredFilesSizeInBytes { get; set; }
        public long PublishedFilesSizeInBytes { get; set; }
        /// <summary>
        /// Nullable so an unstarted or unfinished job can be told apart from a set time.
        /// </summary>
        public DateTimeOffset? JobStartTime { get; set; }
        public DateTimeOffset? JobFinishedTime { get; set; }
        public VideoFormat VideoFormat { get; set; }
        public OutputFormat OutputFormat { get; set; }
        public OptimizeFor EncodingOptimizedFor { get; set; }
        /// <summary>
        /// Success: The job was run to completion (true) or aborted with error.
        /// Boolean holding the information to whether or not a job could have been fully encoded or was aborted somewhere in the chain.
        /// </summary>
        public bool? Success { get; set; }
    }
}
