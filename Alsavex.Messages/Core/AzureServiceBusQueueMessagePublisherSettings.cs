using System.ComponentModel.DataAnnotations;

namespace Alsavex.Messages.Core
{
    /// <summary>
    /// Publishes notifications to a Service Bus queue; the connection string is mandatory.
    /// </summary>
    public class AzureServiceBusQueueMessagePublisherSettings :
        IMessagePublisherSettingsWithConnectionString
    {
        /// <summary>
        /// Azure Service bus queue connection string with permissions for send and receive operations.
        /// Example: Endpoint=sb://{namespace}.servicebus.windows.net/;SharedAccessKeyName=RootManageSharedAccessKey;SharedAccessKey={key}
        /// </summary>
        [Required]
        public string Connection { get; set; }
        /// <summary>
        /// Message format to use when sending out messages. Default is Json.
        /// </summary>
        public MessagePublishingFormat Format { get; set; }
    }
}
