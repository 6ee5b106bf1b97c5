// Stand-in for Swashbuckle 5.x's Swagger 2.0 object model; vendorExtensions are written inline in their parent object.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Swashbuckle.Swagger
{
	public class SwaggerDocument
	{
		public readonly string swagger = "2.0";
		public Info info;
		public string host;
		public string basePath;
		public IList<string> schemes;
		public IDictionary<string, PathItem> paths;
		public IDictionary<string, Schema> definitions;
		public IDictionary<string, SecurityScheme> securityDefinitions;
		[JsonExtensionData]
		public Dictionary<string, object> vendorExtensions = new Dictionary<string, object>();
	}

	public class Info
	{
		public string version;
		public string title;
	}

	public class SecurityScheme
	{
		public string type;
		public string description;
		public string name;
		public string @in;
	}

	/// <summary>
	/// Only get and post exist here, unlike Swashbuckle's PathItem, which also has put, delete,
	/// options, head and patch.
	/// </summary>
	public class PathItem
	{
		public Operation get;
		public Operation post;
	}

	public class Operation
	{
		public IList<string> tags;
		public string summary;
		public string description;
		public string operationId;
		public IList<string> consumes;
		public IList<string> produces;
		public IList<Parameter> parameters;
		public IDictionary<string, Response> responses;
		public bool? deprecated;
		[JsonExtensionData]
		public Dictionary<string, object> vendorExtensions = new Dictionary<string, object>();
	}

	public class Parameter
	{
		public string name;
		public string @in;
		public string description;
		public bool? required;
		public Schema schema;
		public string type;
		public string format;
		public IList<object> @enum;
	}

	public class Response
	{
		public string description;
		public Schema schema;
	}

	public class Schema
	{
		[JsonProperty("$ref")]
		public string @ref;
		public string type;
		public string format;
		public string description;
		public double? minimum;
		public double? maximum;
		public int? minLength;
		public int? maxLength;
		public int? maxItems;
		public IList<object> @enum;
		public Schema items;
		public IList<string> required;
		public IDictionary<string, Schema> properties;
		public Schema additionalProperties;
		public IList<Schema> allOf;
		public string discriminator;
		public object example;
		[JsonExtensionData]
		public Dictionary<string, object> vendorExtensions = new Dictionary<string, object>();
	}
}
