/*
 * Listens to NServiceBus error notifications between Start and Stop. Start takes the notifications
 * source, the bus and a string encryption service.
 */
using System;
using NServiceBus;
using Alsavex.Core.Encryption;

namespace Alsavex.Core.NServiceBus
{
    public interface ISubscribeToErrorsNotifications<T> : IDisposable
    {
        void Start(BusNotifications busNotifications, IBus bus, RijndaelStringEncryptionService encryptionService);
        void Stop();
    }
}
