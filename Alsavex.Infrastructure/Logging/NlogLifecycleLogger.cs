/*
 * Writes start, error and crash events of one processing unit to a dedicated lifecycle log file.
 * Each public method passes a level name to LogMessage, which builds a tagged prefix through
 * BuildLogMessage. LogMessage then sends the text to a logger that the Logger property creates on
 * first use by adding a file target and rule to NLog's global configuration. The lifecycle id is a
 * new GUID per instance, so entries written by one instance can be grouped.
 */
using System;

using NLog;
using NLog.Config;
using NLog.Targets;
using Alsavex.Core.Logging;
using Alsavex.Core.Text;

using Microsoft.WindowsAzure.ServiceRuntime;
using System.Text;

namespace Alsavex.Infrastructure.Logging
{
    public class NlogLifecycleLogger : IServiceLifecycleLogger
    {
        private readonly string _instanceName;
        private readonly string _processingUnit;
        private readonly string _lifecycleId = Guid.NewGuid().ToString();

        private Logger _logger;

        /// <summary>
        /// With unit "Worker.Prod" and level "Info", the result starts "[Type=Lifecycle]
        /// [Lifecycle=&lt;guid&gt;] [Unit=Worker.Prod] [Instance=...] [INFO]". A non-null message
        /// follows after one space.
        /// </summary>
        private string BuildLogMessage(string level, string message = null)
        {
            string prefix = string.Format("[Type=Lifecycle] [Lifecycle={0}] [Unit={1}] ", _lifecycleId, _processingUnit) +
                       string.Format("[Instance={0}] [{1}]", _instanceName, level.ToUpper());

            return message == null ? prefix : string.Format("{0} {1}", prefix, message);
        }

        /// <summary>
        /// Level names are matched exactly and case-sensitively, so any other string writes
        /// nothing. For Unhandled only the exception text is written, at Fatal, without the prefix
        /// built above.
        /// </summary>
        private void LogMessage(string level, string message = null, Exception exception = null)
        {
            string fullMessage = BuildLogMessage(level, message);

            if ("Info".Equals(level)) Logger.Info(fullMessage);
            if ("Error".Equals(level) && exception == null) Logger.Error(fullMessage);
            if ("Error".Equals(level) && exception != null) Logger.Error(string.Format("{0} | {1}", fullMessage, exception.ToExceptionString()));
            if ("Fatal".Equals(level) && exception == null) Logger.Fatal(fullMessage);
            if ("Fatal".Equals(level) && exception != null) Logger.Fatal(string.Format("{0} | {1}", fullMessage, exception.ToExceptionString()));
            if ("Unhandled".Equals(level)) Logger.Fatal(exception.ToExceptionString());
        }

        public NlogLifecycleLogger(string processingUnit, string environmentName)
        {
            // processingUnit "Worker" with environment "Prod" gives "Worker.Prod", which names the
            // target, the logger and the log file.
            _processingUnit = string.Format("{0}.{1}", processingUnit, environmentName);
            // RoleEnvironment.IsAvailable is true only inside an Azure role. Elsewhere the
            // instance is identified by the machine name plus the processingUnit argument, without
            // the environment.
            _instanceName = RoleEnvironment.IsAvailable ? RoleEnvironment.CurrentRoleInstance.Id : string.Format("{0}_{1}", Environment.MachineName, processingUnit);
        }

        /// <summary>
        /// Built on first access and then cached. The rule's name pattern equals the logger name,
        /// so only this logger writes to the lifecycle file, at every level from Trace up.
        /// </summary>
        private Logger Logger
        {
            get
            {
                if (_logger != null) return _logger;

                var target = new FileTarget
                {
                    Layout = "[${longdate:universalTime=True}] ${message} ${exception:format=ToString}",
                    FileName = string.Format("${{basedir}}/logs/lifecycle/{0}_current.txt", _processingUnit),
                    ArchiveFileName = string.Format("${{basedir}}/logs/lifecycle/${{shortdate}}_{0}_{{###}}.txt", _processingUnit),
                    ArchiveAboveSize = 5 * 1024 * 1024,
                    ArchiveNumbering = ArchiveNumberingMode.Sequence,
                    Encoding = Encoding.UTF8
                };

                if (LogManager.Configuration == null) LogManager.Configuration = new LoggingConfiguration();
                LoggingConfiguration configuration = LogManager.Configuration;
                string name = string.Format("Lifecycle_{0}", _processingUnit);
                // Another logger of the same unit may have added them already; a second rule would
                // write every entry twice.
                if (configuration.FindTargetByName(name) == null)
                {
                    // When the target already exists, the FileTarget built above is not used, and
                    // the logger attaches to the existing target of that name.
                    configuration.AddTarget(name, target);
                    configuration.LoggingRules.Add(new LoggingRule(name, NLog.LogLevel.Trace, target));
                    // Reassigning makes NLog apply the changed configuration to existing and new
                    // loggers.
                    LogManager.Configuration = configuration;
                }

                _logger = NLog.LogManager.GetLogger(name);

                return _logger;
            }
        }


        public void Info(string message) => LogMessage("Info", message);

        public void Error(string message, Exception exception = null) => LogMessage("Error", message, exception);

        public void Fatal(string message, Exception exception = null) => LogMessage("Fatal", message, exception);

        public void Unhandled(Exception exception) => LogMessage("Unhandled", exception: exception);
    }
}
