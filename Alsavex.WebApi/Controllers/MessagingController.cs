/*
 * Exposes one authenticated GET route for each job progress event, so that Swagger lists every
 * event's message shape. None of these routes ever returns that shape. Each action delegates to
 * NoRealEndpointMessage, so every call ends in 400 Bad Request with one fixed text. The event
 * interface type appears only in each action's SwaggerResponse attribute. An anonymous request is
 * refused by the Authorize filter before any action runs.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Swashbuckle.Swagger.Annotations;
using Alsavex.Messages.Events;

namespace Alsavex.WebApi.Controllers
{
    /// <summary>
    /// The prefix plus each Route attribute gives paths such as messaging/JobCreated, and Authorize
    /// covers every action below.
    /// </summary>
    [RoutePrefix("messaging")]
    [Authorize]
    public class MessagingController : ApiController
    {
        /// <summary>
        /// The 200 and IJobCreated describe the message a configured publisher delivers, not this
        /// call, which never answers with that type.
        /// </summary>
        [Route("JobCreated")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IJobCreated), Description = "Job created")]
        public IHttpActionResult Get200JobCreated()
        {
            return NoRealEndpointMessage();
        }
        
        /// <summary>
        /// Paths come from the literal Route text, not from the method name, so the number inside
        /// each method name plays no part in routing.
        /// </summary>
        [Route("FileAquisitionProgress")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IFileAquisitionProgress), Description = "File aquisition progress")]
        public IHttpActionResult Get210FileAquisitionProgress()
        {
            return NoRealEndpointMessage();
        }

        /// <summary>
        /// Like every route here, this exists only so the schema of IContentAcquired is generated
        /// into the documentation.
        /// </summary>
        [Route("ContentAcquired")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IContentAcquired), Description = "Content acquired.")]
        public IHttpActionResult Get211ContentAcquired()
        {
            return NoRealEndpointMessage();
        }

        [Route("ContentMapped")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IContentMapped), Description = "content mapped")]
        public IHttpActionResult Get212ContentMapped()
        {
            return NoRealEndpointMessage();
        }

        [Route("ContentPreProcessed")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IContentPreProcessed), Description = "Content pre processed")]
        public IHttpActionResult Get213ContentPreProcessed()
        {
            return NoRealEndpointMessage();
        }

        /// <summary>
        /// Error events follow the same pattern as success events, and the 200 in the attribute
        /// describes the pushed message schema, not a successful call.
        /// </summary>
        [Route("FinalContentAcquisitionError")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IFinalContentAcquisitionError), Description = "Final content acquisition error")]
        public IHttpActionResult Get214FinalContentAcquisitionError()
        {
            return NoRealEndpointMessage();
        }

        /// <summary>
        /// The encoding stage events start here, and each again documents only its interface and
        /// returns the shared Bad Request.
        /// </summary>
        [Route("VideoEncodingStarted")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IVideoEncodingStarted), Description = "Video encoding started")]
        public IHttpActionResult Get220VideoEncodingStarted()
        {
            return NoRealEndpointMessage();
        }

        [Route("AudioEncodingStarted")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IAudioEncodingStarted), Description = "Audio encoding started")]
        public IHttpActionResult Get221AudioEncodingStarted()
        {
            return NoRealEndpointMessage();
        }

        /// <summary>
        /// Progress events such as this one are documented the same way as stage events; the route
        /// gives no way to poll progress.
        /// </summary>
        [Route("EncodingProgress")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IEncodingProgress), Description = "Encoding progress")]
        public IHttpActionResult Get222EncodingProgress()
        {
            return NoRealEndpointMessage();
        }

        [Route("VideoStreamsEncoded")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IVideoStreamsEncoded), Description = "Video streams encoded")]
        public IHttpActionResult Get223VideoStreamsEncoded()
        {
            return NoRealEndpointMessage();
        }

        [Route("AudioStreamsEncoded")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IAudioStreamsEncoded), Description = "Audio streams encoded")]
        public IHttpActionResult Get224AudioStreamsEncoded()
        {
            return NoRealEndpointMessage();
        }

        /// <summary>
        /// Documents the final encoding error message; calling the route still gives the shared 400
        /// and no error details for any job.
        /// </summary>
        [Route("FinalEncodingError")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IFinalEncodingError), Description = "Final encoding error")]
        public IHttpActionResult Get225FinalEncodingError()
        {
            return NoRealEndpointMessage();
        }

        /// <summary>
        /// Protection, packaging and publishing events follow, each wired identically to
        /// NoRealEndpointMessage.
        /// </summary>
        [Route("ContentProtected")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IContentProtected), Description = "Content protected")]
        public IHttpActionResult Get230ContentProtected()
        {
            return NoRealEndpointMessage();
        }

        [Route("ContentPackaged")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IContentPackaged), Description = "Content packaged")]
        public IHttpActionResult Get231ContentPackaged()
        {
            return NoRealEndpointMessage();
        }

        /// <summary>
        /// The route name is the only part that differs from the neighbouring actions; the body is
        /// the same shared call.
        /// </summary>
        [Route("FilesPublishedProgress")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IFilesPublishedProgress), Description = "Files published progress")]
        public IHttpActionResult Get232FilesPublishedProgress()
        {
            return NoRealEndpointMessage();
        }

        [Route("ContentPublished")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IContentPublished), Description = "Content published")]
        public IHttpActionResult Get233ContentPublished()
        {
            return NoRealEndpointMessage();
        }

        /// <summary>
        /// The final packaging or publishing error message is documented here and is never returned
        /// by the route itself.
        /// </summary>
        [Route("FinalContentPackagingPublishingError")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IFinalContentPackagingPublishingError), Description = "Final content packaging publishing error")]
        public IHttpActionResult Get234FinalContentPackagingPublishingError()
        {
            return NoRealEndpointMessage();
        }

        /// <summary>
        /// Job outcome events close the list, with the same documented-only behaviour as every
        /// other action.
        /// </summary>
        [Route("JobSuccess")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IJobSuccess), Description = "Job success")]
        public IHttpActionResult Get240JobSuccess()
        {
            return NoRealEndpointMessage();
        }

        /// <summary>
        /// Documents the final job error message; the real response is still the shared Bad
        /// Request.
        /// </summary>
        [Route("FinalJobsError")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IFinalJobsError), Description = "Final jobs error")]
        public IHttpActionResult Get241FinalJobsError()
        {
            return NoRealEndpointMessage();
        }

        /// <summary>
        /// Every action shares this helper, so editing the text changes the reply of all routes in
        /// the controller at once.
        /// </summary>
        private IHttpActionResult NoRealEndpointMessage()
        {
            // BadRequest(string) sends status 400 with this text as the error message, telling
            // callers that these events are pushed through a publisher set at job creation.
            return BadRequest("To receive progress messages a message publisher must be configured during job creation. This API endpoint cannot be called directly.");
        }
    }
}
