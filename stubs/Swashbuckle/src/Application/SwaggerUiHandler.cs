// Stand-in for Swashbuckle 5.x's SwaggerUiHandler: serves the UI of npm's swagger-ui-dist from the folder swagger-ui
// beside the site, an index page that loads the document of swagger/docs/{apiVersion}, and the injected scripts.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Swashbuckle.Application
{
	internal class SwaggerUiHandler : HttpMessageHandler
	{
		private const string InjectedScriptsPath = "ext/";
		private readonly SwaggerUiConfig _config;
		private readonly SwaggerDocsConfig _docsConfig;

		public SwaggerUiHandler(SwaggerUiConfig config, SwaggerDocsConfig docsConfig)
		{
			_config = config;
			_docsConfig = docsConfig;
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var assetPath = (request.GetRouteData().Values["assetPath"] as string) ?? "index";
			HttpContent content = null;
			if (assetPath == "index")
			{
				content = new StringContent(IndexPage(request.GetRequestContext().VirtualPathRoot), Encoding.UTF8, "text/html");
			}
			else if (assetPath.StartsWith(InjectedScriptsPath))
			{
				var script = _config.InjectedScripts.FirstOrDefault(s => s.Item2 == assetPath.Substring(InjectedScriptsPath.Length));
				var stream = script?.Item1.GetManifestResourceStream(script.Item2);
				if (stream != null)
					content = new StreamContent(stream) { Headers = { ContentType = new MediaTypeHeaderValue("application/javascript") } };
			}
			else
			{
				// Only a file name is taken from the request, so nothing outside the UI folder can be asked for.
				var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "swagger-ui", Path.GetFileName(assetPath));
				// Assets are read here from a swagger-ui folder on disk, while Swashbuckle serves
				// its UI from resources embedded in its own assembly.
				if (File.Exists(file))
					content = new StreamContent(File.OpenRead(file)) { Headers = { ContentType = new MediaTypeHeaderValue(MediaType(file)) } };
			}

			return Task.FromResult(content == null
				? request.CreateErrorResponse(HttpStatusCode.NotFound, "No such Swagger UI asset: " + assetPath)
				: new HttpResponseMessage { Content = content });
		}

		private string IndexPage(string virtualPathRoot)
		{
			var scripts = string.Concat(_config.InjectedScripts.Select(s => $"<script src=\"{InjectedScriptsPath}{WebUtility.HtmlEncode(s.Item2)}\"></script>\n"));
			return $@"<!DOCTYPE html>
<html>
<head>
<meta charset=""utf-8"">
<title>{WebUtility.HtmlEncode(_docsConfig.Title)}</title>
<link rel=""stylesheet"" href=""swagger-ui.css"">
</head>
<body>
<div id=""swagger-ui""></div>
<script src=""swagger-ui-bundle.js""></script>
<script src=""swagger-ui-standalone-preset.js""></script>
<script>
window.ui = SwaggerUIBundle({{
  url: ""{virtualPathRoot.TrimEnd('/')}/swagger/docs/{_docsConfig.Version}"",
  dom_id: ""#swagger-ui"",
  presets: [SwaggerUIBundle.presets.apis, SwaggerUIStandalonePreset],
  layout: ""StandaloneLayout""
}});
</script>
{scripts}</body>
</html>
";
		}

		private static string MediaType(string file)
		{
			switch (Path.GetExtension(file))
			{
				case ".js": return "application/javascript";
				case ".css": return "text/css";
				case ".html": return "text/html";
				case ".png": return "image/png";
				default: return "application/octet-stream";
			}
		}
	}
}
