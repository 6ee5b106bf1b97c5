// Stand-in for Microsoft.ServiceBus.Messaging.BrokeredMessage: a body and its properties, stored as one JSON envelope.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Microsoft.ServiceBus.Messaging
{
    public class BrokeredMessage
    {
        public BrokeredMessage(object body)
        {
            Body = body;
        }

        public object Body { get; }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        internal string ToEnvelope() => JsonConvert.SerializeObject(new { Properties, Body });
    }
}
