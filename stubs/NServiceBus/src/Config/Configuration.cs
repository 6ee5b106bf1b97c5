// Stand-in for NServiceBus 5.x configuration sections (NServiceBus.Config): routes, transport limits and the Azure saga storage section.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;

namespace NServiceBus.Config.ConfigurationSource
{
    public interface IProvideConfiguration<T>
    {
        T GetConfiguration();
    }
}

namespace NServiceBus.Config
{
    /// <summary>
    /// Routes of sent messages; also readable as a &lt;UnicastBusConfig&gt; section of the app config.
    /// </summary>
    public class UnicastBusConfig : ConfigurationSection
    {
        [ConfigurationProperty("MessageEndpointMappings", IsRequired = false)]
        public MessageEndpointMappingCollection MessageEndpointMappings
        {
            get { return (MessageEndpointMappingCollection)this["MessageEndpointMappings"]; }
            set { this["MessageEndpointMappings"] = value; }
        }
    }

    public class MessageEndpointMappingCollection : ConfigurationElementCollection
    {
        public void Add(MessageEndpointMapping mapping)
        {
            BaseAdd(mapping);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new MessageEndpointMapping();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            var m = (MessageEndpointMapping)element;
            return $"{m.AssemblyName}|{m.TypeFullName}|{m.Endpoint}";
        }
    }

    public class MessageEndpointMapping : ConfigurationElement
    {
        [ConfigurationProperty("Endpoint", IsRequired = true)]
        public string Endpoint { get { return (string)this["Endpoint"]; } set { this["Endpoint"] = value; } }

        [ConfigurationProperty("Assembly", IsRequired = true)]
        public string AssemblyName { get { return (string)this["Assembly"]; } set { this["Assembly"] = value; } }

        /// <summary>Without a type, every type of the assembly.</summary>
        [ConfigurationProperty("Type", IsRequired = false)]
        public string TypeFullName { get { return (string)this["Type"]; } set { this["Type"] = value; } }

        internal IEnumerable<Type> MessageTypes()
        {
            return string.IsNullOrEmpty(TypeFullName)
                ? Assembly.Load(AssemblyName).GetTypes()
                : new[] { Type.GetType($"{TypeFullName}, {AssemblyName}", true) };
        }
    }

    public class TransportConfig
    {
        public int MaximumConcurrencyLevel { get; set; } = 1;
        public int MaximumMessageThroughputPerSecond { get; set; }
        /// <summary>First-level retries: immediate attempts before second-level retries.</summary>
        public int MaxRetries { get; set; } = 5;
    }

    /// <summary>Without a connection string the saga store uses the transport's storage account.</summary>
    public class AzureSagaPersisterConfig
    {
        public string ConnectionString { get; set; }
        public bool CreateSchema { get; set; } = true;
    }
}
