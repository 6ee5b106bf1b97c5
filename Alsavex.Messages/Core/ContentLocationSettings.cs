using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Validation;

namespace Alsavex.Messages.Core
{
    /// <summary>
    /// Where content is read from or published to; credentials and keys are kept internal.
    /// </summary>
    public class ContentLocationSettings
    {
        /// <summary>
        /// Storage provider for acquiring or publishing content
        /// </summary>
        [Required, ValidEnumValue]
        public StorageProvider Provider { get; set; }

        /// <summary>
        /// URL for Amazon S3 or URL for FTP or FTPS
        /// </summary>
        [Required]
        public string UriPath { get; set; }

        /// <summary>
        /// AWS Access Key Id for S3, user name for FTP or the azure storage account name (AccountName=?;)
        /// </summary>
        [InternalMessageProperty]
        public string CredentialsName { get; set; }

        /// <summary>
        /// AWS Access Key Secret for S3, password for FTP or the SharedAccessKey=?;
        /// </summary>
        [InternalMessageProperty]
        public string CredentialsSecret { get; set; }

        /// <summary>
        /// AES encryption key to decrypt the media lake files
        /// </summary>
        [InternalMessageProperty]
        public string Base64AesKey { get; set; }

        /// <summary>
        /// AES encryption IV/nonce to decrypt the media lake files
        /// </summary>
        [InternalMessageProperty]
        public string Base64AesIv { get; set; }
    }
}
