/*
 * Response body returned after a job is created, carrying the job's GUID and the tenant and
 * external mapping fields; each string is required and may not be empty.
 */
using Alsavex.Messages.Core;
using System;
using System.ComponentModel.DataAnnotations;

namespace Alsavex.WebApi.Models
{
  public class JobCreatedResponse : IHaveBasicJobProperties
  {
    [Required]
    public Guid JobId { get; set; }

    [Required(AllowEmptyStrings = false)]
    public string ExternalId { get; set; }

    [Required(AllowEmptyStrings = false)]
    public string ExternalType { get; set; }

    [Required(AllowEmptyStrings = false)]
    public string ExternalProvider { get; set; }

    [Required(AllowEmptyStrings = false)]
    public string TenantId { get; set; }
  }
}
