/*
 * Describes an FTP publishing target and maps it to the core FTP settings. Only the secret is
 * converted through the credentials converter; the path, the name and the file names are copied as
 * given.
 */
using System.ComponentModel.DataAnnotations;

namespace Alsavex.WebApi.Models
{
    public class FtpMessagePublisherSettings : MessagePublisherSettings
    {
        [Required]
        [StringLength(2083, MinimumLength = 1)]
        public string UriPath { get; set; }

        [StringLength(100)]
        public string CredentialsName { get; set; }
        
        /// <summary>
        /// Unlike the name, the secret has no length limit here.
        /// </summary>
        public string CredentialsSecret { get; set; }
        
        [StringLength(50)]
        public string LogFileName { get; set; }
        
        [StringLength(50)]
        public string SuccessFileName { get; set; }
        
        [StringLength(50)]
        public string ErrorFileName { get; set; }

        protected internal override Messages.Core.IMessagePublisherSettings GetCoreMessagePublisherSettings()
        {
            return new Messages.Core.FtpMessagePublisherSettings
            {
                UriPath = UriPath,
                CredentialsName = CredentialsName,
                CredentialsSecret = GetCredentials(CredentialsSecret),

                LogFileName = LogFileName,
                SuccessFileName = string.IsNullOrEmpty(SuccessFileName) ? LogFileName : SuccessFileName,
                ErrorFileName = string.IsNullOrEmpty(ErrorFileName) ? LogFileName : ErrorFileName
            };
        }
    }
}
