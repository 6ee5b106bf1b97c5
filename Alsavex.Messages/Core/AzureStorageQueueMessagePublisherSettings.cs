using System.ComponentModel.DataAnnotations;

namespace Alsavex.Messages.Core
{
    /// <summary>
    /// Publishes notifications to a storage queue; the connection string is mandatory.
    /// </summary>
    public class AzureStorageQueueMessagePublisherSettings :
        IMessagePublisherSettingsWithConnectionString
    {
        /// <summary>
        /// Azure Storage Queue connection string. Cannot be storage using SAS tokens.
        /// Example: DefaultEndpointsProtocol=https;AccountName=[storage blob name];AccountKey=[key]
        /// </summary>
        [Required]
        public string Connection { get; set; }
        /// <summary>
        /// Message format to use when sending out messages. Default is Json.
        /// </summary>
        public MessagePublishingFormat Format { get; set; }
    }
}
