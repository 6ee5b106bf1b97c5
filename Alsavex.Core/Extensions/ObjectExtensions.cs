using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Alsavex.Core.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The object with all its members as JSON, for logs; null gives "null".
        /// </summary>
        public static string ToFullString(this object value)
        {
            return JsonConvert.SerializeObject(value, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Converters = { new StringEnumConverter() }
            });
        }
    }
}
