/*
 * Marks schemas as Swashbuckle generates them. Types in the message namespace get an
 * x-message-type name. Vendor-extension flags tag basic-job interfaces and publisher-settings
 * subtypes so that DefinitionsPostProcessing can rewrite them later.
 */
using System.Linq;
using Swashbuckle.Swagger;
using System;
using Schema = Swashbuckle.Swagger.Schema;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;
using Alsavex.WebApi.Models;

namespace Alsavex.WebApi.Swagger
{
  public class CustomSchemaFilter : ISchemaFilter
  {
    public void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type)
    {
      if (type.Namespace == typeof(IJobSuccess).Namespace)
      {
        schema.vendorExtensions.Add("x-message-type", type.Name.TrimStart('I'));
      }

      if (type.IsInterface && type.GetInterfaces().Contains(typeof(IHaveBasicJobProperties)))
      {
        schema.vendorExtensions.Add(nameof(IHaveBasicJobProperties), true);
      }
      else if (type == typeof(Processing))
      {
        schema.properties[nameof(Processing.VideoRepresentations)].maxItems = 10;
      }
      else if (typeof(MessagePublisherSettings) == type)
      {
        schema.discriminator = nameof(MessagePublisherSettings.Type);
      }
      else if (typeof(MessagePublisherSettings).IsAssignableFrom(type))
      {
        schema.vendorExtensions.Add(nameof(MessagePublisherSettings), true);
      }
    }
  }
}
