/*
 * Removes every property marked with InternalMessagePropertyAttribute from the generated schema,
 * both from its properties and from its required list.
 */
using System.Linq;
using Swashbuckle.Swagger;
using System;
using System.Collections.Generic;
using System.Reflection;
using Alsavex.Messages;

namespace Alsavex.WebApi.Swagger
{
  public class OmitInternalMessageProperties : ISchemaFilter
  {
    public void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type)
    {
      var propertyInfos = GetPropertyInfoWithInternalMessagePropertyAttribute(type);
      foreach (var property in propertyInfos)
      {
        schema.properties.Remove(property.Name);

        // The null-conditional check covers schemas that have no required list.
        if (schema.required?.Contains(property.Name) ?? false)
        {
          schema.required.Remove(property.Name);
          // An emptied required list is set to null, matching a schema that never had required
          // properties.
          if (!schema.required.Any())
          {
            schema.required = null;
          }
        }
      }
    }

    private static IEnumerable<PropertyInfo> GetPropertyInfoWithInternalMessagePropertyAttribute(Type type)
    {
      return type.GetProperties().Where(p => null != p.GetCustomAttributes(typeof(InternalMessagePropertyAttribute), true).FirstOrDefault());
    }
  }
}
