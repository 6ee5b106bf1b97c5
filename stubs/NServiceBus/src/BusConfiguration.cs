// Stand-in for NServiceBus 5.x endpoint configuration (BusConfiguration, conventions, AllAssemblies, transport, persistence and the NServiceBus.Autofac container pieces).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using NServiceBus.Persistence;

namespace NServiceBus
{
    public class BusConfiguration
    {
        internal string Name;
        internal readonly ConventionsBuilder ConventionsBuilder = new ConventionsBuilder();
        internal IEnumerable<Assembly> Assemblies;
        internal ILifetimeScope ExistingScope;
        internal bool Purge;
        internal bool Installers;
        internal bool Encryption;
        /// <summary>
        /// With no custom policy the default delay is negative, so nothing is retried after the
        /// first-level attempts in this stub, unlike NServiceBus, whose second-level retries are on
        /// by default.
        /// </summary>
        internal Func<TransportMessage, TimeSpan> RetryPolicy = message => TimeSpan.MinValue;
        internal string ConnectionString = "UseDevelopmentStorage=true";
        internal PersistenceDefinition Persistence;
        internal readonly List<Type> DisabledFeatures = new List<Type>();
        internal readonly TransactionSettings TransactionSettings = new TransactionSettings();

        public void EndpointName(string name) => Name = name;
        public ConventionsBuilder Conventions() => ConventionsBuilder;
        public void AssembliesToScan(IEnumerable<Assembly> assemblies) => Assemblies = assemblies;
        public void EnableInstallers() => Installers = true;
        /// <summary>The stand-in raises no critical errors: accepted and ignored.</summary>
        public void DefineCriticalErrorAction(Action<string, Exception> onCriticalError) { }
        public TransactionSettings Transactions() => TransactionSettings;
        public void PurgeOnStartup(bool value) => Purge = value;
        public void DisableFeature<T>() where T : Features.Feature => DisabledFeatures.Add(typeof(T));
        public void RijndaelEncryptionService() => Encryption = true;

        /// <summary>Timeouts are not used: accepted and ignored.</summary>
        public void TimeToWaitBeforeTriggeringCriticalErrorOnTimeoutOutages(TimeSpan timeToWait) { }

        public SecondLevelRetriesSettings SecondLevelRetries() => new SecondLevelRetriesSettings(this);

        public TransportExtensions<T> UseTransport<T>() where T : TransportDefinition, new() => new TransportExtensions<T>(this);

        public PersistenceExtensions<T> UsePersistence<T>() where T : PersistenceDefinition
        {
            Persistence = (T)Activator.CreateInstance(typeof(T), true);
            return new PersistenceExtensions<T>();
        }

        /// <summary>
        /// The container type T is ignored in this stub: only the customizations run, and the bus
        /// always builds on Autofac.
        /// </summary>
        public void UseContainer<T>(Action<ContainerCustomizations> customizations) where T : ContainerDefinition, new()
        {
            customizations(new ContainerCustomizations(this));
        }
    }

    public class ConventionsBuilder
    {
        /// <summary>
        /// Without a convention no type counts as a command, event or message and no property is
        /// encrypted here, unlike NServiceBus, whose default conventions use the ICommand, IEvent
        /// and IMessage marker interfaces and WireEncryptedString.
        /// </summary>
        internal Func<Type, bool> IsCommand = t => false;
        internal Func<Type, bool> IsEvent = t => false;
        internal Func<Type, bool> IsMessage = t => false;
        internal Func<PropertyInfo, bool> IsEncryptedProperty = p => false;

        public ConventionsBuilder DefiningCommandsAs(Func<Type, bool> definesCommandType) { IsCommand = definesCommandType; return this; }
        public ConventionsBuilder DefiningEventsAs(Func<Type, bool> definesEventType) { IsEvent = definesEventType; return this; }
        public ConventionsBuilder DefiningMessagesAs(Func<Type, bool> definesMessageType) { IsMessage = definesMessageType; return this; }
        public ConventionsBuilder DefiningEncryptedPropertiesAs(Func<PropertyInfo, bool> definesEncryptedProperty) { IsEncryptedProperty = definesEncryptedProperty; return this; }
    }

    /// <summary>Kept for the callers; handlers are not wrapped in a transaction (storage queues do not enlist).</summary>
    public class TransactionSettings
    {
        public TransactionSettings IsolationLevel(System.Transactions.IsolationLevel isolationLevel) => this;
        public TransactionSettings DefaultTimeout(TimeSpan defaultTimeout) => this;
    }

    public class SecondLevelRetriesSettings
    {
        private readonly BusConfiguration _configuration;

        internal SecondLevelRetriesSettings(BusConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>The delay before the next round of attempts; a negative delay sends the message to the error queue.</summary>
        public void CustomRetryPolicy(Func<TransportMessage, TimeSpan> customPolicy) => _configuration.RetryPolicy = customPolicy;
    }

    public abstract class TransportDefinition
    {
    }

    /// <summary>The Azure Storage Queues transport: one queue per endpoint, named after it.</summary>
    public class AzureStorageQueueTransport : TransportDefinition
    {
    }

    public class TransportExtensions<T> where T : TransportDefinition
    {
        private readonly BusConfiguration _configuration;

        internal TransportExtensions(BusConfiguration configuration)
        {
            _configuration = configuration;
        }

        public TransportExtensions<T> ConnectionString(string connectionString)
        {
            _configuration.ConnectionString = connectionString;
            return this;
        }
    }

    public class PersistenceExtensions<T> where T : PersistenceDefinition
    {
    }

    public abstract class ContainerDefinition
    {
    }

    public class AutofacBuilder : ContainerDefinition
    {
    }

    public class ContainerCustomizations
    {
        private readonly BusConfiguration _configuration;

        internal ContainerCustomizations(BusConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>The bus registers its own components in a child scope of this one and resolves from it.</summary>
        public void ExistingLifetimeScope(ILifetimeScope lifetimeScope) => _configuration.ExistingScope = lifetimeScope;
    }

    public interface IExcludesBuilder : IEnumerable<Assembly>
    {
    }

    /// <summary>The dll and exe files of the application's base directory.</summary>
    public class AllAssemblies : IExcludesBuilder
    {
        private static readonly string[] SystemAssemblies = { "System.", "Microsoft.", "Mono.", "mscorlib", "netstandard" };
        private readonly string _excluded;

        private AllAssemblies(string excluded)
        {
            _excluded = excluded;
        }

        /// <summary>Leaves out the files whose names start with the given text.</summary>
        public static IExcludesBuilder Except(string assemblyExpression)
        {
            return new AllAssemblies(assemblyExpression);
        }

        public IEnumerator<Assembly> GetEnumerator()
        {
            var directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.RelativeSearchPath ?? string.Empty);
            foreach (var file in Directory.GetFiles(directory, "*.dll").Concat(Directory.GetFiles(directory, "*.exe")))
            {
                var name = Path.GetFileName(file);
                if (SystemAssemblies.Concat(new[] { _excluded }).Any(excluded => name.StartsWith(excluded, StringComparison.OrdinalIgnoreCase))) continue;
                Assembly assembly;
                try
                {
                    assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
                }
                catch (Exception)
                {
                    continue;
                }
                yield return assembly;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
