namespace Alsavex.Init
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using Core.Configuration;
    using Core.NServiceBus;
    using Dependencies;
    using Infrastructure.Configuration;
    using Infrastructure.Logging;
    using Microsoft.WindowsAzure.Storage;
    using Alsavex.Init.NServiceBus;

    using global::NServiceBus;
    using global::NServiceBus.Features;
    using System.Transactions;

    public static class InfrastructureInitializer
    {
        private static bool _isBaseComponentsInitialized;

        public static void InitBaseComponents(string serviceName, IConfigurationStrategy configurationStrategy = null)
        {
            if (_isBaseComponentsInitialized) return;

            CheckToMakeSureDebuggingRunsOnlyForDebugConfiguration();

            AlsavexConfigurationManager.Strategy = configurationStrategy ?? new CloudConfigurationManagerStrategy();

            NLogSetup.Configure(Infrastructure.Logging.LogLevel.Info, serviceName);

            _isBaseComponentsInitialized = true;
        }

        public static DependencyResolver InitWithServiceBusForWeb(string serviceName, IConfigurationStrategy configurationStrategy = null, List<IResolver> customResolvers = null)
        {
            Action<BusConfiguration> customConfiguration = config =>
            {
                config.PurgeOnStartup(true);
                // Timeout features don't support sending "0" TimeToBeReceived, so disabling them for now.
                config.DisableFeature<TimeoutManager>();
            };

            return Init(serviceName, true, configurationStrategy, customResolvers, customConfiguration);
        }

        public static DependencyResolver InitWithPublishOnlyServiceBus(string serviceName, IConfigurationStrategy configurationStrategy = null, List<IResolver> customResolvers = null)
        {
            Action<BusConfiguration> customConfiguration = config =>
            {
                // Timeout features don't support sending "0" TimeToBeReceived, so disabling them for now.
                config.DisableFeature<TimeoutManager>();
            };

            return Init(serviceName, false, configurationStrategy, customResolvers, customConfiguration);
        }

        public static DependencyResolver InitWithFullServiceBus(string serviceName, IConfigurationStrategy configurationStrategy = null, List<IResolver> customResolvers = null)
        {
            return Init(serviceName, true, configurationStrategy, customResolvers);
        }

        private static DependencyResolver Init(string serviceName, bool useFullServiceBus, IConfigurationStrategy configurationStrategy = null, List<IResolver> customResolvers = null, Action<BusConfiguration> customConfiguration = null)
        {
            InitBaseComponents(serviceName, configurationStrategy);

            // Even though we disable queue creation everywhere, or if we disable EnableInstallers we need to make sure
            // that all queues exist, else the whole service is going to die at startup. Craziness.
            MakeSureQueuesExist();

            var configuration = new BusConfiguration();
            configuration.EndpointName(serviceName);
            configuration.EnableInstallers();
            configuration.DefineCriticalErrorAction(OnCriticalError);

            configuration.Transactions().IsolationLevel(IsolationLevel.Serializable);

            IStartableBus startableBus = null;
            IBus serviceBus = null;

            customResolvers = customResolvers ?? new List<IResolver>(1);
            if (useFullServiceBus)
            {
                customResolvers.Add(new ResolveFuncAsType<FullServiceBus, IFullServiceBus>(context => new FullServiceBus(startableBus, serviceBus)));
            }
            else
            {
                customResolvers.Add(new ResolveFuncAsType<PublishOnlyServiceBus, IPublishOnlyServiceBus>(context => new PublishOnlyServiceBus(startableBus, serviceBus)));
            }

            var resolver = new DependencyResolver(serviceName, customResolvers);

            configuration.UseContainer<AutofacBuilder>(c => c.ExistingLifetimeScope(resolver.GetContainer()));

            CommonEndpointConfiguration.ApplyDefaultConfigurations(configuration);

            customConfiguration?.Invoke(configuration);

            startableBus = Bus.Create(configuration);
            serviceBus = startableBus.Start();

            return resolver;
        }

        private static void MakeSureQueuesExist()
        {
            var storageAccount = CloudStorageAccount.Parse(Core.Configuration.AlsavexConfigurationManager.AzureStorageConnection);
            var queueClient = storageAccount.CreateCloudQueueClient();

            var queues = new[]
            {
                "acquisitionmessage",
                "audioencodingmessage",
                "audit",
                "error",
                "packagingpublishingmessage",
                "alsavex-acquisitionworkerrole",
                "alsavex-acquisitionworkerrole-retries",
                "alsavex-encodingworkerrole",
                "alsavex-encodingworkerrole-retries",
                "alsavex-jobsworkerrole",
                "alsavex-jobsworkerrole-retries",
                "alsavex-jobsworkerrole-timeouts",
                "alsavex-jobsworkerrole-timeoutsdispatcher",
                "alsavex-packagingpublishingworkerrole",
                "alsavex-packagingpublishingworkerrole-retries",
                "alsavex-webapi",
                "alsavex-webapi-retries",
                "videoencodingmessage"
            };

            foreach (var queue in queues)
            {
                var queueIsCreated = false;
                var attempts = 0;
                while (!queueIsCreated)
                {
                    try
                    {
                        queueClient.GetQueueReference(queue).CreateIfNotExists();
                        queueIsCreated = true;
                    }
                    // Storage that still refuses after 120 attempts, half a second apart, fails
                    // the start with its error.
                    catch (StorageException) when (++attempts < 120)
                    {
                        Thread.Sleep(500);
                    }
                }
            }
        }

        private static void OnCriticalError(string errorMessage, Exception exception)
        {
            // some criteria before shut down
            if (Environment.UserInteractive)
            {
                Thread.Sleep(10000);
            }

            var error = $"The following critical error was encountered by NServiceBus:\n{errorMessage}\n" +
                        $"NServiceBus is shutting down.";

            Environment.FailFast(error, exception);
        }

        private static void CheckToMakeSureDebuggingRunsOnlyForDebugConfiguration()
        {
#if !DEBUG && !STAGING && !PROD
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
#endif
        }
    }
}
