using System;
using System.Linq;
using System.Threading;
using Microsoft.WindowsAzure.ServiceRuntime;
using NServiceBus;
using Alsavex.Core.Configuration;
using Alsavex.Core.Logging;
using Alsavex.Core.NServiceBus;
using Alsavex.Core.Text;
using Alsavex.Init;

namespace Alsavex.JobsWorkerRole
{
    public class WorkerRole : RoleEntryPoint
    {
        private readonly IConfigurationStrategy _configStrategy;
        private readonly IServiceLifecycleLogger _lifecycleLogger;
        private DependencyResolver _dependencyResolver;

        /// <summary>
        /// The parameterless path passes a null strategy, leaving configuration detection to the
        /// initializer.
        /// </summary>
        public WorkerRole() : this(null)
        {
            // Azure Cloud Service will use the parameterless constructor of the entry point, boostrapper shall detect from Azure Role config
        }

        public WorkerRole(IConfigurationStrategy configStrategy)
        {
            _configStrategy = configStrategy;
            var serviceName = typeof (WorkerRole).Namespace;
            InfrastructureInitializer.InitBaseComponents(serviceName, _configStrategy);
            _lifecycleLogger = ServiceLifecycleLoggerFactory.GetLoggerForService(serviceName);
        }

        /// <summary>
        /// The unhandled error hook is attached first so failures during bus startup are still
        /// logged.
        /// </summary>
        public override bool OnStart()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

            // For information on handling configuration changes
            // see the MSDN topic at https://go.microsoft.com/fwlink/?LinkId=166357.
            RoleEnvironment.Changing += RoleEnvironmentChanging;
            RoleEnvironment.Changed += RoleEnvironmentOnChanged;

            InitJobsWorker();

            return base.OnStart();
        }

        private void InitJobsWorker()
        {
            // A re-init after a configuration change first stops the bus of the previous resolver.
            _dependencyResolver?.Dispose();
            _dependencyResolver = InfrastructureInitializer.InitWithFullServiceBus(typeof (WorkerRole).Namespace, _configStrategy);
            // Resolved so the resolver's scope owns the bus and disposing the resolver stops it.
            _dependencyResolver.Resolve<IFullServiceBus>();
        }

        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
            => _lifecycleLogger.Unhandled(e.ExceptionObject as Exception);


        private void RoleEnvironmentChanging(object sender, RoleEnvironmentChangingEventArgs e)
        {
            // If a configuration setting is changing
            var changes = e.Changes.OfType<RoleEnvironmentConfigurationSettingChange>().ToList();
            // Only a change made up entirely of setting changes avoids a restart; any other kind
            // of change in the same batch forces one, and an empty batch also restarts.
            if (changes.Any() && changes.Count == e.Changes.Count)
            {
                _lifecycleLogger.Info("Jobs Role is handling the configuration change(s) " + 
                    $"({changes.ToSeparatedString(change => change.ConfigurationSettingName)}) " +
                    "and nothing else was changed. No restart is needed.");
                
                // Do not restart the instance
                e.Cancel = false;
            }
            else
            {
                _lifecycleLogger.Info("Jobs Role did not handle the configuration change - a role restart is needed.");
                // Set e.Cancel to true to restart this role instance
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs after the new settings apply; the secrets are logged only as set or not set so key
        /// values never reach the log.
        /// </summary>
        private void RoleEnvironmentOnChanged(object sender, RoleEnvironmentChangedEventArgs e)
        {
            var changes = e.Changes.OfType<RoleEnvironmentConfigurationSettingChange>().ToList();

            _lifecycleLogger.Info($"Jobs Role configuration values changed ({changes.ToSeparatedString(change => change.ConfigurationSettingName)}). " +
                $"The values from {nameof(AlsavexConfigurationManager)} are now " +
                $"for connection \"{DescribeSecret(AlsavexConfigurationManager.AzureStorageConnection)}\", " +
                $"encryption \"{DescribeSecret(AlsavexConfigurationManager.RijndaelEncryptionKey)}\", " +
                $"old encryption \"{DescribeSecret(AlsavexConfigurationManager.OldRijndaelEncryptionKey)}\" " +
                $"and current encryption version {AlsavexConfigurationManager.RijndaelEncryptionKeyCurrentVersion}.");

            // Rebuilds the dependency resolver so the bus picks up the changed settings without a
            // restart.
            InitJobsWorker();
        }

        /// <summary>
        /// Null and empty both count as not set.
        /// </summary>
        private static string DescribeSecret(string value)
            => string.IsNullOrEmpty(value) ? "not set" : "set";

        /// <summary>
        /// The resolver exists only after OnStart has run, so calling OnStop before it throws.
        /// </summary>
        public override void OnStop()
        {
            _dependencyResolver.Dispose();

            // The fixed 20 second wait after the base stop gives disposal time to finish before
            // the instance goes down.
            base.OnStop();

            // Bypassing the Windows Azure slow shutdown together
            // with explicit sleep allows to regain lost time.
            // Otherwise it could lead to Azure repeated roles recycle.
            Thread.Sleep(TimeSpan.FromSeconds(20));
        }
    }
}
