/*
 * Describes one job submission: the job and tenant identity, optional external references, the
 * publishers to notify, and settings for acquisition, pre-processing, processing and publishing.
 * The three blocks marked Required and ValidateObject must be present and are validated property
 * by property. ContentPreProcessing is not Required, so a null one passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Core;
using Alsavex.Messages.Validation;

namespace Alsavex.Messages.Commands
{
    public class SubmitJob : ICommand, IHaveBasicJobProperties
    {
        // the unique job ID
        [Required]
        public Guid JobId { get; set; }
        [Required, Display(Name = "Tenant")]
        public string TenantId { get; set; }
        public string ExternalId { get; set; }
        public string ExternalType { get; set; } 
        public string ExternalProvider { get; set; }
        public List<IMessagePublisherSettings> MessagePublishers { get; set; } 
        [Required, ValidateObject, Display(Name = "Acquisition Settings")]
        public ContentLocationSettings ContentAcquisition { get; set; }
        [ValidateObject, Display(Name = "Pre Processing Settings")]
        public ContentPreProcessingSettings ContentPreProcessing { get; set; }
        [Required, ValidateObject, Display(Name = "Processing Settings")]
        public ContentProcessingSettings ContentProcessing { get; set; }
        [Required, ValidateObject, Display(Name = "Publication Settings")]
        public ContentLocationSettings ContentPublishing { get; set; }
    }
}
