/*
 * A Json.NET converter that lets a list of IMessagePublisherSettings round-trip even though its
 * elements have different concrete types. On write, each element is serialized on its own and
 * tagged with a "RealType" property holding its full type name. On read, each element is rebuilt
 * as the concrete type with that name, searched for in the assembly that declares
 * IMessagePublisherSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Alsavex.Messages.Core;

namespace Alsavex.Infrastructure.MessagePublishing
{
    internal class MessagePublishingProviderJsonConverter : JsonConverter
    {
        /// <summary>
        /// Serializes the message publisher settings.
        /// </summary>
        /// <param name="writer">The json writer.</param>
        /// <param name="item">The list of message publisher settings.</param>
        /// <param name="serializer">The json serializer.</param>
        public override void WriteJson(JsonWriter writer, object item, JsonSerializer serializer)
        {
            // CanConvert allows only this list type or types derived from it, so the cast matches
            // what the serializer hands in.
            var messagePublishers = (List<IMessagePublisherSettings>)item;
            var messagePublishersJson = new List<JObject>();

            foreach (var messagePublisher in messagePublishers)
            {
                // JObject.FromObject without a serializer argument uses default settings, not
                // those of the serializer passed in.
                var messagePublisherJson = JObject.FromObject(messagePublisher);
                // JObject.Add throws if the settings object already serializes a property named
                // "RealType".
                messagePublisherJson.Add("RealType", messagePublisher.GetType().FullName);
                messagePublishersJson.Add(messagePublisherJson);
            }

            var messagePublishersJsonArray = JArray.FromObject(messagePublishersJson);
            messagePublishersJsonArray.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var jArray = JArray.Load(reader);
            var messagePublishers = new List<IMessagePublisherSettings>();

            foreach (var messagePublisherJson in jArray)
            {
                // An element without "RealType" gives null, which matches no type, so that element
                // is skipped.
                var realTypeName = (string)messagePublisherJson["RealType"];
                // The assembly scan runs again for every element. A type from any other assembly
                // is never found, and its element is dropped without an error.
                foreach (var typeCandidate in typeof(IMessagePublisherSettings).Assembly.GetTypes().Where(p => typeof(IMessagePublisherSettings).IsAssignableFrom(p) && !p.IsInterface))
                {
                    if (typeCandidate.FullName == realTypeName)
                    {
                        // Each type whose full name matches adds one deserialized element.
                        messagePublishers.Add((IMessagePublisherSettings)messagePublisherJson.ToObject(typeCandidate));
                    }
                }
            }

            return messagePublishers;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(List<IMessagePublisherSettings>).IsAssignableFrom(objectType);
        }

        public override bool CanWrite => true;
    }
}
