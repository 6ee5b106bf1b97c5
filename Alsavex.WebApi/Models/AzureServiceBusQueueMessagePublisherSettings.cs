/*
 * Settings for a Service Bus queue publisher, mapped to the matching core settings type.
 */
using System.ComponentModel.DataAnnotations;

namespace Alsavex.WebApi.Models
{
    public class AzureServiceBusQueueMessagePublisherSettings : MessagePublisherSettings
    {
        [Required]
        public string Connection { get; set; }

        protected internal override Messages.Core.IMessagePublisherSettings GetCoreMessagePublisherSettings()
        {
            // The required Connection passes through the base class converter together with
            // CredentialsProtection before it is stored.
            return new Messages.Core.AzureServiceBusQueueMessagePublisherSettings
            {
                Connection = GetCredentials(Connection)
            };
        }
    }
}
