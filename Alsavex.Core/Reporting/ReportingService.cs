/*
 * Keeps one JobReporting record per tenant and job up to date as job events arrive. A creation
 * event adds a new record; later events load the record, or build one when storage has none,
 * change their fields and write it back with Update. Failures of Add and Update are logged through
 * the optional job logger and not rethrown, while a failure in Get is not caught here.
 */
using System;
using Alsavex.Core.Extensions;
using Alsavex.Core.Logging;
using Alsavex.Core.Validation;
using Alsavex.Messages;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;

namespace Alsavex.Core.Reporting
{
    using Errors;

    public class ReportingService
    {
        private readonly IReportingStorage _reportingStorage;
        private readonly ITransactionLogger _jobLogger;

        /// <summary>
        /// Storage is required; the logger may be null, in which case storage errors are dropped
        /// without a trace.
        /// </summary>
        public ReportingService(IReportingStorage reportingStorage, ITransactionLogger jobLogger)
        {
            Validator.Argument.ValidateIsNotNull(reportingStorage, nameof(IReportingStorage),
                "The storage provider for reportings must not be null.",
                ErrorCodes.InternalError);

            _reportingStorage = reportingStorage;
            _jobLogger = jobLogger;
        }

        public void Store(IJobCreated message)
        {
            // The record is built before the try, so only the Add call is guarded.
            JobReporting jobReporting = CreateNewJobReporting(message);

            try
            {
                _reportingStorage.Add(jobReporting);
            }
            catch (Exception e)
            {
                _jobLogger?.Error(message.JobId, $"Error creating a new job reporting ({e.Message}): {message?.ToFullString()}", e);
            }
        }

        public void Store(IContentAcquired message)
        {
            var jobReporting = GetJobReporting(message);
            jobReporting.AcquiredFilesSizeInBytes = message.TotalFilesSizeInBytes;
            Update(jobReporting);
        }

        public void Store(IContentPublished message)
        {
            var jobReporting = GetJobReporting(message);
            jobReporting.PublishedFilesSizeInBytes = message.TotalSizeInBytes;
            Update(jobReporting);
        }

        public void Store(IJobSuccess message)
        {
            var jobReporting = GetJobReporting(message);
            // Success and failure both stamp the finish time with the current UTC time and differ
            // only in the Success flag.
            jobReporting.JobFinishedTime = DateTimeOffset.UtcNow;
            jobReporting.Success = true;
            Update(jobReporting);
        }

        public void Store(IFinalError message)
        {
            var jobReporting = GetJobReporting(message);
            jobReporting.JobFinishedTime = DateTimeOffset.UtcNow;
            jobReporting.Success = false;
            Update(jobReporting);
        }

        private JobReporting GetJobReporting(IHaveBasicJobProperties message)
        {
            var jobReporting = _reportingStorage.Get(message.TenantId, message.JobId);
            // A missing record is rebuilt from this message, so its JobStartTime is the time of
            // this later event, it gets the default formats below because the message is no
            // IJobCreated, and it is then passed to Update rather than Add.
            return jobReporting ?? CreateNewJobReporting(message);
        }

        private static JobReporting CreateNewJobReporting(IHaveBasicJobProperties message)
        {
            var jobReporting = new JobReporting
            {
                JobStartTime = DateTimeOffset.UtcNow
            };

            jobReporting.SetBasicJobProperties(message);

            // Only a creation event carries ContentProcessing; any other message falls back to
            // H264, Dash and Balance.
            if (message is IJobCreated)
            {
                var jobCreated = (IJobCreated) message;

                jobReporting.VideoFormat = jobCreated.ContentProcessing.VideoFormat;
                jobReporting.OutputFormat = jobCreated.ContentProcessing.OutputFormat;
                jobReporting.EncodingOptimizedFor = jobCreated.ContentProcessing.OptimizeFor;
            }
            else
            {
                jobReporting.VideoFormat = VideoFormat.H264;
                jobReporting.OutputFormat = OutputFormat.Dash;
                jobReporting.EncodingOptimizedFor = OptimizeFor.Balance;
            }
            return jobReporting;
        }

        private void Update(JobReporting jobReporting)
        {
            try
            {
                _reportingStorage.Update(jobReporting);
            }
            catch (Exception e)
            {
                _jobLogger?.Error(jobReporting.JobId, $"Error updating a job reporting ({e.Message}): {jobReporting?.ToFullString()}", e);
            }
        }
    }
}
