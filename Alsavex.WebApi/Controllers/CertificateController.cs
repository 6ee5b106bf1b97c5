/*
 * Returns the public certificate of the global RSA service as Base64 text to authenticated
 * callers. MessagePublisherSettings uses the same service to build its credentials converter.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Swashbuckle.Swagger.Annotations;

namespace Alsavex.WebApi.Controllers
{
    [RoutePrefix("certificate")]
    [Authorize]
    public class CertificateController : ApiController
    {
        [HttpGet]
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, "Public certificate returned", typeof(string))]
        public HttpResponseMessage Get()
        {
            var bytes = Global.RsaCryptographicService.GetPublicCertificate();
            // The raw certificate bytes are Base64-encoded so they can go out as plain UTF-8 text,
            // and the response keeps HttpResponseMessage's default 200 status.
            var base64String = System.Convert.ToBase64String(bytes);
            
            return new HttpResponseMessage {
                Content = new StringContent(base64String, Encoding.UTF8, "text/plain")
            };
        }
    }
}
