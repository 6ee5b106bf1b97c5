/*
 * Authenticates Web API requests whose Authorization header uses the Tenant-Auth scheme with a
 * GUID API secret, which is looked up in tenant storage. A resolved tenant becomes the identity of
 * a principal with the single role user, set on both the request context and the current thread.
 * Requests without the header or with another scheme are left untouched for other filters to
 * handle.
 */
using System;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Results;
using System.Collections.Generic;
using Alsavex.Core.Validation;
using System.Security.Principal;
using Alsavex.Core.Tenant;
using Alsavex.Init;

namespace Alsavex.WebApi.Security
{
  public class TenantAuthenticationAttribute : Attribute, IAuthenticationFilter
  {
    public bool AllowMultiple
    {
      get { return false; }
    }

    public DependencyResolver Resolver { get; set; }

    public TenantAuthenticationAttribute(DependencyResolver resolver)
    {
      Resolver = resolver;
    }

    public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
    {
      var request = context.Request;
      var authorization = request.Headers.Authorization;
      if (authorization == null)
      {
        return Task.FromResult(0);
      }

      if (authorization.Scheme != "Tenant-Auth")
      {
        return Task.FromResult(0);
      }

      // A matching scheme with an empty parameter is rejected at once, and the header is echoed
      // back in the challenge list.
      if (string.IsNullOrEmpty(authorization.Parameter))
      {
        context.ErrorResult = new UnauthorizedResult(new List<AuthenticationHeaderValue> { authorization }, request);
        return Task.FromResult(0);
      }
      var tenantStorage = Resolver.Resolve<ITenantStorage>();
      try
      {
        // A non-GUID parameter and the all-zero GUID both become a FormatException, so they take
        // the same unauthorized path as an unknown secret.
        var secretGuid = Guid.TryParse(authorization.Parameter, out var guid) ? guid : Guid.Empty;
        if (secretGuid == Guid.Empty)
        {
          throw new FormatException("API secret is not a valid GUID.");
        }
        var tenant = tenantStorage.GetTenant(secretGuid);
        Validator.Contract.ValidateIsNotNull(tenant, "tenant", "The API secret could not be resolved.");

        // GenericPrincipal takes an IIdentity, so the tenant object itself serves as the identity.
        context.Principal = Thread.CurrentPrincipal = new GenericPrincipal(tenant, new[] { "user" });
      }
      catch (Exception)
      {
        context.ErrorResult = new UnauthorizedResult(new List<AuthenticationHeaderValue> { authorization }, request);
      }

      return Task.FromResult(0);
    }

    public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
    {
      var challenge = new AuthenticationHeaderValue("Basic");
      context.Result = new AddChallengeOnUnauthorizedResult(challenge, context.Result);
      return Task.FromResult(0);
    }
  }

  public class AddChallengeOnUnauthorizedResult : IHttpActionResult
  {
    public AddChallengeOnUnauthorizedResult(AuthenticationHeaderValue challenge, IHttpActionResult innerResult)
    {
      Challenge = challenge;
      InnerResult = innerResult;
    }

    public AuthenticationHeaderValue Challenge { get; private set; }

    public IHttpActionResult InnerResult { get; }

    public async Task<System.Net.Http.HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
    {
      return await InnerResult.ExecuteAsync(cancellationToken);
    }
  }
}
