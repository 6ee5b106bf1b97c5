/*
 * Request body for creating a job. Data annotations mark which sections and identifiers a caller
 * must supply and limit the length of the external identifiers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Alsavex.WebApi.Converter;
using Alsavex.WebApi.Security;
using Alsavex.WebApi.Validation;

namespace Alsavex.WebApi.Models
{
    public class JobModel
    {
        /// <summary>
        /// JobId is nullable, so callers may leave it out. Obsolete only produces compiler warnings
        /// and does not stop JSON binding.
        /// </summary>
        [Obsolete("The job ID will be removed as an input parameter in the next version. It will then always be auto generated and returned in the response.")]
        public Guid? JobId { get; set; }

        [StringLength(100, MinimumLength = 1)]
        [Required]
        public string ExternalId { get; set; }

        [StringLength(100)]
        public string ExternalType { get; set; }

        [StringLength(100)]
        public string ExternalProvider { get; set; }

        /// <summary>
        /// No Required attribute, so a job may have no publishers. Each entry's concrete subtype is
        /// chosen by the JsonConverter declared on the base class.
        /// </summary>
        public List<MessagePublisherSettings> MessagePublishers { get; set; }

        [Required]
        [Messages.Validation.ValidateObjectAttribute]
        public AcquisitionStorage ContentAcquisition { get; set; }

        /// <summary>
        /// MediaMappings is the only nested section without Required, so it may be null.
        /// </summary>
        [Messages.Validation.ValidateObjectAttribute]
        public MediaMappings MediaMappings { get; set; }

        [Required]
        [Messages.Validation.ValidateObjectAttribute]
        public Processing ContentProcessing { get; set; }

        [Required]
        [Messages.Validation.ValidateObjectAttribute]
        public Storage ContentPublishing { get; set; }
    }
}
