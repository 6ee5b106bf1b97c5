/*
 * Hands out retry logs named after the method that asks for them. GetLogger reads the caller from
 * the stack, and WithName caches one NlogRetriedFunction per caller name. All of them share one
 * logger that writes to a single retries file, whose target and rule are added to NLog's global
 * configuration on first use.
 */
using System.Collections.Generic;
using System.Diagnostics;

using NLog;
using NLog.Config;
using NLog.Targets;
using Alsavex.Core.Logging;

namespace Alsavex.Infrastructure.Logging
{
    public class NlogRetryLogger : IRetryLogger
    {
        private readonly Dictionary<string, NlogRetriedFunction> _funcLoggers = new Dictionary<string, NlogRetriedFunction>(); 

        private Logger _logger;

        private Logger Logger
        {
            get
            {
                if (_logger != null) return _logger;

                var target = new FileTarget
                {
                    Layout = "[${longdate:universalTime=True}] ${message}",
                    FileName = "${basedir}/logs/retries/retries_current.txt",
                    ArchiveFileName = "${basedir}/logs/retries/${shortdate}_retries.txt",
                    ArchiveAboveSize = 5 * 1024 * 1024,
                    ArchiveNumbering = ArchiveNumberingMode.Sequence,
                    Encoding = System.Text.Encoding.UTF8
                };

                if (LogManager.Configuration == null) LogManager.Configuration = new LoggingConfiguration();
                LoggingConfiguration configuration = LogManager.Configuration;
                const string name = "Retries";
                // Unlike the lifecycle logger, this does not check for an existing "Retries"
                // target; it runs once per instance because the logger is cached.
                configuration.AddTarget(name, target);
                configuration.LoggingRules.Add(new LoggingRule(name, NLog.LogLevel.Trace, target));
                LogManager.Configuration = configuration;

                _logger = LogManager.GetLogger(name);

                return _logger;
            }
        }

        public IRetriedFunctionLog GetLogger()
        {
            var stackTrace = new StackTrace();
            // Frame 0 is GetLogger itself, so frame 1 is the method that called it. A method Run
            // on type Worker in namespace App gives "App.Worker.Run()"; a null declaring type
            // leaves its parts empty.
            var currentFrame = stackTrace.GetFrame(1);
            var callingType = currentFrame.GetMethod().DeclaringType;
            var caller = string.Format("{0}.{1}.{2}()", callingType?.Namespace, callingType?.Name, currentFrame.GetMethod().Name);
            return WithName(caller);
        }

        private IRetriedFunctionLog WithName(string name)
        {
            // Repeated calls from the same method return the same object, so its FunctionName
            // stays the same.
            if (_funcLoggers.ContainsKey(name)) return _funcLoggers[name];

            _funcLoggers[name] = new NlogRetriedFunction(Logger) { FunctionName = name };
            return _funcLoggers[name];
        }
    }
}
