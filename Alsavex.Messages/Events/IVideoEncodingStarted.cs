/*
 * Event contract announcing that video encoding started, listing the bitrates and a count of
 * separate jobs.
 */
using System.Collections.Generic;
using Alsavex.Messages.Core;

namespace Alsavex.Messages.Events
{
    public interface IVideoEncodingStarted : IEvent, IMessage, IHaveBasicJobProperties
    {
        List<int> VideoEncodingBitrates { get; set; }
        int SeparateJobs { get; set; }
    }
}
