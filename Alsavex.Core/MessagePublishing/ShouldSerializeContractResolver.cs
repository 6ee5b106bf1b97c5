/*
 * A Newtonsoft.Json contract resolver that leaves out of serialization any property marked
 * InternalMessagePropertyAttribute. The mark may be on the member itself or on a same-named
 * property of an interface that its declaring type implements. Each property is built by the base
 * resolver, checked for the attribute directly, then checked against each interface in turn.
 */
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Alsavex.Messages;

namespace Alsavex.Core.MessagePublishing
{
    public class ShouldSerializeContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);

            // ignore if attribute but also if interfaces contain the attribute
            var internalAttributes = prop.AttributeProvider.GetAttributes(typeof(InternalMessagePropertyAttribute), true);
            if (internalAttributes.Count > 0)
            {
                prop.Ignored = true;
                return prop;
            }

            // additional handling as attributes on interfaces are not found by Newtonsoft.Json
            if (member.DeclaringType == null)
            {
                // Without a declaring type there are no interfaces to inspect.
                return prop;
            }

            foreach (var @interface in member.DeclaringType.GetInterfaces())
            {
                // Matching is by name only, so any interface property with this name counts.
                var interfaceProp = @interface.GetProperty(member.Name);

                if (interfaceProp == null)
                {
                    continue;
                }

                var interfacePropIgnoreAttribute = interfaceProp.GetCustomAttributes(typeof(InternalMessagePropertyAttribute));
                if (interfacePropIgnoreAttribute.Any())
                {
                    prop.Ignored = true;
                    // One marked interface is enough, so the scan stops.
                    break;
                }
            }

            return prop;
        }
    }
}
