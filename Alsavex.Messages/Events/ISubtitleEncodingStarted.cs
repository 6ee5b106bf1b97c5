/*
 * A job event carrying the subtitle languages as a mutable string list.
 */
using System.Collections.Generic;

namespace Alsavex.Messages.Events
{
    public interface ISubtitleEncodingStarted : IEvent
    {
        List<string> Languages { get; set; }
    }
}
