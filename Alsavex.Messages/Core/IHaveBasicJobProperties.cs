/*
 * Job identity that many messages and reports share: required job and tenant ids, plus three
 * free-form external reference strings.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Alsavex.Messages.Core
{
    public interface IHaveBasicJobProperties
    {
        [Required]
        Guid JobId { get; set; }
        [Required]
        string TenantId { get; set; }
        string ExternalId { get; set; }
        string ExternalType { get; set; }
        string ExternalProvider { get; set; }
    }
}
