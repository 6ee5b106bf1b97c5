/*
 * Wraps one Azure storage queue per job type, storing each job as JSON that is encrypted when an
 * encryption service is given. A consumer calls GetNextMessage, which hides the message for
 * DefaultVisibilityTimeout. It renews that lease with KeepLease, and finishes with DeleteMessage
 * or ReturnMessage. KeepLease shifts pop receipts into the wrapper's two history slots before each
 * update. When a delete with the current receipt gets a 404, DeleteMessage retries with those
 * older receipts.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using Alsavex.Core.Encryption;
using Alsavex.Core.Processing;
using Alsavex.Core.Queue;
using Alsavex.Core.Validation;
using Alsavex.Infrastructure.Events;
using Alsavex.Messages.Core;

namespace Alsavex.Infrastructure.Queue
{
    public class AzureMessageQueuer<T> : IMessageQueuer<T> where T : IHaveBasicJobProperties
    {
        private readonly RijndaelStringEncryptionService _encryption;
        private readonly CloudQueue _queue;

        /// <summary>
        /// The constructor calls the storage service through CreateIfNotExists, so building a
        /// queuer fails if the account can't be reached.
        /// </summary>
        public AzureMessageQueuer(string connection, RijndaelStringEncryptionService encryption = null)
        {
            _encryption = encryption;
            // This five-minute lease is what GetNextMessage takes unless the timespan overload
            // replaces it.
            DefaultVisibilityTimeout = TimeSpan.FromMinutes(5);

            var storageAccount = CloudStorageAccount.Parse(connection);
            var queueClient = storageAccount.CreateCloudQueueClient();

            _queue = queueClient.GetQueueReference(GetQueueName());

            // if the query takes more than the default x seconds, continue trying for some more time before timing out.
            _queue.ServiceClient.DefaultRequestOptions.MaximumExecutionTime = TimeSpan.FromMinutes(2);
            _queue.ServiceClient.DefaultRequestOptions.ServerTimeout = TimeSpan.FromMinutes(2);

            _queue.CreateIfNotExists();
        }

        /// <summary>
        /// This overload never passes an encryption service, so its messages are plain JSON.
        /// </summary>
        public AzureMessageQueuer(string connection, TimeSpan visibilityTimeout)
            : this(connection)
        {
            DefaultVisibilityTimeout = visibilityTimeout;
        }

        public TimeSpan DefaultVisibilityTimeout { get; }

        public async Task<ICloudMessage<T>> AddMessage(T message, ProcessingToken token)
        {
            var cloudMessage = new AzureCloudMessage<T>
            {
                Object = message,
                Message = new CloudQueueMessage(this.SerializeMessage(message))
            };

            await _queue.AddMessageAsync(cloudMessage.Message, token.CancellationToken);

            return cloudMessage;
        }

        public async Task<ICloudMessage<T>> GetNextMessage(ProcessingToken token)
        {
            // The message stays hidden from other readers for DefaultVisibilityTimeout; an empty
            // queue gives null, which is returned as is.
            var message = await _queue.GetMessageAsync(DefaultVisibilityTimeout, null, null, token.CancellationToken);

            if (message != null)
            {
                return new AzureCloudMessage<T>
                {
                    Object = DeserializeMessage(message.AsString),
                    Message = message
                };
            }
            return null;
        }

        public async Task DeleteMessage(ICloudMessage<T> cloudMessage, ProcessingToken token)
        {
            // The as cast yields null for any other ICloudMessage implementation, so the second
            // check catches wrappers not made by this class.
            var azureMessage = GetAndValidateMessage(cloudMessage);

            try
            {
                await _queue.DeleteMessageAsync(azureMessage.Message, token.CancellationToken);
            }
            catch (StorageException ex)
            {
                // Only a 404 gets the receipt fallback; any other status is rethrown.
                if (ex.RequestInformation.HttpStatusCode != 404)
                {
                    throw; // can't handle
                }

                // try to delete message without the updated popreceipt. It seems that the second update to the lease can fail. Try to delete with the pop receipt before that.
                bool deleted = await TryDeleteByIdAndPopReceiptWithSomeWaiting(azureMessage.Message.Id, azureMessage.PastPopReceipt);
                if (deleted) return;

                deleted = await TryDeleteByIdAndPopReceiptWithSomeWaiting(azureMessage.Message.Id, azureMessage.SecondPastPopReceipt);
                if (deleted) return;

                // final try with the current pop receipt and hope for the best
                await TryDeleteByIdAndPopReceiptWithSomeWaiting(azureMessage.Message.Id, azureMessage.Message.PopReceipt);
            }
        }

        public async Task KeepLease(ICloudMessage<T> cloudMessage, TimeSpan timespan, ProcessingToken token)
        {
            var azureMessage = GetAndValidateMessage(cloudMessage);
            try
            {
                // Example: a receive gives receipt R0; the first renewal sets Past=R0 and
                // Second=null, and the update gives the message R1. The next renewal sets
                // Second=R0 and Past=R1. The shift happens before the call, so it stays even if
                // the update fails.
                azureMessage.SecondPastPopReceipt = azureMessage.PastPopReceipt;
                azureMessage.PastPopReceipt = azureMessage.Message.PopReceipt;

                await _queue.UpdateMessageAsync(azureMessage.Message, timespan, MessageUpdateFields.Visibility, token.CancellationToken);
            }
            catch (StorageException exception)
            {
                // Storage failures are only reported as warnings, so the caller isn't told the
                // lease may lapse; other exceptions propagate.
                WarningsDispatcher.Instance.Send("KeepLease", exception.Message);
            }
        }

        public async Task ReturnMessage(ICloudMessage<T> cloudMessage, ProcessingToken token)
        {
            var azureMessage = GetAndValidateMessage(cloudMessage);

            // make message visible to others again
            await _queue.UpdateMessageAsync(azureMessage.Message, TimeSpan.FromMilliseconds(1), MessageUpdateFields.Visibility, token.CancellationToken);
        }

        private AzureCloudMessage<T> GetAndValidateMessage(ICloudMessage<T> cloudMessage)
        {
            Validator.Argument.ValidateIsNotNull(cloudMessage, "cloudMessage");

            var azureMessage = cloudMessage as AzureCloudMessage<T>;
            Validator.Argument.ValidateIsNotNull(azureMessage, "azureMessage");
            return azureMessage;
        }

        private string SerializeMessage(T message)
        {
            var messageContent = JsonConvert.SerializeObject(message);
            return _encryption == null ? messageContent : _encryption.Encrypt(messageContent);
        }

        private T DeserializeMessage(string messageContent)
        {
            var content = messageContent;
            if (_encryption != null)
            {
                try
                {
                    // If decryption fails, the raw text is parsed as JSON, so messages queued
                    // without encryption are still read; text that is neither throws from
                    // JsonConvert.
                    content = _encryption.Decrypt(messageContent);
                }
                catch (Exception)
                {
                    // if the message can't be decrypted we'll use it in its initial state then.
                }
            }

            return JsonConvert.DeserializeObject<T>(content);
        }

        private async Task<bool> TryDeleteByIdAndPopReceiptWithSomeWaiting(string messageId, string popReceipt)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(30));
                // Any exception, including another 404, counts as a failed attempt.
                await _queue.DeleteMessageAsync(messageId, popReceipt);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string GetQueueName()
        {
            // The queue is named after T, for example a type EncodeJob uses queue "encodejob".
            return typeof(T).Name.ToLowerInvariant();
        }
    }
}
