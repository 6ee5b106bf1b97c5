/*
 * Publishes one event through every configured publisher. For each settings entry it picks a
 * provider and a formatter, serializes the event in that entry's format, and calls the provider
 * with any ambient transaction suppressed. It returns the serialized text from the last entry, or
 * an empty string if the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Transactions;
using Alsavex.Core.MessagePublishing;
using Alsavex.Core.Validation;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;

namespace Alsavex.Infrastructure.MessagePublishing
{
    public class MessagePublisher : IMessagePublisher
    {
        public string Publish(IEvent message, IList<IMessagePublisherSettings> messagePublishers)
        {
            Validator.Argument.ValidateIsNotNull(message, nameof(message));
            var serializedMessage = string.Empty;

            foreach (var messagePublisher in messagePublishers)
            {
                // A new provider and a new formatter are created for each settings entry.
                var provider = MessagePublisherFactory.GetProvider(messagePublisher);
                var messageType = message.GetType();
                var messageTypeName = GetTypeName(message.GetType());
                var formatter = GetFormatter(messagePublisher);

                // The event is formatted again for each entry, because entries can ask for
                // different formats.
                serializedMessage = formatter.Format(message);

                // NOTE: We need to suppress the transaction scope in which the message
                // publishing provider is called to prevent weird distributed transactions being created like DTC
                using (new TransactionScope(TransactionScopeOption.Suppress))
                {
                    // An exception from a provider ends the loop, so the remaining publishers are
                    // not called.
                    provider.Publish(serializedMessage, messageType, messageTypeName, messagePublisher);
                }
            }

            // When entries use different formats, only the last entry's text is returned.
            return serializedMessage;
        }

        private static IMessagePublishingFormatter GetFormatter(IMessagePublisherSettings settings)
        {
            switch (settings.Format)
            {
                case MessagePublishingFormat.Json:
                    return new JsonMessagePublishingFormatter();
                case MessagePublishingFormat.Text:
                    return new TextMessagePublishingFormatter();
                default:
                    // Any format other than Json or Text ends in this exception.
                    throw new UnreachableCodeException();
            }
        }

        /// <summary>
        /// Removes "__impl" and then the leading 'I'. For example, "IJobCreated__impl"
        /// gives "JobCreated".
        /// </summary>
        private static string GetTypeName(Type type)
        {
            return Regex.Replace(type.Name.Replace("__impl", string.Empty), "^I", string.Empty);
        }
    }
}
