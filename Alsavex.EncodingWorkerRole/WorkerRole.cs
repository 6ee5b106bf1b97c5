/*
 * Builds the encoding worker for this role: the constructor sets up base components and a
 * lifecycle logger under the role's namespace. CreateWorker then resolves the queues, storage
 * clients, encoders, analyzer and loggers, and passes them to an EncodingWorker. It also stores an
 * idle instance manager on the role as a side effect.
 */
using Alsavex.Core;
using Alsavex.Core.CloudManagement;
using Alsavex.Core.Configuration;
using Alsavex.Core.Events;
using Alsavex.Core.FileStorage;
using Alsavex.Core.Logging;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.NServiceBus;
using Alsavex.Core.Queue;
using Alsavex.Init;
using Alsavex.Messages.Events;
using Alsavex.Messages.Queue;
using Alsavex.WorkerRole;

namespace Alsavex.EncodingWorkerRole
{
    public class WorkerRole : WorkerRoleEntryPoint
    {
        /// <summary>
        /// Chains to the configurable constructor with a null configuration strategy.
        /// </summary>
        public WorkerRole() : this(null)
        {
            
        }

        public WorkerRole(IConfigurationStrategy configuration)
        {
            var currentNamespace = typeof(WorkerRole).Namespace;

            // This runs in the constructor, so it happens before any CreateWorker call on this
            // instance resolves services.
            InfrastructureInitializer.InitBaseComponents(currentNamespace, configuration);

            // LifecycleLogger is kept on the role and is later given to the idle instance manager
            // in CreateWorker.
            LifecycleLogger = ServiceLifecycleLoggerFactory.GetLoggerForService(currentNamespace);
        }

        protected override string RoleName
        {
            // This is the same namespace string passed to the initializer and the logger factory.
            get { return typeof(WorkerRole).Namespace; }
        }

        protected override IWorker CreateWorker()
        {
            var logger = DependencyResolver.Resolve<ITransactionLogger>();
            var bus = DependencyResolver.Resolve<IPublishOnlyServiceBus>();
            var blobClient = DependencyResolver.Resolve<IBlobStorageClient>();
            var localStorageClient = DependencyResolver.Resolve<ILocalStorageClient>();
            var videoEncodingQueueClient = DependencyResolver.Resolve<IMessageQueuer<VideoEncodingMessage>>();
            var audioEncodingQueueClient = DependencyResolver.Resolve<IMessageQueuer<AudioEncodingMessage>>();
            var videoEncoder = DependencyResolver.Resolve<IVideoEncoder>();
            var audioEncoder = DependencyResolver.Resolve<IAudioEncoder>();
            var mediaAnalyzer = DependencyResolver.Resolve<IMediaInfoAnalyzer>();
            // The notifier is built directly rather than resolved, and wraps the same bus instance
            // that the worker receives.
            var finalErrorNotifier = new FinalErrorNotifier<IFinalEncodingError>(bus);
            var retryLogger = DependencyResolver.Resolve<IRetryLogger>();
            var warningDispatcher = DependencyResolver.Resolve<IWarningDispatcher>();

            // Each call to CreateWorker replaces the role's idle instance manager.
            this.IdleInstanceManager = DependencyResolver.Resolve<IIdleInstanceManager>();
            this.IdleInstanceManager.Logger = LifecycleLogger;

            // The arguments are positional, so their order must match the EncodingWorker
            // constructor's parameter order.
            return new EncodingWorker(
                videoEncodingQueueClient,
                audioEncodingQueueClient,
                blobClient,
                localStorageClient,
                bus,
                logger,
                videoEncoder,
                audioEncoder,
                mediaAnalyzer,
                finalErrorNotifier,
                retryLogger,
                warningDispatcher);
        }

    }
}
