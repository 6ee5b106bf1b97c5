/*
 * Turns on Swagger document generation and its UI on the global Web API configuration.
 * WebActivatorEx calls Register before the application starts, so this runs ahead of
 * Global.Application_Start.
 */
using Swashbuckle.Application;
using Swashbuckle.Swagger;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Alsavex.WebApi.Swagger;
using WebActivatorEx;

[assembly: PreApplicationStartMethod(typeof(Alsavex.WebApi.SwaggerConfig), "Register")]

namespace Alsavex.WebApi
{
	public class SwaggerConfig
	{
		public static void Register()
		{
			GlobalConfiguration.Configuration
				.EnableSwagger(c => SwaggerConfigurationHelper.ConfigureSwagger(c))
				.EnableSwaggerUi(c => SwaggerConfigurationHelper.ConfigureSwaggerUi(c, typeof(SwaggerConfig).Assembly));
		}
	}
}
