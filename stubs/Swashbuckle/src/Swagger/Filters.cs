// Stand-in for Swashbuckle 5.x's filter interfaces, through which a project shapes the generated document.
using System;
using System.Web.Http.Description;

namespace Swashbuckle.Swagger
{
	public interface ISchemaFilter
	{
		void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type);
	}

	public interface IOperationFilter
	{
		void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription);
	}

	public interface IDocumentFilter
	{
		void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer);
	}
}
