/*
 * Queue message that starts acquisition for one job: the job identity, where to fetch content, and
 * how to pre-process it. Both settings blocks are Required and validated recursively, whereas
 * SubmitJob lets pre-processing be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Core;
using Alsavex.Messages.Validation;

namespace Alsavex.Messages.Queue
{
    public class AcquisitionMessage : IHaveBasicJobProperties
    {
        [Required]
        public Guid JobId { get; set; }
        [Required]
        public string TenantId { get; set; }
        public string ExternalId { get; set; }
        public string ExternalType { get; set; }
        public string ExternalProvider { get; set; }
        [Required, ValidateObject]
        public ContentLocationSettings ContentLocation { get; set; }
        [Required, ValidateObject]
        public ContentPreProcessingSettings ContentPreProcessing { get; set; }

    }
}
