// Stand-in for Microsoft.Azure.CloudConfigurationManager (Azure SDK): a setting from the role's service configuration, else from appSettings.
using System.Configuration;
using Microsoft.WindowsAzure.ServiceRuntime;

namespace Microsoft.Azure
{
    public static class CloudConfigurationManager
    {
        /// <summary>
        /// Null when neither the service configuration nor appSettings has the setting.
        /// </summary>
        public static string GetSetting(string name)
        {
            if (RoleEnvironment.IsAvailable)
            {
                try
                {
                    return RoleEnvironment.GetConfigurationSettingValue(name);
                }
                catch (RoleEnvironmentException)
                {
                }
            }

            return ConfigurationManager.AppSettings[name];
        }
    }
}
