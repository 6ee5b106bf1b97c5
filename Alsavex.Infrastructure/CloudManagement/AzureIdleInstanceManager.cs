using System;
using System.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using Microsoft.WindowsAzure.ServiceRuntime;
using Newtonsoft.Json;
using Alsavex.Core.CloudManagement;
using Alsavex.Core.Logging;
using Alsavex.Messages.Queue;

namespace Alsavex.Infrastructure.CloudManagement
{
    /// <summary>
    /// Asks a coordinator over two storage queues for permission to shut down once idle, and gives
    /// up on the request if no matching response arrives within five minutes.
    /// </summary>
    public class AzureIdleInstanceManager : IIdleInstanceManager
    {
        private const string RequestQueueName = "instance-remove-request";
        private const string ResponseQueueName = "instance-remove-response";

        private readonly string _connectionString;
        private readonly string _currentInstanceName;
        private readonly string _currentRoleName;
        private readonly TimeSpan _shutdownResponseWaitDuration = TimeSpan.FromMinutes(5);
        private readonly TimeSpan _idleDuration;
        private DateTime _checkedAt = DateTime.Now;
        private string _lastShutdownRequestId;
        private CloudQueue _requestQueue;
        private CloudQueue _responseQueue;
        private bool _shutdownRequested;
        private DateTime? _shutdownRequestedAt;
        private bool _shuttingDown;

        public AzureIdleInstanceManager(TimeSpan idleDuration, string connectionString, string serviceName)
        {
            _idleDuration = idleDuration;
            _connectionString = connectionString;

            // Outside the cloud role environment, the service name is used as the role, and the
            // machine name plus the service name identify the instance.
            if (RoleEnvironment.IsAvailable)
            {
                _currentRoleName = RoleEnvironment.CurrentRoleInstance.Role.Name;
                _currentInstanceName = RoleEnvironment.CurrentRoleInstance.Id;
            }
            else
            {
                _currentRoleName = serviceName;
                _currentInstanceName = $"{Environment.MachineName}_{serviceName}";
            }
        }

        /// <summary>
        /// Created on first use, and the queue is created in storage if it is missing.
        /// </summary>
        private CloudQueue RequestQueue
        {
            get
            {
                if (_requestQueue != null)
                    return _requestQueue;

                var queueClient = CloudStorageAccount.Parse(_connectionString).CreateCloudQueueClient();
                _requestQueue = queueClient.GetQueueReference(RequestQueueName);
                _requestQueue.CreateIfNotExists();

                return _requestQueue;
            }
        }

        private CloudQueue ResponseQueue
        {
            get
            {
                if (_responseQueue != null)
                    return _responseQueue;

                var queueClient = CloudStorageAccount.Parse(_connectionString).CreateCloudQueueClient();
                _responseQueue = queueClient.GetQueueReference(ResponseQueueName);
                _responseQueue.CreateIfNotExists();

                return _responseQueue;
            }
        }

        public void NotifyIfIdle()
        {
            // No second request while one is still pending, so its answer can still match
            // _lastShutdownRequestId.
            if (!_shutdownRequested && _checkedAt.Add(_idleDuration) < DateTime.Now)
                RequestForShutdown();
        }

        public IServiceLifecycleLogger Logger { get; set; }

        public bool CanContinue
        {
            get
            {
                // Shutdown wasn't requested - continue normally.
                if (!_shutdownRequested || !_shutdownRequestedAt.HasValue)
                    return true;

                // Shutdown was requested.
                if (ShutdownIsAllowed())
                {
                    // Shutdown is allowed - stop the service.
                    return false;
                }

                // Shutdown is not yet allowed, but hasn't timed out since it was requested.
                if (!(_shutdownRequestedAt.Value.Add(_shutdownResponseWaitDuration) < DateTime.Now))
                    return false;

                // More than _shutdownResponseWaitDuration time has passed since shutdown request and no response is received.
                ResetShutdownRequest();
                return true;
            }
        }

        public void ResetIdleTime(bool workPerformed = false)
        {
            Logger?.Info(!workPerformed
                ? "Resetting idle timer and restoring instance work."
                : "Idle timer resetted, since instance performed some work.");
            // Uses local time, like every other timestamp in this class.
            _checkedAt = DateTime.Now;
        }

        private void ResetShutdownRequest()
        {
            Logger?.Info($"Didn't received remove response for {_currentRoleName} -> {_currentInstanceName} " + $"with ID: {_lastShutdownRequestId}.");
            ResetIdleTime();
            _shutdownRequested = false;
            _shutdownRequestedAt = null;
            _shuttingDown = false;
            _lastShutdownRequestId = null;
        }

        private bool ShutdownIsAllowed()
        {
            if (_shuttingDown)
                return true;

            InstanceRemoveResponse response = null;

            // We should first peek the messages, not to duplicate the processing of other instances;
            // our response may wait behind responses for other instances or older requests.
            var peekedMessage = ResponseQueue.PeekMessages(32).FirstOrDefault(m => ResponseMessageMatched(m, out response));
            if (peekedMessage == null)
                return false;

            // If a peeked message is for current instance, we should get that message with serialized request and validate it.
            // If it's valid, the shutdown can proceed.
            var message = ResponseQueue.GetMessages(32, TimeSpan.FromSeconds(5)).FirstOrDefault(m => ResponseMessageMatched(m, out response));
            if (message == null)
                return false;

            Logger?.Info($"Received remove response (ID: {response.Id}) for {_currentRoleName} -> {_currentInstanceName}. " + $"Allowed to shutdown: {(response.CanShutdown ? "Yes" : "No")}");

            // Remove satisfied message.
            ResponseQueue.DeleteMessage(message);

            // The verdict is latched in _shuttingDown, so once shutdown is allowed later calls
            // return true without reading the queue again.
            return _shuttingDown = response.CanShutdown;
        }

        /// <summary>
        /// Throws if the body is not JSON for InstanceRemoveResponse; a null body or Id also throws
        /// instead of returning false.
        /// </summary>
        private bool ResponseMessageMatched(CloudQueueMessage message, out InstanceRemoveResponse response)
        {
            response = JsonConvert.DeserializeObject<InstanceRemoveResponse>(message.AsString);
            return response.Id.Equals(_lastShutdownRequestId);
        }

        private void RequestForShutdown()
        {
            var request = new InstanceRemoveRequest {Id = Guid.NewGuid().ToString(), RoleName = _currentRoleName, InstanceName = _currentInstanceName};
            // The request message uses the same five minutes as its time-to-live, so it expires
            // from the queue at roughly the moment this instance stops waiting for an answer.
            RequestQueue.AddMessage(new CloudQueueMessage(JsonConvert.SerializeObject(request)), _shutdownResponseWaitDuration);
            Logger?.Info($"Requested shutdown for {request.RoleName} -> {request.InstanceName} with ID: {request.Id}");

            // Only the latest request ID is kept; a response to an earlier, timed-out request will
            // not match and is left in the queue.
            _lastShutdownRequestId = request.Id;
            _shutdownRequested = true;
            _shutdownRequestedAt = DateTime.Now;
        }
    }
}
