using System;
using System.Linq;
using Swashbuckle.Swagger;

namespace Alsavex.WebApi.Swagger
{
  /// <summary>
  /// Sets a schema's example from the first IApiExample of this assembly that is made for the schema's type.
  /// </summary>
  public class ApiExamples : ISchemaFilter
  {
    private static readonly IApiExample[] Examples = typeof(ApiExamples).Assembly.GetTypes()
      .Where(type => typeof(IApiExample).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
      .Select(type => (IApiExample)Activator.CreateInstance(type))
      .ToArray();

    public void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type)
    {
      var example = Examples.FirstOrDefault(e => e.IsOfType(type));
      if (example != null)
      {
        schema.example = example.GetExample();
      }
    }
  }
}
