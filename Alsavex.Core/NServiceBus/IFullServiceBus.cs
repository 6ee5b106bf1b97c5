/*
 * Bus that can send messages as well as publish them, and is disposable.
 */
using System;

namespace Alsavex.Core.NServiceBus
{
    public interface IFullServiceBus : IPublishOnlyServiceBus, IDisposable
    {
        void Send(object message);
    }
}
