/*
 * Queue message wrapper exposing the job payload and the queue's message ID; it is covariant in T.
 */
using System;
using Alsavex.Messages.Core;

namespace Alsavex.Core.Queue
{
    public interface ICloudMessage<out T> where T : IHaveBasicJobProperties
    {
        T Object { get; }
        String MessageId { get; }
    }


}
