using System.ComponentModel.DataAnnotations;

namespace Alsavex.Messages.Core
{
    /// <summary>
    /// Writes notifications as files on an FTP or FTPS server; only the path is required.
    /// </summary>
    public class FtpMessagePublisherSettings : IMessagePublisherSettings
    {
        /// <summary>
        /// URL for FTP or FTPS
        /// Optionally the "ftp://" or "ftps://" prefix can be omitted
        /// </summary>
        [Required]
        public string UriPath { get; set; }
        /// <summary>
        /// User name for FTP or FTPS
        /// </summary>
        public string CredentialsName { get; set; }
        /// <summary>
        /// Password for FTP or FTPS
        /// </summary>
        public string CredentialsSecret { get; set; }
        /// <summary>
        /// Log file name, default is "messages.log".
        /// Will be appended to the defined <paramref name="UriPath"/>:
        /// => will be something like "ftps://ftpserver.example.com/vm-users/messages.log"
        /// </summary>
        public string LogFileName { get; set; }
        /// <summary>
        /// Success file name, default is "finished.success".
        /// Will be appended to the defined <paramref name="UriPath"/>:
        /// => will be something like "ftps://ftpserver.example.com/vm-users/success.success"
        /// </summary>
        public string SuccessFileName { get; set; }
        /// <summary>
        /// Error file name, default is "finished.error".
        /// Will be appended to the defined <paramref name="UriPath"/>:
        /// => will be something like "ftps://ftpserver.example.com/vm-users/error.error"
        /// </summary>
        public string ErrorFileName { get; set; }
        /// <summary>
        /// Message format to use when sending out messages. Default is Json.
        /// </summary>
        public MessagePublishingFormat Format { get; set; }
    }
}
