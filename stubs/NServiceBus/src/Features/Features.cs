// Stand-in for NServiceBus 5.x features and persistence (NServiceBus.Features, NServiceBus.Persistence, NServiceBus.Settings, NServiceBus.Azure): settings and the registrations a persistence makes.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using NServiceBus.Config.ConfigurationSource;
using NServiceBus.Features;
using NServiceBus.ObjectBuilder;
using NServiceBus.Settings;

namespace NServiceBus
{
    public enum DependencyLifecycle
    {
        SingleInstance,
        InstancePerUnitOfWork,
        InstancePerCall
    }

    public abstract class StorageType
    {
        public sealed class Timeouts : StorageType { }
        public sealed class Sagas : StorageType { }
        public sealed class Subscriptions : StorageType { }
    }
}

namespace NServiceBus.ObjectBuilder
{
    public interface IConfigureComponents
    {
        void ConfigureComponent<T>(Func<T> componentFactory, DependencyLifecycle dependencyLifecycle);
    }

    internal class ComponentRegistrations : IConfigureComponents
    {
        internal readonly Dictionary<Type, Func<object>> Factories = new Dictionary<Type, Func<object>>();

        public void ConfigureComponent<T>(Func<T> componentFactory, DependencyLifecycle dependencyLifecycle)
        {
            Factories[typeof(T)] = () => componentFactory();
        }
    }
}

namespace NServiceBus.Settings
{
    public class SettingsHolder
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, object> _defaults = new Dictionary<string, object>();
        internal readonly List<Type> EnabledFeatures = new List<Type>();
        internal IEnumerable<Type> ScannedTypes = Enumerable.Empty<Type>();

        public T Get<T>(string key)
        {
            object value;
            if (_values.TryGetValue(key, out value) || _defaults.TryGetValue(key, out value))
                return (T)value;
            throw new KeyNotFoundException($"The setting '{key}' is not set.");
        }

        public void Set(string key, object value)
        {
            _values[key] = value;
        }

        /// <summary>A null default leaves an earlier default in place.</summary>
        public void SetDefault(string key, object value)
        {
            if (value != null || !_defaults.ContainsKey(key)) _defaults[key] = value;
        }

        public void EnableFeatureByDefault<T>() where T : Feature
        {
            if (!EnabledFeatures.Contains(typeof(T))) EnabledFeatures.Add(typeof(T));
        }

        /// <summary>
        /// From an IProvideConfiguration&lt;T&gt; among the scanned types, else the app config
        /// section named like T; null when neither has it.
        /// </summary>
        public T GetConfigSection<T>() where T : class, new()
        {
            var provider = ScannedTypes.FirstOrDefault(t => !t.IsAbstract && typeof(IProvideConfiguration<T>).IsAssignableFrom(t));
            if (provider != null)
                return ((IProvideConfiguration<T>)Activator.CreateInstance(provider, true)).GetConfiguration();
            return ConfigurationManager.GetSection(typeof(T).Name) as T;
        }
    }
}

namespace NServiceBus.Features
{
    public abstract class Feature
    {
        private readonly List<Action<SettingsHolder>> _defaults = new List<Action<SettingsHolder>>();

        protected void Defaults(Action<SettingsHolder> settings)
        {
            _defaults.Add(settings);
        }

        protected internal abstract void Setup(FeatureConfigurationContext context);

        internal void ApplyDefaults(SettingsHolder settings)
        {
            _defaults.ForEach(apply => apply(settings));
        }
    }

    public class FeatureConfigurationContext
    {
        internal FeatureConfigurationContext(SettingsHolder settings, IConfigureComponents container)
        {
            Settings = settings;
            Container = container;
        }

        public SettingsHolder Settings { get; }
        public IConfigureComponents Container { get; }
    }

    /// <summary>Timeouts are not used: nothing to set up.</summary>
    public class TimeoutManager : Feature
    {
        protected internal override void Setup(FeatureConfigurationContext context) { }
    }

    /// <summary>Timeouts are not used: nothing to set up.</summary>
    public class AzureStorageTimeoutPersistence : Feature
    {
        protected internal override void Setup(FeatureConfigurationContext context) { }
    }

    /// <summary>Subscriptions live in the bus's shared Subscription table: nothing to set up.</summary>
    public class AzureStorageSubscriptionPersistence : Feature
    {
        protected internal override void Setup(FeatureConfigurationContext context) { }
    }
}

namespace NServiceBus.Persistence
{
    public abstract class PersistenceDefinition
    {
        internal readonly Dictionary<Type, Action<SettingsHolder>> Supported = new Dictionary<Type, Action<SettingsHolder>>();

        protected void Supports<T>(Action<SettingsHolder> action) where T : StorageType
        {
            Supported[typeof(T)] = action;
        }
    }
}
