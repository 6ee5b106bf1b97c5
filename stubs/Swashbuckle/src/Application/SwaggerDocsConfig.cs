// Stand-in for Swashbuckle 5.x's SwaggerDocsConfig: the settings the document generator works with.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Description;
using Swashbuckle.Swagger;

namespace Swashbuckle.Application
{
	public class SwaggerDocsConfig
	{
		internal string Version = "v1";
		internal string Title = "API";
		internal readonly Dictionary<string, ApiKeySchemeBuilder> ApiKeySchemes = new Dictionary<string, ApiKeySchemeBuilder>();
		internal Func<ApiDescription, string> GroupingKeySelector = apiDesc => apiDesc.ActionDescriptor.ControllerDescriptor.ControllerName;
		internal readonly List<string> XmlCommentsPaths = new List<string>();
		internal readonly Dictionary<Type, Func<Schema>> CustomSchemaMappings = new Dictionary<Type, Func<Schema>>();
		internal readonly List<Func<ISchemaFilter>> SchemaFilters = new List<Func<ISchemaFilter>>();
		internal readonly List<Func<IOperationFilter>> OperationFilters = new List<Func<IOperationFilter>>();
		internal readonly List<Func<IDocumentFilter>> DocumentFilters = new List<Func<IDocumentFilter>>();
		internal bool DescribeEnumsAsStrings;
		internal Func<IEnumerable<ApiDescription>, ApiDescription> ConflictingActionsResolver =
			apiDescriptions => throw new NotSupportedException(
				"Not supported by Swagger 2.0: multiple operations with path '" + apiDescriptions.First().RelativePath + "'.");
		internal bool Indented;

		/// <summary>
		/// This returns nothing here, unlike Swashbuckle, where it returns an InfoBuilder for
		/// adding a description, contact and licence.
		/// </summary>
		public void SingleApiVersion(string version, string title)
		{
			Version = version;
			Title = title;
		}

		public ApiKeySchemeBuilder ApiKey(string name)
		{
			var builder = new ApiKeySchemeBuilder();
			ApiKeySchemes[name] = builder;
			return builder;
		}

		public void GroupActionsBy(Func<ApiDescription, string> keySelector) => GroupingKeySelector = keySelector;

		public void IncludeXmlComments(string filePath) => XmlCommentsPaths.Add(filePath);

		public void MapType<T>(Func<Schema> factory) => CustomSchemaMappings[typeof(T)] = factory;

		public void SchemaFilter<TFilter>() where TFilter : ISchemaFilter, new() => SchemaFilters.Add(() => new TFilter());

		public void OperationFilter<TFilter>() where TFilter : IOperationFilter, new() => OperationFilters.Add(() => new TFilter());

		public void DocumentFilter<TFilter>() where TFilter : IDocumentFilter, new() => DocumentFilters.Add(() => new TFilter());

		/// <summary>
		/// camelCase is ignored here, so enum names always keep their declared case; in
		/// Swashbuckle, true writes them in camel case.
		/// </summary>
		public void DescribeAllEnumsAsStrings(bool camelCase = false) => DescribeEnumsAsStrings = true;

		public void ResolveConflictingActions(Func<IEnumerable<ApiDescription>, ApiDescription> conflictingActionsResolver) =>
			ConflictingActionsResolver = conflictingActionsResolver;

		public void PrettyPrint() => Indented = true;
	}

	public class ApiKeySchemeBuilder
	{
		internal readonly SecurityScheme Scheme = new SecurityScheme { type = "apiKey" };

		public ApiKeySchemeBuilder Description(string description)
		{
			Scheme.description = description;
			return this;
		}

		public ApiKeySchemeBuilder Name(string name)
		{
			Scheme.name = name;
			return this;
		}

		public ApiKeySchemeBuilder In(string @in)
		{
			Scheme.@in = @in;
			return this;
		}
	}

	public class SwaggerUiConfig
	{
		internal readonly List<Tuple<System.Reflection.Assembly, string>> InjectedScripts = new List<Tuple<System.Reflection.Assembly, string>>();

		public void InjectJavaScript(System.Reflection.Assembly resourceAssembly, string resourceName) =>
			InjectedScripts.Add(Tuple.Create(resourceAssembly, resourceName));
	}
}
