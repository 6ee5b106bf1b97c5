/*
 * Logs job-related messages, with each call offered in two forms: one keyed by a job object
 * exposing basic properties and one keyed by the job's Guid. Besides info, warn, error, trace and
 * fatal entries, it marks the start of a job's transaction and whether the transaction finishes
 * with success or failure.
 */
using System;
using Alsavex.Messages.Core;

namespace Alsavex.Core.Logging
{
    public interface ITransactionLogger
    {
        void Info(IHaveBasicJobProperties job, string message);
        void Info(Guid jobId, string message);

        void Warn(IHaveBasicJobProperties job, string message);
        void Warn(Guid jobId, string message);

        void Error(IHaveBasicJobProperties job, string message, Exception exception);
        void Error(Guid jobId, string message, Exception exception);

        void Trace(IHaveBasicJobProperties job, string message);
        void Trace(Guid jobId, string message);

        void Fatal(IHaveBasicJobProperties job, string message, Exception exception);
        void Fatal(Guid jobId, string message, Exception exception);

        void BeginTransaction(IHaveBasicJobProperties job);
        void BeginTransaction(Guid jobId);
        void FinishWithSuccess(IHaveBasicJobProperties job);
        void FinishWithSuccess(Guid jobId);
        void FinishWithFailure(IHaveBasicJobProperties job);
        void FinishWithFailure(Guid jobId);
    }
}
