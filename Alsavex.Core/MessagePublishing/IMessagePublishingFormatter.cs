/*
 * Turns an event into the string body used for publishing.
 */
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;

namespace Alsavex.Core.MessagePublishing
{
    public interface IMessagePublishingFormatter
    {
        string Format(IEvent message);
    }
}
