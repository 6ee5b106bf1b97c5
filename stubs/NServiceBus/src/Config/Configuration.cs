// Stand-in for NServiceBus 5.x configuration sections (NServiceBus.Config): routes, transport limits and the Azure saga storage section.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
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
            return $"{m.Messages}|{m.AssemblyName}|{m.TypeFullName}|{m.Namespace}|{m.Endpoint}";
        }
    }

    public class MessageEndpointMapping : ConfigurationElement
    {
        /// <summary>A type's assembly-qualified name or an assembly name.</summary>
        [ConfigurationProperty("Messages", IsRequired = false)]
        public string Messages { get { return (string)this["Messages"]; } set { this["Messages"] = value; } }

        [ConfigurationProperty("Endpoint", IsRequired = true)]
        public string Endpoint { get { return (string)this["Endpoint"]; } set { this["Endpoint"] = value; } }

        [ConfigurationProperty("Assembly", IsRequired = false)]
        public string AssemblyName { get { return (string)this["Assembly"]; } set { this["Assembly"] = value; } }

        [ConfigurationProperty("Type", IsRequired = false)]
        public string TypeFullName { get { return (string)this["Type"]; } set { this["Type"] = value; } }

        [ConfigurationProperty("Namespace", IsRequired = false)]
        public string Namespace { get { return (string)this["Namespace"]; } set { this["Namespace"] = value; } }

        internal IEnumerable<Type> MessageTypes()
        {
            if (!string.IsNullOrEmpty(Messages))
            {
                var type = Type.GetType(Messages, false);
                return type != null ? new[] { type } : Assembly.Load(Messages).GetTypes();
            }
            if (!string.IsNullOrEmpty(TypeFullName))
                return new[] { Type.GetType($"{TypeFullName}, {AssemblyName}", true) };
            return Assembly.Load(AssemblyName).GetTypes().Where(t => string.IsNullOrEmpty(Namespace) || t.Namespace == Namespace);
        }
    }

    public class TransportConfig
    {
        public int MaximumConcurrencyLevel { get; set; } = 1;
        public int MaximumMessageThroughputPerSecond { get; set; }
        /// <summary>First-level retries: immediate attempts before second-level retries.</summary>
        public int MaxRetries { get; set; } = 5;
    }

    public class AzureSagaPersisterConfig : ConfigurationSection
    {
        [ConfigurationProperty("ConnectionString", DefaultValue = "UseDevelopmentStorage=true")]
        public string ConnectionString { get { return (string)this["ConnectionString"]; } set { this["ConnectionString"] = value; } }

        [ConfigurationProperty("CreateSchema", DefaultValue = true)]
        public bool CreateSchema { get { return (bool)this["CreateSchema"]; } set { this["CreateSchema"] = value; } }
    }
}
