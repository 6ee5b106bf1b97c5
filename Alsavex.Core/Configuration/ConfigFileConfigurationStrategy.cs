/*
 * Reads settings from the application's appSettings. For most keys it first checks that the key
 * exists and raises an InternalError validation failure if it is missing. The working folder is
 * the process temp path rather than a setting. The certificate thumbprint is read directly,
 * without the existence check.
 */
using System;
using System.Configuration;
using System.Linq;
using System.IO;
using Alsavex.Core.Validation;


namespace Alsavex.Core.Configuration
{
    public class ConfigFileConfigurationStrategy : IConfigurationStrategy
    {
        public string GetAzureStorageConnection()
        {
            return ValidateAndGetValue("AzureStorageAccount");
        }

        public string GetRijndaelEncryptionKey()
        {
            return ValidateAndGetValue("RijndaelEncryptionKey");
        }


        public string GetOldRijndaelEncryptionKey()
        {
            return ValidateAndGetValue("OldRijndaelEncryptionKey");
        }

        public int GetRijndaelEncryptionKeyCurrentVersion()
        {
            // int.Parse throws a FormatException if the configured version is not an integer.
            return int.Parse(ValidateAndGetValue("RijndaelEncryptionKeyCurrentVersion"));
        }

        public string GetWorkingStorage()
        {
            // Not read from configuration: Path.GetTempPath gives the current user's temporary
            // folder.
            return Path.GetTempPath();
        }

        public string GetDeploymentEnvironmentName()
        {
            return ValidateAndGetValue("DeploymentEnvironmentName");
        }

        public string GetCertificateThumbprint()
        {
            // Bypasses ValidateAndGetValue, so a missing key yields null instead of a validation
            // failure. AlsavexConfigurationManager then throws when it upper-cases that null.
            return ConfigurationManager.AppSettings["WEBSITE_LOAD_CERTIFICATES"]; // automatically set by azure for the thumbprints to load in certificate store
        }


        #region HelperMethods

        /// <summary>
        /// Checks only that the key is present. An empty value passes the check and is returned
        /// unchanged.
        /// </summary>
        static string ValidateAndGetValue(string key)
        {
            Validator.Contract.ValidateIsTrue(ConfigurationManager.AppSettings.AllKeys.Any(k => k == key), String.Format("The key \"{0}\" does not exist. Make sure it is configured. Most likely the file \"..\\AppSettingsSecrets.config\" does not exist", key), "There was a configuration error.", Errors.ErrorCodes.InternalError);

            return ConfigurationManager.AppSettings[key];
        }
        #endregion
    }   
}
