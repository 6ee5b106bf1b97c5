/*
 * Ties a subscriber for IFinalJobsError error notifications to the bus lifetime. NServiceBus calls
 * Start once the bus has started and Stop when it stops, and the constructor only stores the
 * injected dependencies for those two calls.
 */
using Alsavex.Core.Encryption;
using Alsavex.Core.NServiceBus;
using Alsavex.Messages.Events;
using NServiceBus;

namespace Alsavex.JobsWorkerRole
{
    class ErrorHandler : IWantToRunWhenBusStartsAndStops
    {
        readonly BusNotifications _busNotifications;
        readonly IBus _bus;
        readonly RijndaelStringEncryptionService _encryptionService;
        readonly ISubscribeToErrorsNotifications<IFinalJobsError> _errorNotifications;

        public ErrorHandler(BusNotifications busNotifications, IBus bus, 
            RijndaelStringEncryptionService encryptionService, 
            ISubscribeToErrorsNotifications<IFinalJobsError> errorNotifications)
        {
            _busNotifications = busNotifications;
            _bus = bus;
            _encryptionService = encryptionService;
            _errorNotifications = errorNotifications;
        }

        public void Start()
        {
            // The notifications, the bus and the encryption service reach the subscriber only
            // here, once the bus is running.
            _errorNotifications.Start(_busNotifications, _bus, _encryptionService);
        }

        public void Stop()
        {
            _errorNotifications.Stop();
        }
    }
}
