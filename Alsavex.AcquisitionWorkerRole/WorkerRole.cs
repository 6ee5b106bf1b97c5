/*
 * Hosts the acquisition worker. Both constructors initialize shared infrastructure and the
 * lifecycle logger, keyed by this type's namespace. CreateWorker later resolves each dependency
 * from DependencyResolver, configures the idle-instance manager and wires everything into a new
 * AcquisitionWorker.
 */
using Alsavex.Core.CloudManagement;
using Alsavex.Core.Configuration;
using Alsavex.Core.FileStorage;
using Alsavex.Core.Logging;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.NServiceBus;
using Alsavex.Core.Queue;
using Alsavex.Init;
using Alsavex.Messages.Events;
using Alsavex.Messages.Queue;
using Alsavex.WorkerRole;

namespace Alsavex.AcquisitionWorkerRole
{
    public class WorkerRole : WorkerRoleEntryPoint
    {
        /// <summary>
        /// Passes a null configuration strategy, leaving InitBaseComponents to decide how a missing
        /// configuration is handled.
        /// </summary>
        public WorkerRole() : this(null)
        {
        }

        public WorkerRole(IConfigurationStrategy configuration)
        {
            // The namespace string, here "Alsavex.AcquisitionWorkerRole", is the single name used
            // for infrastructure initialization, the lifecycle logger and RoleName, so all three
            // stay in step.
            var workerNamespace = typeof (WorkerRole).Namespace;
            InfrastructureInitializer.InitBaseComponents(workerNamespace, configuration);
            LifecycleLogger = ServiceLifecycleLoggerFactory.GetLoggerForService(workerNamespace);
        }

        protected override string RoleName
        {
            get { return typeof (WorkerRole).Namespace; }
        }

        protected override IWorker CreateWorker()
        {
            var transactionLogger = DependencyResolver.Resolve<ITransactionLogger>();
            var publishOnlyServiceBus = DependencyResolver.Resolve<IPublishOnlyServiceBus>();
            var blobStorageClient = DependencyResolver.Resolve<IBlobStorageClient>();
            var localStorageClient = DependencyResolver.Resolve<ILocalStorageClient>();
            var acquisitionMessageQueue = DependencyResolver.Resolve<IMessageQueuer<AcquisitionMessage>>();
            var fileStorageFactory = DependencyResolver.Resolve<IFileStorageFactory>();
            var streamExtractor = DependencyResolver.Resolve<IStreamExtractor>();
            var mediaInfoAnalyzer = DependencyResolver.Resolve<IMediaInfoAnalyzer>();
            var textStreamEncoder = DependencyResolver.Resolve<ITextStreamEncoder>();
            // Built directly rather than resolved, and it shares the same publish-only bus
            // instance that the worker also receives.
            var finalExceptionNotifier = new FinalErrorNotifier<IFinalContentAcquisitionError>(publishOnlyServiceBus);
            var retryLogger = DependencyResolver.Resolve<IRetryLogger>();
            IdleInstanceManager = DependencyResolver.Resolve<IIdleInstanceManager>();
            // Relies on LifecycleLogger having been set in the constructor, which always runs
            // before CreateWorker.
            IdleInstanceManager.Logger = LifecycleLogger;
            
            return new AcquisitionWorker(acquisitionMessageQueue, blobStorageClient, localStorageClient,
                publishOnlyServiceBus, fileStorageFactory, streamExtractor, mediaInfoAnalyzer, textStreamEncoder,
                transactionLogger, finalExceptionNotifier, retryLogger);
        }
    }
}
