/*
 * Event that names the audio languages whose encoding has begun.
 */
using System.Collections.Generic;

namespace Alsavex.Messages.Events
{
    public interface IAudioEncodingStarted : IEvent
    {
        List<string> Languages { get; set; }
    }
}
