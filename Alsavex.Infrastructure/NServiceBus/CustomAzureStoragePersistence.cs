/*
 * Sets up an NServiceBus persistence that turns on timeout, saga and subscription storage features
 * by default, with sagas handled by the custom feature below. That feature takes a connection
 * string and a schema flag from an AzureSagaPersisterConfig section, or falls back to the
 * service's storage connection. It stores both as setting defaults. Setup then reads them back
 * under the same keys, parses the storage account once and registers a factory that builds a
 * CustomAzureSagaPersister from it.
 */
namespace Alsavex.Infrastructure.NServiceBus
{
    using Microsoft.WindowsAzure.Storage;
    using global::NServiceBus;
    using global::NServiceBus.Config;
    using global::NServiceBus.Features;
    using global::NServiceBus.Persistence;

    public class CustomAzureStoragePersistence : PersistenceDefinition
    {
        internal CustomAzureStoragePersistence()
        {
            Supports<StorageType.Timeouts>(s => s.EnableFeatureByDefault<AzureStorageTimeoutPersistence>());
            // Of the three storage types, only the saga one is served by a feature defined in this
            // file.
            Supports<StorageType.Sagas>(s => s.EnableFeatureByDefault<CustomAzureStorageSagaPersistence>());
            Supports<StorageType.Subscriptions>(s => s.EnableFeatureByDefault<AzureStorageSubscriptionPersistence>());
        }
    }

    public class CustomAzureStorageSagaPersistence : global::NServiceBus.Features.Feature
    {
        internal CustomAzureStorageSagaPersistence()
        {
            Defaults(s =>
            {
                // Without the config section the sagas are kept in the service's storage account.
                var storageConfig = s.GetConfigSection<AzureSagaPersisterConfig>() 
                    ?? new AzureSagaPersisterConfig { ConnectionString = Core.Configuration.AlsavexConfigurationManager.AzureStorageConnection };

                // The keys written here must match the ones Setup reads, or Get fails at startup.
                s.SetDefault("AzureSagaStorage.ConnectionString", storageConfig.ConnectionString);
                s.SetDefault("AzureSagaStorage.CreateSchema", storageConfig.CreateSchema);
            });
        }

        protected override void Setup(FeatureConfigurationContext context)
        {
            var connectionString = context.Settings.Get<string>("AzureSagaStorage.ConnectionString");
            var updateSchema = context.Settings.Get<bool>("AzureSagaStorage.CreateSchema");

            // Parse throws on a missing or malformed connection string, which stops endpoint setup
            // before any saga is stored.
            var account = CloudStorageAccount.Parse(connectionString);

            // InstancePerCall builds a new persister on each resolve, and every one shares the
            // single parsed account.
            context.Container.ConfigureComponent(() => new CustomAzureSagaPersister(account, updateSchema), DependencyLifecycle.InstancePerCall);
        }
    }
}
