/*
 * Configures Swashbuckle's generated API description and its UI. It sets one API version and a
 * header API key named Tenant-Auth. It groups operations and reads XML doc files stored next to
 * the running assembly. It also chains the schema, operation and document filters.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.Http.Description;
using Swashbuckle.Application;
using Swashbuckle.Swagger;

namespace Alsavex.WebApi.Swagger
{
	public static class SwaggerConfigurationHelper
	{
		public static void ConfigureSwagger(SwaggerDocsConfig c)
		{
			c.SingleApiVersion("v1", "Calsato ALSAVEX");

			c.ApiKey("apiKey")
				.Description("API Key Authentication")
				.Name("Tenant-Auth")
				.In("header");

			// ApiExplorer IDs are the HTTP method plus relative path, so "POSTjob" (POST to "job")
			// is listed under Encoding and every other action under its controller's name.
			c.GroupActionsBy(
				apiDesc =>
				{
					switch (apiDesc.ID)
					{
						case "POSTjob":
							return "Encoding";
						default:
							return apiDesc.ActionDescriptor.ControllerDescriptor.ControllerName;
					}
				});

			var executingAssemblyPath =
				new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path;
			executingAssemblyPath =
				Uri.UnescapeDataString(executingAssemblyPath);
			executingAssemblyPath = System.IO.Path.GetDirectoryName(executingAssemblyPath);

			c.IncludeXmlComments($@"{executingAssemblyPath}\Alsavex.WebApi.xml");
			c.IncludeXmlComments($@"{executingAssemblyPath}\Alsavex.Messages.xml");

			// Guids, nullable or not, appear in the schema as strings in uuid format.
			c.MapType < Guid > (() => new Schema {type = "string", format = "uuid"});
			c.MapType < Guid? > (() => new Schema { type = "string", format = "uuid" });

			c.SchemaFilter<CustomSchemaFilter>();
			c.SchemaFilter<OmitInternalMessageProperties>();
			c.SchemaFilter<ApiExamples>();
			c.DescribeAllEnumsAsStrings(false);
			c.OperationFilter<CustomOperationsFilter>();
			c.DocumentFilter<DefinitionsPostProcessing>();
			// When several actions share a method and path, only the last one is documented.
			c.ResolveConflictingActions(apiDescriptions => apiDescriptions.Last());
			c.PrettyPrint();
		}

		public static void ConfigureSwaggerUi(SwaggerUiConfig c, Assembly thisAssembly)
		{
			c.InjectJavaScript(thisAssembly, "Alsavex.WebApi.Swagger.apikey.js");
		}
	}
}
