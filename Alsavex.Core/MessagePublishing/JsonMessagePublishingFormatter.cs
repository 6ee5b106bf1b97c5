/*
 * Turns an event into a JSON string with Newtonsoft.Json, building new settings on each call that
 * apply a custom contract resolver and write enums by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Alsavex.Messages.Events;

namespace Alsavex.Core.MessagePublishing
{
    public class JsonMessagePublishingFormatter : IMessagePublishingFormatter
    {
        public string Format(IEvent message)
        {
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new ShouldSerializeContractResolver()
            };
            // Enums are written by name, not number. For example, VideoFormat.H264 becomes
            // "H264".
            settings.Converters.Add(new StringEnumConverter());

            // The event's runtime type decides what is written, so members beyond IEvent are
            // included.
            return JsonConvert.SerializeObject(message, settings);
        }
    }
}
