/*
 * A base class for the Azure publishers. Publish checks its arguments, casts the settings to the
 * subclass's own settings type, and derives a lowercase location name from the message's CLR type.
 * It then calls the subclass's SendMessage with that name, the body and the type name. Subclasses
 * supply only the transport send and the postfix that is added to the name.
 */
using Alsavex.Core.MessagePublishing;
using Alsavex.Core.Validation;
using Alsavex.Messages.Core;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Alsavex.Infrastructure.MessagePublishing
{
    /// <summary>
    /// T ties each subclass to one settings type; Publish rejects any settings of another type.
    /// </summary>
    internal abstract class BaseAzureMessagePublisher<T> : IMessagePublishingProvider where T : IMessagePublisherSettingsWithConnectionString
    {
        protected abstract void SendMessage(string locationName, string messageBody, string messageType, T settings);
        protected abstract string LocationPostfix { get; }

        public void Publish(string messageBody, Type messageType, string messageTypeName, IMessagePublisherSettings publisherSettings)
        {
            Validator.Argument.ValidateIsNotNull(messageBody, nameof(messageBody));
            Validator.Argument.ValidateIsNotNull(publisherSettings, nameof(publisherSettings));
            // Checked before the cast below, so wrong settings fail through the validator with
            // this message instead of an InvalidCastException.
            Validator.Argument.ValidateIsTrue(publisherSettings is T, nameof(publisherSettings), "The message publisher setting is incorrect.");
            var settings = (T)publisherSettings;

            Validator.Argument.ValidateIsNotNull(settings.Connection, nameof(settings.Connection));

            // The location comes from the runtime Type, while messageTypeName is only passed
            // through to SendMessage.
            var locationName = GetLocationName(messageType);
            SendMessage(locationName, messageBody, messageTypeName, settings);
        }

        /// <summary>
        /// Picks the interface of the event that inherits the most of its other interfaces, then
        /// drops its leading 'I' and adds the postfix. For example, IJobCreated plus "Topic"
        /// gives "jobcreatedtopic".
        /// </summary>
        private string GetLocationName(Type eventType)
        {
            // For each interface, this counts how many of the type's interfaces it is assignable
            // to, which is itself plus all of its base interfaces. For example, with IB : IA and
            // IC : IB, IC scores 3, IB 2 and IA 1, so IC is picked. If scores are equal, the
            // interface that comes first in GetInterfaces' result wins, because OrderByDescending
            // keeps the original order for ties.
            var typeWithMostImplementedInterfaces = eventType.GetInterfaces()
                .Select(type =>
                    new
                    {
                        type,
                        assignableCount = eventType.GetInterfaces().Count(typeItem => typeItem.IsAssignableFrom(type))
                    })
                .OrderByDescending(b => b.assignableCount)
                .Select(b => b.type)
                .First();

            if (typeWithMostImplementedInterfaces == null)
                return ("Generic" + LocationPostfix).ToLower();

            return (Regex.Replace(typeWithMostImplementedInterfaces.Name, "^I", string.Empty) + LocationPostfix).ToLower();
        }
    }
}
