// Stand-in for Microsoft.WindowsAzure.ServiceRuntime.RoleEnvironment (Azure SDK): the settings and identity of the running role, and its change events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RoleHost")]

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    public static class RoleEnvironment
    {
        private static Dictionary<string, string> _settings = new Dictionary<string, string>();

        /// <summary>
        /// True only inside the role host, which plays the Azure fabric.
        /// </summary>
        public static bool IsAvailable { get; private set; }

        public static RoleInstance CurrentRoleInstance { get; private set; }

        /// <summary>
        /// The Azure SDK also offers other events, such as Stopping, which this stub lacks; here
        /// Changing and Changed are raised only from ApplySettings.
        /// </summary>
        public static event EventHandler<RoleEnvironmentChangingEventArgs> Changing;
        public static event EventHandler<RoleEnvironmentChangedEventArgs> Changed;

        public static string GetConfigurationSettingValue(string configurationSettingName)
        {
            if (!IsAvailable)
                throw new InvalidOperationException("The role environment is not available.");
            string value;
            lock (_settings)
            {
                if (_settings.TryGetValue(configurationSettingName, out value))
                    return value;
            }
            throw new RoleEnvironmentException($"The setting '{configurationSettingName}' is not in the service configuration of role '{CurrentRoleInstance.Role.Name}'.");
        }

        internal static void Initialize(string roleName, int instanceIndex, Dictionary<string, string> settings)
        {
            CurrentRoleInstance = new RoleInstance($"{roleName}_IN_{instanceIndex}", new Role(roleName));
            _settings = new Dictionary<string, string>(settings);
            IsAvailable = true;
        }

        /// <summary>
        /// Raises Changing; if a handler cancels, the role must be recycled (returns true).
        /// Otherwise the new settings apply and Changed is raised.
        /// </summary>
        internal static bool ApplySettings(Dictionary<string, string> settings)
        {
            List<RoleEnvironmentChange> changes;
            lock (_settings)
            {
                // Only configuration setting changes are reported, one per setting name that was
                // added, removed or given a new value; the Azure SDK can also report topology
                // changes, which this stub never produces.
                changes = settings.Keys.Union(_settings.Keys)
                    .Where(name => !settings.TryGetValue(name, out var newValue) || !_settings.TryGetValue(name, out var oldValue) || newValue != oldValue)
                    .Select(name => (RoleEnvironmentChange)new RoleEnvironmentConfigurationSettingChange(name))
                    .ToList();
            }
            if (changes.Count == 0) return false;

            var changing = new RoleEnvironmentChangingEventArgs(changes);
            Changing?.Invoke(null, changing);
            if (changing.Cancel) return true;

            lock (_settings) _settings = new Dictionary<string, string>(settings);
            Changed?.Invoke(null, new RoleEnvironmentChangedEventArgs(changes));
            return false;
        }
    }

    public sealed class RoleInstance
    {
        internal RoleInstance(string id, Role role)
        {
            Id = id;
            Role = role;
        }

        public string Id { get; }
        public Role Role { get; }
    }

    public sealed class Role
    {
        internal Role(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class RoleEnvironmentChange
    {
    }

    public sealed class RoleEnvironmentConfigurationSettingChange : RoleEnvironmentChange
    {
        internal RoleEnvironmentConfigurationSettingChange(string configurationSettingName)
        {
            ConfigurationSettingName = configurationSettingName;
        }

        public string ConfigurationSettingName { get; }
    }

    public class RoleEnvironmentChangingEventArgs : CancelEventArgs
    {
        internal RoleEnvironmentChangingEventArgs(IList<RoleEnvironmentChange> changes)
        {
            Changes = new ReadOnlyCollection<RoleEnvironmentChange>(changes);
        }

        public ReadOnlyCollection<RoleEnvironmentChange> Changes { get; }
    }

    public class RoleEnvironmentChangedEventArgs : EventArgs
    {
        internal RoleEnvironmentChangedEventArgs(IList<RoleEnvironmentChange> changes)
        {
            Changes = new ReadOnlyCollection<RoleEnvironmentChange>(changes);
        }

        public ReadOnlyCollection<RoleEnvironmentChange> Changes { get; }
    }

    [Serializable]
    public class RoleEnvironmentException : Exception
    {
        public RoleEnvironmentException(string message) : base(message)
        {
        }

        protected RoleEnvironmentException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
