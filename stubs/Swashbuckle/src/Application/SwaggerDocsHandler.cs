// Stand-in for Swashbuckle 5.x's SwaggerDocsHandler: answers swagger/docs/{apiVersion} with the Swagger 2.0 document,
// built anew for each request.
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using Swashbuckle.Swagger;

namespace Swashbuckle.Application
{
	internal class SwaggerDocsHandler : HttpMessageHandler
	{
		private readonly SwaggerDocsConfig _config;

		public SwaggerDocsHandler(SwaggerDocsConfig config)
		{
			_config = config;
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			if ((string)request.GetRouteData().Values["apiVersion"] != _config.Version)
				return Task.FromResult(request.CreateErrorResponse(HttpStatusCode.NotFound, "Unknown API version"));

			var httpConfig = request.GetConfiguration();
			var generator = new SwaggerGenerator(_config, httpConfig.Services.GetApiExplorer(), httpConfig.Formatters.JsonFormatter.SerializerSettings);
			var json = JsonConvert.SerializeObject(generator.GetSwagger(request), _config.Indented ? Formatting.Indented : Formatting.None,
				new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
			return Task.FromResult(new HttpResponseMessage { Content = new StringContent(json, Encoding.UTF8, "application/json") });
		}
	}
}
