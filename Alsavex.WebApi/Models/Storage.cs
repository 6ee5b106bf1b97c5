/*
 * A storage location with a provider, a URI of 1 to 2083 characters and optional credentials.
 * AcquisitionStorage adds Base64 key and IV fields for the source side.
 */
using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Validation;
using Alsavex.WebApi.Security;
using Alsavex.WebApi.Validation;

namespace Alsavex.WebApi.Models
{
    public class Storage : ICanHaveProtectedCredentials
    {
        [Required]
        [ValidEnumValue]
        public StorageType Provider { get; set; }

        [StringLength(2083, MinimumLength = 1)]
        [Required]
        public string UriPath { get; set; }

        [StringLength(100)]
        public string CredentialsName { get; set; }

        /// <summary>
        /// Only the secret carries ValidEncryption. CredentialsProtection is nullable and travels
        /// alongside it.
        /// </summary>
        [ValidEncryption]
        public string CredentialsSecret { get; set; }

        public CredentialsProtectionMode? CredentialsProtection { get; set; }
    }

    public class AcquisitionStorage : Storage
    {
        public string Base64AesKey { get; set; }
        public string Base64AesIv { get; set; }
    }
}
