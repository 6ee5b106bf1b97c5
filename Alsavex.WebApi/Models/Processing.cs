/*
 * Processing options for a job: a required output format, optional video settings, a DRM choice
 * and up to ten target video representations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Validation;

namespace Alsavex.WebApi.Models
{
    public class Processing
    {
        [Required]
        public OutputFormat OutputFormat { get; set; }
        public VideoFormat? VideoFormat { get; set; }
        public OptimizeFor? OptimizeFor { get; set; }

        /// <summary>
        /// Obsolete only warns C# callers; this flag still binds from JSON beside DrmProtection.
        /// </summary>
        [Obsolete("Use the DrmProtection property instead.")]
        public bool UseDrmProtection { get; set; }

        /// <summary>
        /// DrmProtection is not nullable, so an omitted value binds as 0 before ValidEnumValue is
        /// applied.
        /// </summary>
        [ValidEnumValue]
        public DrmMode DrmProtection { get; set; }

        public Guid? KeyId { get; set; }

        public string ContentKey { get; set; }

        /// <summary>
        /// Width and height are separate nullable values, so either may be absent on its own.
        /// </summary>
        public double? VideoAspectRatioWidth { get; set; }
        public double? VideoAspectRatioHeight { get; set; }

        /// <summary>
        /// This is optional.
        /// 
        /// Important: Only max 10 streams are allowed per job.
        /// </summary>
        [ListItemCount(0, 10, "Only up to 10 video representations are allowed.")]
        [ValidateObject]
        public List<TargetVideoRepresentation> VideoRepresentations { get; set; }

        public bool DeleteFilesFromSourceWhenDone { get; set; }
    }
}
