/*
 * Event carrying the Guid key id used to protect the content.
 */
using System;

namespace Alsavex.Messages.Events
{
    public interface IContentProtected : IEvent
    {
        Guid KeyId { get; set; }
    }
}
