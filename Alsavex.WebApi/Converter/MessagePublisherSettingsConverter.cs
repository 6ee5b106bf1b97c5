/*
 * Picks the concrete settings subclass for a JSON object by reading its "Type" property, so the
 * JSON creation base can fill in the chosen instance. Unknown or missing types stop
 * deserialization with an exception.
 */
using System;
using Newtonsoft.Json.Linq;
using Alsavex.Core.Validation;
using Alsavex.WebApi.Models;

namespace Alsavex.WebApi.Converter
{
	public class MessagePublisherSettingsConverter : JsonCreationConverter<MessagePublisherSettings>
	{
		protected override MessagePublisherSettings Create (Type objectType, JObject jObject)
		{
			var typeString = jObject.Value<string> ("Type")?.ToLower ();
			MessagePublisherType messagePublisherType;

			// Parsing ignores case; a missing Type gives null, which fails to parse and lands here
			// with an empty name in the message.
			if (!Enum.TryParse (typeString, true, out messagePublisherType))
			{
				throw new ContractException ($"Unknown message publisher '{typeString}'.");
			}

			switch (messagePublisherType)
			{
				case MessagePublisherType.AzureServiceBusQueue:
				return new AzureServiceBusQueueMessagePublisherSettings ();

				case MessagePublisherType.AzureServiceBusTopics:
				return new AzureServiceBusTopicsMessagePublisherSettings ();

				case MessagePublisherType.AzureStorageQueue:
				return new AzureStorageQueueMessagePublisherSettings ();

				case MessagePublisherType.Ftps:
				return new FtpMessagePublisherSettings ();

				// Reached when the text parses to an enum value with no case above, e.g. a numeric
				// string such as "99", which Enum.TryParse accepts.
				default:
				throw new InvalidOperationException ($"Unknown message publisher '{typeString}'.");
			}
		}
	}
}
