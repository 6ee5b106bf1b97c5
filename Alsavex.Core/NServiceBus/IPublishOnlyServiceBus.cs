/*
 * Publish-only bus: the caller fills in a message of type T inside the messageConstructor
 * delegate.
 */
using System;

namespace Alsavex.Core.NServiceBus
{
    public interface IPublishOnlyServiceBus : IDisposable
    {
        void Publish<T>(Action<T> messageConstructor);
        
    }
}
