/*
 * Builds one Autofac container holding the service's storage, logging, media-processing, queueing,
 * encryption, tenant and reporting components, plus any extra registrations passed in. It then
 * resolves everything through a single lifetime scope opened on that container. Settings read
 * inside registration lambdas are fetched from AlsavexConfigurationManager only when a component
 * is built. Of the custom resolvers passed in, only those implementing IInternalResolver
 * contribute registrations.
 */
namespace Alsavex.Init
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autofac;
    using Core.CloudManagement;
    using Core.Encryption;
    using Core.Events;
    using Core.FileStorage;
    using Core.Logging;
    using Core.MediaProcessing;
    using Core.MessagePublishing;
    using Core.NServiceBus;
    using Core.Queue;
    using Core.Reporting;
    using Core.Tenant;
    using Dependencies;
    using Infrastructure.Blob;
    using Infrastructure.CloudManagement;
    using Infrastructure.Encryption;
    using Infrastructure.Events;
    using Infrastructure.LocalStorage;
    using Infrastructure.Logging;
    using Infrastructure.MessagePublishing;
    using Infrastructure.NServiceBus;
    using Infrastructure.Queue;
    using Infrastructure.Table;
    using MediaProcessing.AudioEncoding;
    using MediaProcessing.Metadata;
    using MediaProcessing.Muxing;
    using MediaProcessing.Packaging;
    using MediaProcessing.Protecting;
    using MediaProcessing.TextEncoding;
    using MediaProcessing.VideoEncoding;
    using Messages;
    using global::NServiceBus;
    using global::NServiceBus.Config;

    public sealed class DependencyResolver : IDisposable
    {
        /// <summary>
        /// The root container is kept so GetContainer can hand the same registrations to other
        /// code.
        /// </summary>
        private readonly IContainer _container;
        private readonly ILifetimeScope _lifetimeScope;

        public DependencyResolver(string serviceName, IEnumerable<IResolver> customResolvers = null)
        {
            var builder = new ContainerBuilder();

            builder.RegisterType<FileStorageFactory>().As<IFileStorageFactory>();
            builder.Register(c => new LocalStorageClient(Core.Configuration.AlsavexConfigurationManager.WorkingFolderRoot)).As<ILocalStorageClient>();
            builder.Register(c => new AzureBlobStorageClient(Core.Configuration.AlsavexConfigurationManager.AzureStorageConnection, AzureBlobEncryptionFactory.Internal())).As<IBlobStorageClient>();
            // The transaction and retry loggers are single instances shared across the container.
            // Registrations without a lifetime setting produce a new instance on each resolution.
            builder.Register(c => new NlogTransactionsLogger(serviceName, Core.Configuration.AlsavexConfigurationManager.DeploymentEnvironmentName)).As<ITransactionLogger>().SingleInstance();
            builder.Register(c => new NlogRetryLogger()).As<IRetryLogger>().SingleInstance();
            builder.RegisterType<AacEncoder>().As<IAudioEncoder>();
            builder.RegisterType<Packager>().As<IPackager>();
            builder.RegisterType<Protector>().As<IProtector>();
            builder.RegisterType<StreamExtractor>().As<IStreamExtractor>();
            builder.RegisterType<VideoEncoder>().As<IVideoEncoder>();
            builder.RegisterInstance(WarningsDispatcher.Instance).As<IWarningDispatcher>();
            // MediaInfoAnalyzer is given the same WarningsDispatcher instance registered above,
            // passed explicitly as its IWarningDispatcher constructor argument.
            builder.RegisterType<MediaInfoAnalyzer>().WithParameter(new TypedParameter(typeof(IWarningDispatcher), WarningsDispatcher.Instance)).As<IMediaInfoAnalyzer>();
            builder.RegisterType<TextStreamEncoder>().As<ITextStreamEncoder>();
            // Every closed IMessageQueuer<T> resolves to AzureMessageQueuer<T>. Its string
            // constructor argument is the storage connection string, read once here while this
            // constructor runs.
            builder.RegisterGeneric(typeof(AzureMessageQueuer<>)).As(typeof(IMessageQueuer<>)).WithParameter(new TypedParameter(typeof(string), Core.Configuration.AlsavexConfigurationManager.AzureStorageConnection));
            // Registered only under its concrete type, with the current and the old key both
            // supplied in base64 form.
            builder.Register(c => new RijndaelStringEncryptionService(Core.Configuration.AlsavexConfigurationManager.RijndaelEncryptionKey, Core.Configuration.AlsavexConfigurationManager.OldRijndaelEncryptionKey, KeyFormat.Base64)).AsSelf();
            // Registered under both its own type and the NServiceBus IMessageMutator interface, so
            // it can be resolved by either.
            builder.RegisterType<ValidationMessageMutator>().AsSelf().As<global::NServiceBus.MessageMutator.IMessageMutator>();
            builder.RegisterType<VideoRepresentations>().As<IVideoRepresentations>();
            builder.RegisterType<MessagePublisher>().As<IMessagePublisher>();
            builder.RegisterGeneric(typeof(SubscribeToErrorsNotifications<>)).As(typeof(ISubscribeToErrorsNotifications<>));
            builder.Register(c => new ApiTenantTableStorage(Core.Configuration.AlsavexConfigurationManager.AzureStorageConnection)).As<ITenantStorage>();
            builder.RegisterType<X509CertificateStoreLocator>().As<IX509CertificateLocator>();
            builder.RegisterType<CpixService>().As<ICpixService>();
            builder.Register(c => new ReportingTableStorage(Core.Configuration.AlsavexConfigurationManager.AzureStorageConnection)).As<IReportingStorage>();
            builder.RegisterType<ReportingService>().AsSelf();
            // The resolver registers itself, so any component that depends on DependencyResolver
            // receives this same object.
            builder.Register(c => this).AsSelf();

            // A null list counts as empty. Custom registrations are added after the defaults
            // above, and in Autofac the later registration for a service becomes its default, so a
            // custom resolver can replace any of them.
            foreach (var resolver in (customResolvers ?? Enumerable.Empty<IResolver>()).OfType<IInternalResolver>())
            {
                resolver.Apply(builder); // Apply over the container
            }

            // Registered after the custom resolvers, so this registration wins over any
            // IIdleInstanceManager a custom resolver adds. It is built with a ten-minute TimeSpan,
            // the storage connection and the service name.
            builder.Register(c =>
                new AzureIdleInstanceManager(
                    TimeSpan.FromMinutes(10), 
                    Core.Configuration.AlsavexConfigurationManager.AzureStorageConnection,
                    serviceName))
                .As<IIdleInstanceManager>();

            _container = builder.Build();
            // Resolve always goes through this one scope, so the components it creates are owned
            // by the scope rather than by the root container.
            _lifetimeScope = _container.BeginLifetimeScope();
        }

        /// <summary>
        /// Returns the root container, not the scope that Resolve uses.
        /// </summary>
        internal IContainer GetContainer()
        {
            return _container;
        }

        public T Resolve<T>()
        {
            return _lifetimeScope.Resolve<T>();
        }

        public void Dispose()
        {
            // Ending the scope disposes the disposable components that were created through it.
            _lifetimeScope?.Dispose();
        }
    }
}
