/*
 * Hosts the packaging-publishing worker as a role. The constructor initializes the shared
 * infrastructure under the role's namespace and sets the lifecycle logger; CreateWorker later
 * resolves every dependency and builds the worker. The namespace string serves as the registration
 * infix, the logger name and the role name.
 */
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

namespace Alsavex.PackagingPublishingWorkerRole
{
	public class WorkerRole : WorkerRoleEntryPoint
	{
		/// <summary>
		/// Passes a null configuration strategy to the other constructor.
		/// </summary>
		public WorkerRole()
			: this(null)
		{
		}

		public WorkerRole(IConfigurationStrategy configuration)
		{
			var applicationComponentRegInfix = typeof(WorkerRole).Namespace;
			InfrastructureInitializer.InitBaseComponents(applicationComponentRegInfix, configuration);
			LifecycleLogger = ServiceLifecycleLoggerFactory.GetLoggerForService(applicationComponentRegInfix);
		}

		protected override string RoleName => typeof(WorkerRole).Namespace;

		protected override IWorker CreateWorker()
		{
			var transactionLogger = DependencyResolver.Resolve<ITransactionLogger>();
			var publishOnlyServiceBus = DependencyResolver.Resolve<IPublishOnlyServiceBus>();
			var blobStorageClient = DependencyResolver.Resolve<IBlobStorageClient>();
			var localStorageClient = DependencyResolver.Resolve<ILocalStorageClient>();
			var packagingPublishingMessageQueue = DependencyResolver.Resolve<IMessageQueuer<PackagingPublishingMessage>>();
			var fileStorageFactory = DependencyResolver.Resolve<IFileStorageFactory>();
			var packager = DependencyResolver.Resolve<IPackager>();
			var protector = DependencyResolver.Resolve<IProtector>();
			var mediaInfoAnalyzer = DependencyResolver.Resolve<IMediaInfoAnalyzer>();
			// Built directly rather than resolved, over the same bus instance the worker publishes
			// its events on.
			var finalErrorNotifier = new FinalErrorNotifier<IFinalContentPackagingPublishingError>(publishOnlyServiceBus);
			var retryLogger = DependencyResolver.Resolve<IRetryLogger>();
			var warningDispatcher = DependencyResolver.Resolve<IWarningDispatcher>();

			// The idle instance manager logs through the lifecycle logger set in the constructor.
			IdleInstanceManager = DependencyResolver.Resolve<Core.CloudManagement.IIdleInstanceManager>();
			IdleInstanceManager.Logger = LifecycleLogger;

			return new PackagingPublishingWorker(packagingPublishingMessageQueue, blobStorageClient, localStorageClient, fileStorageFactory, packager, protector,
				publishOnlyServiceBus, mediaInfoAnalyzer, transactionLogger, finalErrorNotifier, retryLogger, warningDispatcher);
		}
	}
}
