// Stand-in for Swashbuckle 5.x's SwaggerResponseAttribute: documents a response of an action by status code.
using System;
using System.Net;

namespace Swashbuckle.Swagger.Annotations
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
	public class SwaggerResponseAttribute : Attribute
	{
		public SwaggerResponseAttribute(HttpStatusCode statusCode)
		{
			StatusCode = (int)statusCode;
		}

		public SwaggerResponseAttribute(HttpStatusCode statusCode, string description = null, Type type = null)
			: this(statusCode)
		{
			Description = description;
			Type = type;
		}

		public int StatusCode { get; }

		public string Description { get; set; }

		public Type Type { get; set; }
	}
}
