/*
 * Adjusts each Swagger operation. Every non-JSON media type is dropped from consumes and produces,
 * and the 200 response is removed from Job_Post. Each Job_Get response is labelled with the type
 * it returns. The message publisher settings types are registered so their schemas exist in the
 * document.
 */
using System.Linq;
using Swashbuckle.Swagger;
using System.Web.Http.Description;
using System.Collections.Generic;
using System;
using System.Diagnostics.CodeAnalysis;
using Alsavex.WebApi.Models;

namespace Alsavex.WebApi.Swagger
{
  [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Names are not C#-Identifiers.")]
  public class CustomOperationsFilter : IOperationFilter
  {
    public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
    {
      // Matches are copied to a list first, because removing from operation.consumes while
      // enumerating it would throw.
      var invalidMimeTypes = operation.consumes.Where(mimeType => !mimeType.Contains("json")).ToList();
      foreach (var mimeType in invalidMimeTypes)
        operation.consumes.Remove(mimeType);

      var invalid = operation.produces.Where(mimeType => !mimeType.Contains("json")).ToList();
      foreach (var mimeType in invalid)
        operation.produces.Remove(mimeType);

      if ("Job_Post" == operation.operationId && operation.responses.ContainsKey("200"))
      {
        operation.responses.Remove("200");
      }
      else if ("Job_Get" == operation.operationId)
      {
        foreach (var response in operation.responses)
        {
          // For example, a schema ref ending in /IJobSuccess with description OK becomes
          // "JobSuccess: OK".
          response.Value.description = string.Format("{0}: {1}", GetTypeName(response), response.Value.description);
        }
      }

      schemaRegistry.GetOrRegister(typeof(MessagePublisherSettings));
      schemaRegistry.GetOrRegister(typeof(AzureServiceBusQueueMessagePublisherSettings));
      schemaRegistry.GetOrRegister(typeof(AzureServiceBusTopicsMessagePublisherSettings));
      schemaRegistry.GetOrRegister(typeof(AzureStorageQueueMessagePublisherSettings));
      schemaRegistry.GetOrRegister(typeof(FtpMessagePublisherSettings));
    }

    private static string GetTypeName(KeyValuePair<string, Response> response)
    {
      // Takes the last segment of the $ref path and strips every leading I, not just the first.
      return response.Value.schema.@ref.Split('/').Last().TrimStart('I');
    }
  }
}
