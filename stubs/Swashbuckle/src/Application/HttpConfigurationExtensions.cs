// Stand-in for Swashbuckle 5.x's HttpConfigurationExtensions: maps the routes of the Swagger document
// (swagger/docs/{apiVersion}) and of the UI (swagger/ui/{*assetPath}, with swagger redirecting to swagger/ui/index).
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Swashbuckle.Application
{
	public static class HttpConfigurationExtensions
	{
		public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure = null)
		{
			var config = new SwaggerDocsConfig();
			configure?.Invoke(config);
			httpConfig.Routes.MapHttpRoute("swagger_docsswagger/docs/{apiVersion}", "swagger/docs/{apiVersion}", null, null,
				new SwaggerDocsHandler(config));
			return new SwaggerEnabledConfiguration(httpConfig, config);
		}
	}

	public class SwaggerEnabledConfiguration
	{
		private readonly HttpConfiguration _httpConfig;
		private readonly SwaggerDocsConfig _docsConfig;

		internal SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
		{
			_httpConfig = httpConfig;
			_docsConfig = docsConfig;
		}

		public void EnableSwaggerUi(Action<SwaggerUiConfig> configure = null)
		{
			var config = new SwaggerUiConfig();
			configure?.Invoke(config);
			_httpConfig.Routes.MapHttpRoute("swagger_uiswagger/ui/{*assetPath}", "swagger/ui/{*assetPath}", null, null,
				new SwaggerUiHandler(config, _docsConfig));
			_httpConfig.Routes.MapHttpRoute("swagger_uiswagger", "swagger", null, null, new RedirectHandler("swagger/ui/index"));
		}
	}

	internal class RedirectHandler : HttpMessageHandler
	{
		private readonly string _target;

		public RedirectHandler(string target)
		{
			_target = target;
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var response = request.CreateResponse(HttpStatusCode.MovedPermanently);
			response.Headers.Location = new Uri(request.GetRequestContext().VirtualPathRoot.TrimEnd('/') + "/" + _target, UriKind.Relative);
			return Task.FromResult(response);
		}
	}
}
