/*
 * Records per-job transactions for one processing unit in a dedicated log file, keyed by the job
 * id. BeginTransaction writes a BEGIN line, and FinishWithSuccess or FinishWithFailure writes a
 * closing status line, each at most once per id. In between, the level methods write tagged lines
 * through LogMessage, which drops entries for finished transactions and for the empty GUID. The
 * file target and rule are added to NLog's global configuration the first time the Logger property
 * is read.
 */
using System;
using System.Collections.Generic;

using NLog;
using NLog.Config;
using NLog.Targets;
using Alsavex.Core.Logging;
using Alsavex.Core.Text;
using Alsavex.Messages.Core;

namespace Alsavex.Infrastructure.Logging
{
    /// <summary>
    /// Shared by the begin, finish and level entries, so every line of a transaction has the same
    /// prefix shape.
    /// </summary>
    internal static class TransactionalLoggerFormatting
    {
        public const string Begin = "BEGIN";
        public const string Success = "SUCCESS";
        public const string Failure = "FAILURE";

        /// <summary>
        /// For id "abc", unit "Worker.Prod", level "Info" and message "done", this gives
        /// "[Type=Transaction] [Transaction=abc] [Unit=Worker.Prod] [INFO] done". With a null
        /// message only the prefix is returned.
        /// </summary>
        public static string BuildLogMessage(string transactionId, string processingUnit, string level, string message = null)
        {
            string prefix = $"[Type=Transaction] [Transaction={transactionId}] [Unit={processingUnit}] [{level.ToUpper()}]";
            return message == null ? prefix : $"{prefix} {message}";
        }
    }

    public class NlogTransactionsLogger : ITransactionLogger
    {
        /// <summary>
        /// Both sets are keyed by the GUID's string form and only grow for the life of the
        /// instance. Only the keys are read; the bool values are not used.
        /// </summary>
        private readonly Dictionary<string, bool> _finishedTransactions = new Dictionary<string, bool>();
        private readonly Dictionary<string, bool> _startedTransactions = new Dictionary<string, bool>();
        private Logger _logger;
        private readonly string _processingUnit;

        private void LogMessage(Guid transactionId, string level, string message = null, Exception exception = null)
        {
            // Once a transaction is finished, further level entries for it are silently dropped.
            // This check comes first, and then entries with the empty GUID are dropped too.
            if (_finishedTransactions.ContainsKey(transactionId.ToString())) return;

            if (transactionId.Equals(Guid.Empty)) return;

            string fullMessage = TransactionalLoggerFormatting.BuildLogMessage(transactionId.ToString(), _processingUnit, level, message);

            // Level names are matched exactly. These are the five names used by the public methods
            // below; any other name writes nothing.
            if ("Trace".Equals(level)) Logger.Trace(fullMessage);
            if ("Info".Equals(level)) Logger.Info(fullMessage);
            if ("Warn".Equals(level)) Logger.Warn(fullMessage);
            if ("Error".Equals(level) && exception == null) Logger.Error(fullMessage);
            if ("Error".Equals(level) && exception != null) Logger.Error($"{fullMessage} | {exception.ToExceptionString()}");
            if ("Fatal".Equals(level) && exception == null) Logger.Fatal(fullMessage);
            if ("Fatal".Equals(level) && exception != null) Logger.Fatal($"{fullMessage} | {exception.ToExceptionString()}");
        }

        public NlogTransactionsLogger(string processingUnit, string environmentName)
        {
            // Unit "Worker" in environment "Prod" becomes "Worker.Prod", which is used in each
            // prefix and in the target and file names.
            _processingUnit = $"{processingUnit}.{environmentName}";
        }

        /// <summary>
        /// Created on first access and then cached. The rule pattern equals the logger name
        /// "Transactions_&lt;unit&gt;", so only this logger writes to the file, at all levels from
        /// Trace up. Unlike the lifecycle logger, there is no check here for an existing target of
        /// that name.
        /// </summary>
        private Logger Logger
        {
            get
            {
                if (_logger != null) return _logger;

                var target = new FileTarget
                {
                    Layout = "[${longdate:universalTime=True}] ${message} ${exception:format=ToString}",
                    FileName = $"${{basedir}}/logs/transactions/{_processingUnit}_current.txt",
                    ArchiveFileName = $"${{basedir}}/logs/transactions/${{shortdate}}_{_processingUnit}_{{###}}.txt",
                    ArchiveAboveSize = 5 * 1024 * 1024,
                    ArchiveNumbering = ArchiveNumberingMode.Sequence,
                    Encoding = System.Text.Encoding.UTF8
                };

                if (LogManager.Configuration == null) LogManager.Configuration = new LoggingConfiguration();
                LoggingConfiguration configuration = LogManager.Configuration;
                string name = $"Transactions_{_processingUnit}";
                configuration.AddTarget(name, target);
                configuration.LoggingRules.Add(new LoggingRule(name, NLog.LogLevel.Trace, target));
                LogManager.Configuration = configuration;

                _logger = LogManager.GetLogger(name);

                return _logger;
            }
        }


        /// <summary>
        /// The job overloads use job.JobId as the transaction id, so both overloads of a method
        /// reach the same transaction.
        /// </summary>
        public void Info(IHaveBasicJobProperties job, string message) => LogMessage(job.JobId, "Info", message);

        public void Info(Guid jobId, string message) => LogMessage(jobId, "Info", message);

        public void Warn(IHaveBasicJobProperties job, string message) => LogMessage(job.JobId, "Warn", message);

        public void Warn(Guid jobId, string message) => LogMessage(jobId, "Warn", message);

        public void Error(IHaveBasicJobProperties job, string message, Exception exception) => LogMessage(job.JobId, "Error", message, exception);

        public void Error(Guid jobId, string message, Exception exception) => LogMessage(jobId, "Error", message, exception);

        public void Trace(IHaveBasicJobProperties job, string message) => LogMessage(job.JobId, "Trace", message);

        public void Trace(Guid jobId, string message) => LogMessage(jobId, "Trace", message);

        public void Fatal(IHaveBasicJobProperties job, string message, Exception exception) => LogMessage(job.JobId, "Fatal", message, exception);

        public void Fatal(Guid jobId, string message, Exception exception) => LogMessage(jobId, "Fatal", message, exception);

        /// <summary>
        /// Only the first finish for an id is written; any later success or failure call for it is
        /// ignored, and from then on LogMessage drops entries for that id. No earlier
        /// BeginTransaction is required, and the status line is written at Trace level.
        /// </summary>
        private void FinishTransaction(string transactionId, string status, string message)
        {
            if (_finishedTransactions.ContainsKey(transactionId)) return;

            Logger.Trace(TransactionalLoggerFormatting.BuildLogMessage(transactionId, _processingUnit, status, message));
            _finishedTransactions.Add(transactionId, true);
        }

        /// <summary>
        /// A second begin for the same id writes nothing. The started set is not cleared on finish,
        /// and unlike LogMessage, neither begin nor finish checks for Guid.Empty.
        /// </summary>
        private void BeginTransaction(string transactionId)
        {
            if (_startedTransactions.ContainsKey(transactionId)) return;

            Logger.Trace(TransactionalLoggerFormatting.BuildLogMessage(transactionId, _processingUnit, TransactionalLoggerFormatting.Begin, "Transaction started"));
            _startedTransactions.Add(transactionId, true);
        }


        public void BeginTransaction(IHaveBasicJobProperties job) => BeginTransaction(job.JobId.ToString());

        public void BeginTransaction(Guid jobId) => BeginTransaction(jobId.ToString());

        /// <summary>
        /// The status becomes the level tag, giving for example "[SUCCESS] Transaction succeed".
        /// </summary>
        public void FinishWithSuccess(IHaveBasicJobProperties job) => FinishTransaction(job.JobId.ToString(), TransactionalLoggerFormatting.Success, "Transaction succeed");

        public void FinishWithSuccess(Guid jobId) => FinishTransaction(jobId.ToString(), TransactionalLoggerFormatting.Success, "Transaction succeed");

        public void FinishWithFailure(IHaveBasicJobProperties job) => FinishTransaction(job.JobId.ToString(), TransactionalLoggerFormatting.Failure, "Transaction failed");

        public void FinishWithFailure(Guid jobId) => FinishTransaction(jobId.ToString(), TransactionalLoggerFormatting.Failure, "Transaction failed");
    }
}
