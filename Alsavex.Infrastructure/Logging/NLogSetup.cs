/*
 * Builds the process-wide NLog configuration for one service. Every entry at or above the chosen
 * level goes to an Azure append blob, a size-archived local file and the coloured console. All
 * three rules share one filter that drops entries from a single NServiceBus timeout logger.
 * Configure then installs the configuration and routes NServiceBus's own logging through NLog, so
 * NServiceBus entries follow the same rules.
 */
using System;
using System.Globalization;

using NLog;
using NLog.Config;
using NLog.Filters;
using NLog.Targets;

using NServiceBus;

using Alsavex.Core.Configuration;
using Alsavex.Infrastructure.Blob;

namespace Alsavex.Infrastructure.Logging
{
    public class NLogSetup
    {
        public static void Configure(LogLevel logLevel, string serviceName)
        {
            var config = new LoggingConfiguration();

            // Info is the fallback: NLog.LogLevel.FromString throws ArgumentException for a name
            // it does not know, and the empty catch keeps this default.
            var minLevel = NLog.LogLevel.Info;

            try
            {
                minLevel = NLog.LogLevel.FromString(logLevel.ToString());
            }
            catch (ArgumentException)
            {}

            // IgnoreFinal drops a matching entry and stops evaluating any further filters; this
            // one instance is added to every rule below.
            var filter = new ConditionBasedFilter { Condition = "equals('${logger}','NServiceBus.Timeout.Hosting.Windows.TimeoutPersisterReceiver')", Action = FilterResult.IgnoreFinal };
            DefineBlobLogging(serviceName, config, minLevel, filter);
            DefineFileLogging(serviceName, config, minLevel, filter);
            DefineConsoleLogging(config, minLevel, filter);

            // Assigning replaces whatever configuration LogManager held before, so targets added
            // to it earlier are not kept.
            NLog.LogManager.Configuration = config;
            global::NServiceBus.Logging.LogManager.Use<NLogFactory>();

        }

        private static void DefineBlobLogging(string serviceName, LoggingConfiguration config, NLog.LogLevel minLevel, ConditionBasedFilter filter)
        {
            // The blob name is a plain string computed from the UTC date when Configure runs, so
            // it does not change while the process keeps running. The container name is "logs"
            // plus the service name, passed through GetValidContainerName.
            var target = new AzureAppendBlobTarget
            {
                Layout = @"${level}|${logger}|${message}${onexception:${newline}${exception:format=tostring,data}}",
                ConnectionString = AlsavexConfigurationManager.AzureStorageConnection,
                Container = AzureBlobStorageClient.GetValidContainerName($"logs{serviceName}"),
                BlobName = DateTimeOffset.UtcNow.ToString("yyyMMdd", CultureInfo.InvariantCulture)
            };
            config.AddTarget("blob", target);

            var rule = new LoggingRule("*", minLevel, target);
            rule.Filters.Add(filter);

            config.LoggingRules.Add(rule);
        }

        private static void DefineFileLogging(string serviceName, LoggingConfiguration config, NLog.LogLevel minLevel, ConditionBasedFilter filter)
        {
            // In these interpolated strings, ${{basedir}} and {{###}} become NLog's ${basedir}
            // layout and its {###} archive-number placeholder. There is one current file per
            // service and day, archived with a sequence number once it passes 5 * 1024 * 1024 =
            // 5,242,880 bytes.
            var target = new FileTarget
            {
                Layout = @"${longdate}|${level:uppercase=true}|${logger}|${message}${onexception:${newline}${exception:format=tostring}}",
                FileName = $"${{basedir}}/logs/log_{serviceName}_${{shortdate}}_current.txt",
                ArchiveFileName = $"${{basedir}}/logs/log_{serviceName}_${{shortdate}}_{{###}}.txt",
                ArchiveAboveSize = 5 * 1024 * 1024,
                ArchiveNumbering = ArchiveNumberingMode.Sequence,
                Encoding = System.Text.Encoding.UTF8
            };
            config.AddTarget("file", target);

            var rule = new LoggingRule("*", minLevel, target);
            rule.Filters.Add(filter);

            config.LoggingRules.Add(rule);

        }

        private static void DefineConsoleLogging(LoggingConfiguration config, NLog.LogLevel minLevel, ConditionBasedFilter filter)
        {
            var colouredConsoleTarget = new ColoredConsoleTarget
            {
                Layout = @"${level}|${logger}|${message}${onexception:${newline}${exception:format=tostring,data}}"
            };

            config.AddTarget("console", colouredConsoleTarget);
            var rule = new LoggingRule("*", minLevel, colouredConsoleTarget);
            rule.Filters.Add(filter);

            config.LoggingRules.Add(rule);
        }
    }
}
