/*
 * Adds the server's machine name and this web assembly's version as headers to each action's
 * response, so callers can tell which node and build answered.
 */
using System;
using System.Net.Http;
using System.Web.Http.Filters;

namespace Alsavex.WebApi.Filters
{
    public class FlexibleServiceModelHeadersAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted (HttpActionExecutedContext actionExecutedContext)
        {
            // The null-conditionals skip both headers when the action produced no response.
            actionExecutedContext.Response?.Headers?.Add ("MachineName", Environment.MachineName);
            actionExecutedContext.Response?.Headers?.Add ("ServiceVersion", typeof (FlexibleServiceModelHeadersAttribute).Assembly.GetName ().Version.ToString ());
        }
    }
}
