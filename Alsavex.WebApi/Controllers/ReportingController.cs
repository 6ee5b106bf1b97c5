/*
 * Returns job reporting entries for the calling tenant, which is taken from User.Identity.Name, by
 * job id, in full, or for one calendar month. Each lookup answers 404 when nothing is found.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using Swashbuckle.Swagger.Annotations;
using Alsavex.Messages.Core;

namespace Alsavex.WebApi.Controllers
{
    [RoutePrefix("reporting")]
    [Authorize]
    public class ReportingController : ApiController
    {
        [Route("{jobId}")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Return the reporting entry for a specific job from the calling API tenant.", Type = typeof(List<JobReporting>))]
        [SwaggerResponse(HttpStatusCode.NotFound, "No reporting was found.")]
        public IHttpActionResult Get(System.Guid jobId)
        {
            var jobReporting = Global.ReportingStorage.Get(User.Identity.Name, jobId);

            // A null result from storage becomes 404 instead of a 200 with an empty body.
            if (jobReporting != null)
            {
                return Ok(jobReporting);
            }

            return NotFound();
        }

        [HttpGet]
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Return the reporting entries from the calling API tenant.", Type = typeof(List<JobReporting>))]
        [SwaggerResponse(HttpStatusCode.NotFound, "No reporting was found.")]
        public IHttpActionResult Get()
        {
            // ToList runs the storage query once, so Any and the response body use the same
            // materialised list. An empty list maps to 404, not 200 with an empty array.
            var jobReporting = Global.ReportingStorage.Get(User.Identity.Name).ToList();

            if (jobReporting.Any())
            {
                return Ok(jobReporting);
            }

            return NotFound();
        }

        [HttpGet]
        [Route("{year}/{month}")]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Return the reporting entries from the calling API tenant for the given month.", Type = typeof(List<JobReporting>))]
        [SwaggerResponse(HttpStatusCode.NotFound, "No reporting was found.")]
        public IHttpActionResult Get(int year, int month)
        {
            // The month starts at midnight with offset zero. A month outside 1 to 12, or an
            // invalid year, makes the DateTimeOffset constructor throw.
            var monthStart = new System.DateTimeOffset(year, month, 1, 0, 0, 0, System.TimeSpan.Zero);
            // For month 12, AddMonths(1) rolls into month 1 of the next year, so December needs no
            // special case.
            var monthEnd = monthStart.AddMonths(1);

            var jobReporting = Global.ReportingStorage.Get(User.Identity.Name, monthStart, monthEnd).ToList();

            if (jobReporting.Any())
            {
                return Ok(jobReporting);
            }

            return NotFound();
        }
    }
}
