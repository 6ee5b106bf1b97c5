// Stand-in for Swashbuckle 5.x's SwaggerGenerator: a Swagger 2.0 document from Web API's ApiExplorer, shaped by the
// configured operation, schema and document filters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http.Description;
using Newtonsoft.Json;
using Swashbuckle.Application;
using Swashbuckle.Swagger.Annotations;

namespace Swashbuckle.Swagger
{
	internal class SwaggerGenerator
	{
		private readonly SwaggerDocsConfig _config;
		private readonly IApiExplorer _apiExplorer;
		private readonly JsonSerializerSettings _jsonSerializerSettings;
		private readonly XmlComments _xmlComments;

		public SwaggerGenerator(SwaggerDocsConfig config, IApiExplorer apiExplorer, JsonSerializerSettings jsonSerializerSettings)
		{
			_config = config;
			_apiExplorer = apiExplorer;
			_jsonSerializerSettings = jsonSerializerSettings;
			_xmlComments = new XmlComments(config.XmlCommentsPaths);
		}

		public SwaggerDocument GetSwagger(HttpRequestMessage request)
		{
			var schemaFilters = new List<ISchemaFilter> { _xmlComments };
			schemaFilters.AddRange(_config.SchemaFilters.Select(f => f()));
			var operationFilters = new List<IOperationFilter> { _xmlComments, new ApplySwaggerResponseAttributes() };
			operationFilters.AddRange(_config.OperationFilters.Select(f => f()));

			var schemaRegistry = new SchemaRegistry(_jsonSerializerSettings, _config.CustomSchemaMappings, schemaFilters,
				_config.DescribeEnumsAsStrings);

			var paths = new Dictionary<string, PathItem>();
			foreach (var group in _apiExplorer.ApiDescriptions
				.OrderBy(_config.GroupingKeySelector, StringComparer.Ordinal)
				.GroupBy(apiDesc => apiDesc.RelativePath.Split('?')[0]))
			{
				var pathItem = new PathItem();
				foreach (var byMethod in group.GroupBy(apiDesc => apiDesc.HttpMethod.Method.ToLowerInvariant()))
				{
					var apiDesc = byMethod.Count() > 1 ? _config.ConflictingActionsResolver(byMethod) : byMethod.Single();
					var operation = CreateOperation(apiDesc, schemaRegistry);
					foreach (var filter in operationFilters)
						filter.Apply(operation, schemaRegistry, apiDesc);
					// For put, delete, patch and any other verb, GetField gives null, so that
					// operation is built and filtered but left out of the document.
					typeof(PathItem).GetField(byMethod.Key)?.SetValue(pathItem, operation);
				}
				paths["/" + group.Key] = pathItem;
			}

			var forwardedHost = request.Headers.TryGetValues("X-Forwarded-Host", out var hosts) ? hosts.First() : null;
			var forwardedScheme = request.Headers.TryGetValues("X-Forwarded-Proto", out var schemes) ? schemes.First() : null;
			var swaggerDoc = new SwaggerDocument
			{
				info = new Info { version = _config.Version, title = _config.Title },
				host = forwardedHost ?? request.RequestUri.Authority,
				basePath = request.GetRequestContext()?.VirtualPathRoot ?? "/",
				schemes = new List<string> { forwardedScheme ?? request.RequestUri.Scheme },
				paths = paths,
				definitions = schemaRegistry.Definitions,
				securityDefinitions = _config.ApiKeySchemes.Any() ? _config.ApiKeySchemes.ToDictionary(s => s.Key, s => s.Value.Scheme) : null
			};

			foreach (var filter in _config.DocumentFilters.Select(f => f()))
				filter.Apply(swaggerDoc, schemaRegistry, _apiExplorer);
			return swaggerDoc;
		}

		private Operation CreateOperation(ApiDescription apiDesc, SchemaRegistry schemaRegistry)
		{
			var parameters = apiDesc.ParameterDescriptions
				.Where(p => p.ParameterDescriptor != null)
				.Select(p => CreateParameter(p, apiDesc.RelativePath, schemaRegistry))
				.ToList();

			var responseType = apiDesc.ResponseDescription.ResponseType ?? apiDesc.ResponseDescription.DeclaredType;
			var responses = new Dictionary<string, Response>();
			if (responseType == null || responseType == typeof(void))
				responses["204"] = new Response { description = "No Content" };
			else if (typeof(HttpResponseMessage).IsAssignableFrom(responseType) || typeof(System.Web.Http.IHttpActionResult).IsAssignableFrom(responseType))
				responses["200"] = new Response { description = "OK", schema = new Schema { type = "object" } };
			else
				responses["200"] = new Response { description = "OK", schema = schemaRegistry.GetOrRegister(responseType) };

			return new Operation
			{
				tags = new List<string> { _config.GroupingKeySelector(apiDesc) },
				operationId = $"{apiDesc.ActionDescriptor.ControllerDescriptor.ControllerName}_{apiDesc.ActionDescriptor.ActionName}",
				consumes = apiDesc.SupportedRequestBodyFormatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct().ToList(),
				produces = apiDesc.SupportedResponseFormatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct().ToList(),
				parameters = parameters.Any() ? parameters : null,
				responses = responses,
				deprecated = apiDesc.ActionDescriptor.GetCustomAttributes<ObsoleteAttribute>().Any() ? true : (bool?)null
			};
		}

		private static Parameter CreateParameter(ApiParameterDescription paramDesc, string relativePath, SchemaRegistry schemaRegistry)
		{
			var descriptor = paramDesc.ParameterDescriptor;
			if (paramDesc.Source == ApiParameterSource.FromBody)
			{
				return new Parameter
				{
					name = paramDesc.Name,
					@in = "body",
					required = !descriptor.IsOptional,
					schema = schemaRegistry.GetOrRegister(descriptor.ParameterType)
				};
			}

			var inPath = relativePath.Contains("{" + paramDesc.Name + "}") || relativePath.Contains("{" + paramDesc.Name + ":");
			var schema = schemaRegistry.GetOrRegister(descriptor.ParameterType);
			return new Parameter
			{
				name = paramDesc.Name,
				@in = inPath ? "path" : "query",
				required = inPath || !descriptor.IsOptional,
				type = schema.type,
				format = schema.format,
				@enum = schema.@enum
			};
		}

		/// <summary>
		/// Each SwaggerResponse attribute of the controller or action sets the response of its status code.
		/// </summary>
		private class ApplySwaggerResponseAttributes : IOperationFilter
		{
			public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
			{
				var attributes = apiDescription.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<SwaggerResponseAttribute>()
					.Concat(apiDescription.ActionDescriptor.GetCustomAttributes<SwaggerResponseAttribute>());
				foreach (var attribute in attributes)
				{
					operation.responses[attribute.StatusCode.ToString()] = new Response
					{
						description = attribute.Description ?? ((HttpStatusCode)attribute.StatusCode).ToString(),
						schema = attribute.Type == null ? null : schemaRegistry.GetOrRegister(attribute.Type)
					};
				}
			}
		}
	}
}
