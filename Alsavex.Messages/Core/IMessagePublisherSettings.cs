/*
 * Every publisher setting picks a message format, and the ones built on a connection string also
 * need a required Connection.
 */
using System.ComponentModel.DataAnnotations;

namespace Alsavex.Messages.Core
{
    public interface IMessagePublisherSettings
    {
        MessagePublishingFormat Format { get; set; }
    }

    public interface IMessagePublisherSettingsWithConnectionString : IMessagePublisherSettings
    {
        [Required]
        string Connection { get; set; }
    }
}
