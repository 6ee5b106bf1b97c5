using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Validation;

namespace Alsavex.Messages.Core
{
    /// <summary>
    /// Publishes notifications to Service Bus topics; the connection string is mandatory.
    /// </summary>
    public class AzureServiceBusTopicsMessagePublisherSettings :
        IMessagePublisherSettingsWithConnectionString
    {
        /// <summary>
        /// Azure Service bus topics connection string.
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
