/*
 * Exposes process-wide settings through static properties that call the pluggable Strategy on
 * every read, so no setting value is cached here. ConfigurationChanged joins the storage
 * connection, both encryption keys, the key version and the environment name into one string. It
 * hashes that string with SHA-1 and compares the result with the hash from the previous read.
 * Strategy must be assigned before any property is read; otherwise every getter throws a
 * NullReferenceException.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Alsavex.Core.Configuration
{
    public class AlsavexConfigurationManager
    {
        /// <summary>
        /// Static and shared by all callers, so assigning a new strategy changes what every later
        /// property read returns.
        /// </summary>
        public static IConfigurationStrategy Strategy { get; set; }

        public static string AzureStorageConnection
        {
            get { return Strategy.GetAzureStorageConnection(); }
        }

        public static string RijndaelEncryptionKey
        {
            get { return Strategy.GetRijndaelEncryptionKey(); }
        }

        public static string OldRijndaelEncryptionKey
        {
            get { return Strategy.GetOldRijndaelEncryptionKey(); }
        }


        public static int RijndaelEncryptionKeyCurrentVersion
        {
            get { return Strategy.GetRijndaelEncryptionKeyCurrentVersion(); }
        }

        public static string WorkingFolderRoot
        {
            get { return Strategy.GetWorkingStorage(); }
        }

        public static string CertificateThumbprint
        {
            // Returned in upper case using the invariant culture. A null thumbprint from the
            // strategy makes this getter throw.
            get { return Strategy.GetCertificateThumbprint().ToUpperInvariant(); }
        }

        public static string DeploymentEnvironmentName
        {
            get { return Strategy.GetDeploymentEnvironmentName(); }
        }

        /// <summary>
        /// Hash from the previous ConfigurationChanged read, or null before the first read. It is
        /// static, so the whole process shares one snapshot.
        /// </summary>
        private static string _configSnapshot;

        /// <summary>
        /// The first read only records the snapshot and returns false. A later read returns true
        /// when the hash differs and then adopts the new hash, so a second read after the same
        /// change returns false again.
        /// </summary>
        public static bool ConfigurationChanged
        {
            get
            {
                var configurationChanged = false;

                using (var sha1 = SHA1.Create())
                {
                    var builder = new StringBuilder();
                    // The working folder and the certificate thumbprint are not part of this
                    // string, so changing only those never reports a change.
                    var configString = AzureStorageConnection + "." // windows azure account name and connection key
                                       + RijndaelEncryptionKey + "."
                                       + RijndaelEncryptionKeyCurrentVersion + "." + OldRijndaelEncryptionKey + "."
                                       + DeploymentEnvironmentName;
                    var configBytes = Encoding.UTF8.GetBytes(configString);
                    // Each byte is formatted with "x", which adds no zero padding, so 0x0A becomes
                    // "a" rather than "0a". The text is only ever compared with hashes built the
                    // same way, so reads stay consistent.
                    sha1.ComputeHash(configBytes).ToList().ForEach(b => builder.Append(b.ToString("x")));

                    var hash = builder.ToString();

                    if (_configSnapshot == null) // initial snapshot
                        _configSnapshot = hash;
                    else if (!_configSnapshot.Equals(hash)) // configuration changed
                    {
                        configurationChanged = true;
                        _configSnapshot = hash;
                    }
                }

                return configurationChanged;
            }
        }
    }
}
