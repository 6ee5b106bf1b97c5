/*
 * Serves the service's settings through CloudConfigurationManager, reading on each call. Most keys
 * must be present, or Validator.Contract fails with a message naming the key.
 */
using System.IO;
using Microsoft.Azure;
using Alsavex.Core.Configuration;
using Alsavex.Core.Validation;

namespace Alsavex.Infrastructure.Configuration
{
    /// <summary>
    /// Reads the same settings as ConfigFileConfigurationStrategy from the role's service
    /// configuration (else appSettings), on every call, so changed role settings are seen.
    /// </summary>
    public class CloudConfigurationManagerStrategy : IConfigurationStrategy
    {
        public string GetAzureStorageConnection() => ValidateAndGetValue("AzureStorageAccount");

        public string GetRijndaelEncryptionKey() => ValidateAndGetValue("RijndaelEncryptionKey");

        public string GetOldRijndaelEncryptionKey() => ValidateAndGetValue("OldRijndaelEncryptionKey");

        /// <summary>
        /// Only presence is checked, so a value that is not an integer makes int.Parse throw.
        /// </summary>
        public int GetRijndaelEncryptionKeyCurrentVersion() => int.Parse(ValidateAndGetValue("RijndaelEncryptionKeyCurrentVersion"));

        /// <summary>
        /// Not a setting: working files go in the machine's temp folder.
        /// </summary>
        public string GetWorkingStorage() => Path.GetTempPath();

        public string GetDeploymentEnvironmentName() => ValidateAndGetValue("DeploymentEnvironmentName");

        /// <summary>
        /// Read without validation, so a missing setting gives whatever GetSetting returns instead
        /// of a contract failure.
        /// </summary>
        public string GetCertificateThumbprint() => CloudConfigurationManager.GetSetting("WEBSITE_LOAD_CERTIFICATES");

        private static string ValidateAndGetValue(string key)
        {
            var value = CloudConfigurationManager.GetSetting(key);
            // Only null counts as missing; an empty value passes.
            Validator.Contract.ValidateIsTrue(value != null, key, $"The setting \"{key}\" does not exist. Make sure it is configured in the service configuration.");
            return value;
        }
    }
}
