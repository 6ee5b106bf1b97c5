/*
 * Asynchronous job queue: add a message, take the next one, then either delete it, extend its
 * lease for a timespan, or return it. Each call takes a processing token.
 */
using System;
using System.Threading.Tasks;
using Alsavex.Messages.Core;
using Alsavex.Core.Processing;

namespace Alsavex.Core.Queue
{
    public interface IMessageQueuer<T> where T : IHaveBasicJobProperties
    {
        TimeSpan DefaultVisibilityTimeout { get; }

        Task<ICloudMessage<T>> AddMessage(T message, ProcessingToken token);

        Task<ICloudMessage<T>> GetNextMessage(ProcessingToken token);

        Task DeleteMessage(ICloudMessage<T> cloudMessage, ProcessingToken token);

        Task KeepLease(ICloudMessage<T> cloudMessage, TimeSpan timespan, ProcessingToken token);

        Task ReturnMessage(ICloudMessage<T> cloudMessage, ProcessingToken token);
    }
}
