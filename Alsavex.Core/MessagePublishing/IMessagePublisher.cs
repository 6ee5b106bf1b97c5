/*
 * Publishes an event using the given list of publisher settings and returns a string result.
 */
using System.Collections.Generic;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;

namespace Alsavex.Core.MessagePublishing
{
    public interface IMessagePublisher
    {        
        string Publish(IEvent message, IList<IMessagePublisherSettings> messagePublishers);
    }
}
